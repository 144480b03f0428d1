using System;
using System.Collections.Generic;

namespace SyraTro.Reel
{
    /// <summary>
    /// determines all information collected in reel inspection protocol files
    /// </summary>
    public class ReelProtocolMetaData
    {
        protected string id;
        protected OrderData orderInfo;
        protected ProductionData productionInfo;
        protected InspectionData inspectionInfo;
        protected SporadicInspectionData sporadicInspectionInfo;
        protected UseDescriptionSets orderUseDescriptionSets;

        private ReelProtocolPositionAccessData posAccess;

        /// <summary>
        /// (default) constructor to support deserialization by system
        /// </summary>
        public ReelProtocolMetaData()
        {
        }

        /// <summary>
        /// the optionally stored code for the reel protocol
        /// </summary>
        internal string ProtFileId
        {
            get { return id; }
            // The empty private setters discard any value, so the backing fields can only be
            // filled through the protected fields, for example by deserialization.
            private set { }
        }

        /// <summary>
        /// the inspection order details
        /// </summary>
        internal OrderData OrderInfo
        {
            get { return orderInfo; }
            private set { }
        }

        /// <summary>
        /// the production start and end time
        /// </summary>
        internal TimeProtocolEntry ProductionTime
        {
            get
            {
                // Production time and operator are null whenever no production information was
                // read.
                if (null != productionInfo)
                    return productionInfo.ProductionTimeData;
                return null;
            }
            private set { }
        }

        /// <summary>
        /// the selected operator of the production
        /// </summary>
        internal string ProductionOperator
        {
            get
            {
                if (null != productionInfo)
                    return productionInfo.OperatorName;
                return null;
            }
            private set { }
        }

        /// <summary>
        /// the length of the reel
        /// </summary>
        internal double Length
        {
            get
            {
                if (null != posAccess)
                {
                    return posAccess.ReelLength;
                }
                else
                {
                    // Length depends on posAccess, which only CompleteProtocolEntries creates, so
                    // a freshly deserialized instance throws here until that method has run.
                    throw new ReelDataException("IrApplicationDomain.Reel.ReelProtocolMetaData:Length: enqueried length of reel without preparation. Please run ReelProtocolMetaData.CompleteProtocolEntries before this method");
                }
            }
        }

        /// <summary>
        /// the path to the exemplary raw reel image (reference image for reel)
        /// </summary>
        internal string ExemplaryRawRefImgPath
        {
            get
            {
                // Null is returned if either the inspection data or its reference images are
                // absent.
                if ((null != inspectionInfo) &&
                    (null != inspectionInfo.RefImages))
                {
                    return inspectionInfo.RefImages.ExemplaryRawRefImgPath;
                }
                return null;
            }
            private set { }
        }

        /// <summary>
        /// used to get a list of detections for the status of dataflows
        /// </summary>
        /// <returns>list of lane status informations</returns>
        internal List<InspectionStatusInfo> GetInspectionStatus()
        {
            // Returns null, not an empty list, when there is no inspection or status protocol, so
            // callers must check for null.
            if (null != inspectionInfo)
            {
                if (null != inspectionInfo.StatusProtocol)
                {
                    return inspectionInfo.StatusProtocol.GetStatusInfo();
                }
            }
            return null;
        }

        /// <summary>
        /// determines if the metadata contain any actually inspected information
        /// </summary>
        internal bool ContainsInspectedData()
        {
            bool containsData = false;

            if (null != inspectionInfo)
            {
                if (null != inspectionInfo.StatusProtocol)
                {
                    containsData = inspectionInfo.StatusProtocol.ContainsEnlargedActiveRange();
                }
            }

            // Spot-check results are only consulted when the normal inspection reported no
            // enlarged active range, so either source alone is enough to return true; both missing
            // gives false.
            if (!containsData && (null != sporadicInspectionInfo))
            {
                if (sporadicInspectionInfo.ContainsValidActiveRange())
                {
                    containsData = true;
                }
            }

            return containsData;
        }

