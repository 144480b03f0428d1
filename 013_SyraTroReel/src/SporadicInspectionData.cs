/*
 * Holds the optional data of five inspection modules (SIS, barcode, ICM, spectral color, RLM); any
 * module field may be null when a report has no data for it. Add merges a further container into
 * this one by creating each missing module object empty and delegating the merge to that module's
 * own Add. CompleteAndCalcAbsPosition hands the same prefix, position access and cut list to every
 * present module, and SetDefectStatus routes a status change to the one module named by the enum.
 * GetMeasures flattens the measures of all present modules into one list tagged with their module
 * type. SampleInspectionData derives from this class and works on the same protected module
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{ 
    /// <summary>
    /// Contains all module relevant information of a syratro report.
    /// </summary>
    [DataContract]
    public class SporadicInspectionData
    {
        /// <summary>
        /// Sis inspection module data.
        /// </summary>
        [DataMember]
        protected SisModuleData sisModuleInfo;

        /// <summary>
        /// Barcode inspection module data.
        /// </summary>
        [DataMember]
        protected BarcodeModuleData barcodeModuleInfo;

        /// <summary>
        /// Icm inspection module data.
        /// </summary>
        [DataMember]
        protected IcmModuleData icmModuleInfo;

        /// <summary>
        /// Spectral color module info.
        /// </summary>
        [DataMember]
        protected SpectralColorModuleData spectralColorModuleInfo;

        /// <summary>
        /// Rlm module info.
        /// </summary>
        [DataMember]
        protected RlmModuleData rlmModuleInfo;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public SporadicInspectionData()
        {
        }

        /// <summary>
        /// Gets SIS inspection data.
        /// </summary>
        /// <returns>Reel sporadic information.</returns>
        public SisModuleData GetSisModuleData()
        {
            return sisModuleInfo;
        }

        /// <summary>
        /// Gets Barcode inspection data.
        /// </summary>
        /// <returns>Reel sporadic information.</returns>
        public BarcodeModuleData GetBarcodeModuleData()
        {
            return barcodeModuleInfo;
        }

        /// <summary>
        /// Gets ICM inspection data.
        /// </summary>
        /// <returns>Reel sporadic information.</returns>
        public IcmModuleData GetIcmModuleData()
        {
            return icmModuleInfo;
        }

        /// <summary>
        /// Gets Spectral Color sporadic inspection data.
        /// </summary>
        /// <returns>Spectral Color inspection sporadic information.</returns>
        public SpectralColorModuleData GetSpectralColorModuleData()
        {
            // Spectral color data counts as present only when it has measures or positions, so an
            // instance holding only status or settings returns null here.
            if (spectralColorModuleInfo != null)
            {
                // GetMeasures builds a new prefixed dictionary on every call, so this test
                // allocates a copy whenever measures exist.
                if ((spectralColorModuleInfo.GetMeasures() != null) || (spectralColorModuleInfo.GetPositions() != null))
                {
                    return spectralColorModuleInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets RLM sporadic inspection data.
        /// </summary>
        /// <returns>RLM inspection sporadic information.</returns>
        public RlmModuleData GetRlmModuleData()
        {
            return rlmModuleInfo;
        }

    	/// <summary>
        /// Gets list of contained measures.
        /// </summary>
        /// <returns>Defect list.</returns>
        public List<SampleMeasureData> GetMeasures()
        {
            // The result is always a new, non-null list, and it is empty when no module has
            // measures. Entries are grouped by module in the fixed order sis, barcode, icm,
            // spcolor, rlm and are not sorted by position; SampleMeasureSorter orders them by
            // AbsStartPosition.
            List<SampleMeasureData> measures = new List<SampleMeasureData>();
            if (sisModuleInfo != null)
            {
                Dictionary<string, SisMeasureData> sisMeasures = sisModuleInfo.GetMeasures();
                if (sisMeasures != null)
                {
                    foreach(KeyValuePair<string, SisMeasureData> keyVal in sisMeasures)
                    {
                        // Each entry takes its Id from the key of the module's measure dictionary
                        // and its ImgSrc from the measure itself, and it wraps the measure through
                        // the MeasureData base constructor.
                        measures.Add(
                            new SampleMeasureData(InspectionModules.sis, keyVal.Key, keyVal.Value.GetImgSrc(), keyVal.Value));
                    }
                }
            }
            if (barcodeModuleInfo != null)
            {
                Dictionary<string, BarcodeMeasureData> bcMeasures = barcodeModuleInfo.GetMeasures();
                if (bcMeasures != null)
                {
                    foreach (KeyValuePair<string, BarcodeMeasureData> keyVal in bcMeasures)
                    {
                        measures.Add(
                            new SampleMeasureData(InspectionModules.barcode, keyVal.Key, keyVal.Value.GetImgSrc(), keyVal.Value));
                    }
                }
            }
            if (icmModuleInfo != null)
            {
                Dictionary<string, IcmMeasureData> icmMeasures = icmModuleInfo.GetMeasures();
                if (icmMeasures != null)
                {
                    foreach (KeyValuePair<string, IcmMeasureData> keyVal in icmMeasures)
                    {
                        measures.Add(
                            new SampleMeasureData(InspectionModules.icm, keyVal.Key, keyVal.Value.GetImgSrc(), keyVal.Value));
                    }
                }
            }
            if (spectralColorModuleInfo != null)
            {
                // Spectral color keys arrive already combined with the module idPrefix by
                // SevProtsKey. That Id is therefore the form SetDefectStatus expects for spcolor,
                // where SetStatus turns it back into the local key with LocalFromSevProtsKey.
                Dictionary<string, SpectralColorMeasureData> spcolorMeasures = spectralColorModuleInfo.GetMeasures();
                if (spcolorMeasures != null)
                {
                    foreach (KeyValuePair<string, SpectralColorMeasureData> keyVal in spcolorMeasures)
                    {
                        measures.Add(
                            new SampleMeasureData(InspectionModules.spcolor, keyVal.Key, keyVal.Value.GetImgSrc(), keyVal.Value));
                    }
                }
            }
            if (rlmModuleInfo != null)
            {
                Dictionary<string, RlmMeasureData> rlmMeasures = rlmModuleInfo.GetMeasures();
                if (rlmMeasures != null)
                {
                    foreach (KeyValuePair<string, RlmMeasureData> keyVal in rlmMeasures)
                    {
                        measures.Add(
                            new SampleMeasureData(InspectionModules.rlm, keyVal.Key, keyVal.Value.GetImgSrc(), keyVal.Value));
                    }
                }
            }
            return measures;
        }

       

        /// <summary>
        /// Add contents of sporadic data container of a report.
        /// </summary>
        /// <param name="additionalData">New sporadic data.</param>
        internal void Add(SporadicInspectionData additionalData)
        {
            // A null argument changes nothing. A module that already exists is merged into rather
            // than replaced, so data from earlier Add calls is kept.
            if (additionalData != null)
            {
                if (additionalData.sisModuleInfo != null)
                {
                    if (sisModuleInfo == null)
                    {
                        sisModuleInfo = new SisModuleData();
                    }
                    sisModuleInfo.Add(additionalData.sisModuleInfo);
                }
                if (additionalData.barcodeModuleInfo != null)
                {
                    if (barcodeModuleInfo == null)
                    {
                        barcodeModuleInfo = new BarcodeModuleData();
                    }
                    barcodeModuleInfo.Add(additionalData.barcodeModuleInfo);
                }
                if (additionalData.icmModuleInfo != null)
                {
                    if (icmModuleInfo == null)
                    {
                        icmModuleInfo = new IcmModuleData();
                    }
                    icmModuleInfo.Add(additionalData.icmModuleInfo);
                }
                if (additionalData.spectralColorModuleInfo != null)
                {
                    if (spectralColorModuleInfo == null)
                    {
                        spectralColorModuleInfo = new SpectralColorModuleData();
                    }
                    // For spectral color, the merge overwrites idPrefix with the source's prefix.
                    // It keeps the existing entry when positions, field references or measures
                    // repeat a key, and it appends status and settings entries.
                    spectralColorModuleInfo.Add(additionalData.spectralColorModuleInfo);

                }
                if (additionalData.rlmModuleInfo != null)
                {
                    if (rlmModuleInfo == null)
                    {
                        rlmModuleInfo = new RlmModuleData();
                    }
                    rlmModuleInfo.Add(additionalData.rlmModuleInfo);
                }
            }
        }

        /// <summary>
        /// Calculates the absolute coordinates of the positions and relative coordinates of all, 
        /// fill coordinates for others..
        /// </summary>
        /// <param name="idPrefix">Unique module prefix.</param>
        /// <param name="posAccess">Access to the absolute positions.</param>
        /// <param name="cutPosList">List with all cut positions.</param>
        internal void CompleteAndCalcAbsPosition(string idPrefix, ReelProtocolPositionAccessData posAccess,
            CutPositions cutPosList)
        {
            // Modules are completed in a fixed order inside one try block. An exception in one
            // module skips every module after it, and the exception is only logged, so the caller
            // gets no signal.
            try
            {
                if (sisModuleInfo != null)
                {
                    sisModuleInfo.CompleteAndCalcAbsPosition(idPrefix, posAccess, cutPosList);
                }
                if (barcodeModuleInfo != null)
                {
                    barcodeModuleInfo.CompleteAndCalcAbsPosition(idPrefix, posAccess, cutPosList);
                }
                if (icmModuleInfo != null)
                {
                    icmModuleInfo.CompleteAndCalcAbsPosition(idPrefix, posAccess, cutPosList);
                }
                if (spectralColorModuleInfo != null)
                {
                    // Spectral color completion stores the prefix, or an empty string when it is
                    // null, and resolves status, settings, field references and positions. It then
                    // removes each measure that fails to complete; when positions are null, it
                    // drops the whole measure dictionary.
                    spectralColorModuleInfo.CompleteAndCalcAbsPosition(idPrefix, posAccess, cutPosList);
                }
                if (rlmModuleInfo != null)
                {
                    rlmModuleInfo.CompleteAndCalcAbsPosition(idPrefix, posAccess, cutPosList);
                }
            }
            catch (Exception ex)
            {
                WriteProtocolLogs.WriteExceptionMessage("XSporadicInspectionData.CompleteSporadicData: ", ex.ToString());
            }
        }

        /// <summary>
        /// Tests if all sporadic inspection info refers 0 from reel position and length values.
        /// </summary>
        /// <returns>True if all sporadic inspection info refers to 0 from reel position only.</returns>
        internal bool ContainsValidActiveRange()
        {
            // Returns true at the first module that reports a valid active range, so modules later
            // in the order are not asked. A module whose status protocol is null reports false, as
            // spectral color does.
            try
            {
                if (sisModuleInfo != null)
                {
                    if (sisModuleInfo.ContainsValidActiveRange())
                    {
                        return true;
                    }
                }
                if (barcodeModuleInfo != null)
                {
                    if (barcodeModuleInfo.ContainsValidActiveRange())
                    {
                        return true;
                    }
                }
                if (icmModuleInfo != null)
                {
                    if (icmModuleInfo.ContainsValidActiveRange())
                    {
                        return true;
                    }
                }
                if (spectralColorModuleInfo != null)
                {
                    if (spectralColorModuleInfo.ContainsValidActiveRange())
                    {
                        return true;
                    }
                }
                if (rlmModuleInfo != null)
                {
                    if (rlmModuleInfo.ContainsValidActiveRange())
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception in any module is logged and ends the search, so the method returns
                // false even if a later module would have matched.
                WriteProtocolLogs.WriteExceptionMessage("XSporadicInspectionData.ContainsValidActiveRange: ", ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sets a defect status.
        /// </summary>
        /// <param name="moduleId">Module identification.</param>
        /// <param name="defId">Defect id.</param>
        /// <param name="newStatus">New status of the defect.</param>
        /// <returns>True if the new status could successfully be set.</returns>
        public bool SetDefectStatus(InspectionModules moduleId, string defId, DefectData.DefectStatusType newStatus)
        {
            bool isSuccessful = false;
            // Only the module named by moduleId is asked. A missing module, an unknown defect id
            // or an enum value without a case leaves the result false.
            switch(moduleId)
            {
                case InspectionModules.barcode:
                    if (barcodeModuleInfo != null)
                    {
                        isSuccessful = barcodeModuleInfo.SetStatus(defId, newStatus);
                    }
                    break;
                case InspectionModules.icm:
                    if (icmModuleInfo != null)
                    {
                        isSuccessful = icmModuleInfo.SetStatus(defId, newStatus);
                    }
                    break;
                case InspectionModules.sis:
                    if (sisModuleInfo != null)
                    {
                        isSuccessful = sisModuleInfo.SetStatus(defId, newStatus);
                    }
                    break;
                case InspectionModules.spcolor:
                    if (spectralColorModuleInfo != null)
                    {
                        // For spectral color, defId must carry the module prefix. The status
                        // changes only if the local key exists in the measure dictionary and that
                        // measure's own SetStatus accepts it.
                        isSuccessful = spectralColorModuleInfo.SetStatus(defId, newStatus);
                    }
                    break;
                case InspectionModules.rlm:
                    if (rlmModuleInfo != null)
                    {
                        isSuccessful = rlmModuleInfo.SetStatus(defId, newStatus);
                    }
                    break;
            }
            return isSuccessful;
        }

        /// <summary>
        /// Gets a conventional report element.
        /// </summary>
        /// <returns>New report element.</returns>
        internal virtual ReportElement GetReportElem()
        {
            // Calling the base version always throws ReelDataException.
            throw new ReelDataException("Not implemented");
        }
    }
}