        /// <summary>
        /// extracts the original lanes descriptions of the reel protocol
        /// (may be the descriptions of the default use descriptions, if
        /// no explicite descriptions are given)
        /// </summary>
        internal UsesAndLanesDescription GetOrigLanesAndUsesDesc()
        {
            UsesAndLanesDescription descriptions=null;

            // the inspection results (containing the originally used use and areas descritptions)
            LanesDescData usedLanesDesc = null;
            if (null != inspectionInfo)
                usedLanesDesc = inspectionInfo.Lanes;

            // Saved lane descriptions are preferred only when they exist and are not marked as
            // default; otherwise the use descriptions of the original job format are tried first.
            if ((null == usedLanesDesc) || // the original lanes descriptions are missing
                usedLanesDesc.IsDefault) // or user not saved explicite descriptions
            {
                // use the original use descriptions of the original
                // use and areas descriptions
                if ((null != OrderInfo) && (null != OrderInfo.JobInfo) && (null !=OrderInfo.JobInfo.FormatDataInfo))
                    descriptions = OrderInfo.JobInfo.FormatDataInfo.GetUseDescription();   
            }

            // Reached when the format gave no use description, or when explicit lane descriptions
            // were saved; in the latter case the saved lanes are wrapped without use and area
            // data.
            if (null == descriptions)
            {
                // Only a completely missing lane description is logged as an error; a default one
                // falls through silently.
                if (null == usedLanesDesc)
                {
                    WriteProtocolLogs.WriteErrorMessage("IrInspWorkspace.IrCache.IrReelProtocolMetaData.GetOrigLanesAndUsesDesc: original lanes descriptions are missing. Use default lanes");
                }

                // couldn't access the use descriptions used in original inspection
                // very, very last chance: create default lanes (without use descriptions data)
                descriptions = new UsesAndLanesDescription(usedLanesDesc, (UsesDescData)null, (UseAreasDescData)null, (UseAreasDescData)null);
            }
            return descriptions;
        }


        /// <summary>
        /// completes the entry methods of the several metadata inspection data entries.
        /// Calls the method for each of them
        /// </summary>
        protected void CompleteProtocolEntries()
        {
            // All four pieces must be present, because the reel geometry built below needs the
            // original format and the production start and end; without them no length can be
            // derived and the whole completion is refused.
            if ((null == OrderInfo) ||
                (null == OrderInfo.JobInfo) ||
                (null == OrderInfo.JobInfo.FormatDataInfo) ||
                (null == productionInfo))
            {
                throw new ReelDataException("IrInspWorkspace.IrCache.IrReelProtocolMetaData.CompleteProtocolEntries: ReelProtocolMetaData: no format or reel information present to determine reel length!");
            }

            // the job, source and production informations
            Format origFormat = OrderInfo.JobInfo.GetOrigFormatInfo();
            double productionStart = productionInfo.ReelStart;
            double productionEnd = productionInfo.ReelEnd;


            // The position access is built before either inspection block is completed, since both
            // receive it to calculate absolute positions; the format width is passed twice and the
            // production start and end are also passed twice.
            posAccess = new ReelProtocolPositionAccessData(false,
                                                           origFormat.Width,
                                                           origFormat.Length,
                                                           productionStart,
                                                           productionEnd,
                                                           origFormat.Width,
                                                           0,
                                                           productionStart,
                                                           productionEnd,
                                                           0,
                                                           0);

            // A failure in one inspection block does not stop the other; the failing block is
            // logged and dropped so that later queries see it as absent rather than half
            // converted.
            if (null != inspectionInfo)
            {
                try
                {
                    inspectionInfo.CompleteAndCalcAbsPosition(null, posAccess, null);
                }
                catch (Exception ex)
                {
                    WriteProtocolLogs.WriteExceptionMessage("IrInspWorkspace.IrCache.IrReelProtocolMetaData.CompleteProtocolEntries: exception occurred on converting normal inspection informations. No inspection informations available", ex.ToString());
                    // Setting the field to null means ContainsInspectedData, GetInspectionStatus
                    // and ExemplaryRawRefImgPath afterwards treat the normal inspection as
                    // missing.
                    inspectionInfo = null;
                }
            }

            if (null != sporadicInspectionInfo)
            {
                try
                {
                    sporadicInspectionInfo.CompleteAndCalcAbsPosition(null, posAccess, null);
                }
                catch (Exception ex)
                {
                    WriteProtocolLogs.WriteExceptionMessage("IrInspWorkspace.IrCache.IrReelProtocolMetaData.CompleteProtocolEntries: exception occurred on converting sporadic inspection informations. No inspection informations available", ex.ToString());
                    // Once dropped, the spot-check results no longer count toward
                    // ContainsInspectedData.
                    sporadicInspectionInfo = null;
                }
            }
        }
    }
}
