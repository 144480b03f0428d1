using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    /// <summary>
    /// Contains all Reel information of a spectral color inspection module within a syratro sporadic report.
    /// </summary>
    [DataContract]
    public class SpectralColorModuleData
    {
        /// <summary>
        /// Module id prefix for spot based coordinates.
        /// </summary>
        [DataMember]
        protected string idPrefix;

        /// <summary>
        /// The part of the module data referring to the start and the end of the measurements.
        /// </summary>
        [DataMember]
        protected InspectionStatusProtocol statusProt;

        /// <summary>
        /// List of settings over a time period as they are valid.
        /// </summary>
        [DataMember]
        protected SpectralColorSettingsListData settingsValidList;

        /// <summary>
        /// References to the referred data elements inside the report file.
        /// </summary>
        [DataMember]
        protected Dictionary<string, SpectralColorFieldReferenceData> fieldReferences;

        /// <summary>
        /// All specified image positions.
        /// </summary>
        [DataMember]
        protected Dictionary<string, SpectralColorFieldPositionData> positions;

        /// <summary>
        /// List of information about all sporadic reference images.
        /// </summary>
        [DataMember]
        protected InspectionReferenceImages referenceImages;

        /// <summary>
        /// All specified sporadic measurements.
        /// </summary>
        [DataMember]
        protected Dictionary<string, SpectralColorMeasureData> measures;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SpectralColorModuleData()
        {
        }

        /// <summary>
        /// Tests if there is an inspection state change from off to on.
        /// </summary>
        /// <returns>True if there is an inspection state change from off to on.</returns>
        internal bool ContainsValidActiveRange()
        {
            if (statusProt != null)
            {
                return statusProt.ContainsEnlargedActiveRange();
            }

            return false;
        }

        /// <summary>
        /// Calculates the splice identifiers for all inspection status information.
        /// </summary>
        /// <param name="splices">List of splices with absolute coordinates.</param>
        /// <returns>True if all splice ids could be completed.</returns>
        internal bool AssignSpliceInfo(SplicesProtocol splices)
        {
            if (statusProt != null)
            {
                return statusProt.AssignSpliceInfo(splices);
            }
            return false;
        }

        /// <summary>
        /// Change a defect status inside sub measures.
        /// </summary>
        /// <param name="defId">Defect Id with module prefix.</param>
        /// <param name="newStatus">The new status.</param>
        /// <returns>True if the new status could successfully be set.</returns>
        internal bool SetStatus(string defId, DefectData.DefectStatusType newStatus)
        {
            bool isSuccessful = false;
            // The caller passes the key in its prefixed, report-wide form; the lookup in measures
            // needs the local key without the module prefix.
            string localDefId = SeveralProtocolsKeyManagement.LocalFromSevProtsKey(idPrefix, defId);
            if (measures != null)
            {
                // An unknown id leaves the status unchanged and returns false, without an
                // exception.
                if (measures.ContainsKey(localDefId))
                {
                    isSuccessful = measures[localDefId].SetStatus(newStatus);
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// Gets the image data for a specified reference image id.
        /// </summary>
        /// <param name="refId">Reference image id.</param>
        /// <returns>Image data for a reference image.</returns>
        public ImageLocData GetReferenceImageData(string refId)
        {
            if (referenceImages != null)
            {
                return referenceImages.GetReferenceImageData(refId);
            }
            return null;
        }

        /// <summary>
        /// Gets the time mode inspection status.
        /// </summary>
        /// <returns>List of all inspection status.</returns>
        public List<InspectionStatusInfo> GetStatus()
        {
            if (statusProt != null)
            {
                return statusProt.GetStatusInfo();
            }
            return null;
        }

        /// <summary>
        /// Gets the measure positions.
        /// </summary>
        /// <returns>Measure positions.</returns>
        public Dictionary<string, SpectralColorFieldPositionData> GetPositions()
        {
            return positions;
        }

        /// <summary>
        /// Gets all measures.
        /// </summary>
        /// <returns>All inspection measures.</returns>
        public Dictionary<string, SpectralColorMeasureData> GetMeasures()
        {
            // Returns a new dictionary whose keys carry the module prefix, so callers never see or
            // change the local keys in measures. Null when there are no measures at all.
            Dictionary<string, SpectralColorMeasureData> measuresXIds = null;
            if (measures != null)
            {
                measuresXIds = new Dictionary<string,SpectralColorMeasureData>();
                foreach (KeyValuePair<string, SpectralColorMeasureData> keyVal in measures)
                {
                    // Add throws on a duplicate key, so two local keys must never map to the same
                    // prefixed key.
                    measuresXIds.Add(SeveralProtocolsKeyManagement.SevProtsKey(idPrefix, keyVal.Key), keyVal.Value);
                }
            }
            return measuresXIds;
        }

        /// <summary>
        /// Add contents of all sporadic container of a report.
        /// </summary>
        /// <param name="additionalData">New sporadic data.</param>
        internal void Add(SpectralColorModuleData additionalData)
        {
            if (additionalData != null)
            {
                // The prefix of the part added last wins; CompleteAndCalcAbsPosition sets it again
                // later.
                idPrefix = additionalData.idPrefix;
                if (additionalData.statusProt != null)
                {
                    // Each sub container is created only when the added part brings data for it,
                    // so a null field still means "nothing received".
                    if (statusProt == null)
                    {
                        statusProt = new InspectionStatusProtocol();
                    }
                    statusProt.Add(additionalData.statusProt);
                }
                if (additionalData.settingsValidList != null)
                {
                    if (settingsValidList == null)
                    {
                        settingsValidList = new SpectralColorSettingsListData();
                    }
                    settingsValidList.Add(additionalData.settingsValidList);
                }
                if (additionalData.positions != null)
                {
                    if (positions == null)
                    {
                        positions = new Dictionary<string, SpectralColorFieldPositionData>();
                    }
                    foreach (KeyValuePair<string, SpectralColorFieldPositionData> keyVal in additionalData.positions)
                    {
                        // On a duplicate key the first part added wins and later entries are
                        // dropped silently.
                        if (!positions.ContainsKey(keyVal.Key))
                        {
                            positions.Add(keyVal.Key, keyVal.Value);
                        }
                    }
                }
                if (additionalData.fieldReferences != null)
                {
                    if (fieldReferences == null)
                    {
                        fieldReferences = new Dictionary<string, SpectralColorFieldReferenceData>();
                    }
                    foreach (KeyValuePair<string, SpectralColorFieldReferenceData> keyVal in additionalData.fieldReferences)
                    {
                        if (!fieldReferences.ContainsKey(keyVal.Key))
                        {
                            fieldReferences.Add(keyVal.Key, keyVal.Value);
                        }
                    }
                }
                if (additionalData.referenceImages != null)
                {
                    if (referenceImages == null)
                    {
                        referenceImages = new InspectionReferenceImages();
                    }
                    referenceImages.Add(additionalData.referenceImages);
                }
                if (additionalData.measures != null)
                {
                    if (measures == null)
                    {
                        measures = new Dictionary<string, SpectralColorMeasureData>();
                    }
                    foreach (KeyValuePair<string, SpectralColorMeasureData> keyVal in additionalData.measures)
                    {
                        if (!measures.ContainsKey(keyVal.Key))
                        {
                            measures.Add(keyVal.Key, keyVal.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Completes the settings data from the preceding one an calculates absolute positions in the reel.
        /// </summary>
        /// <param name="idPrefixN">Identification prefix.</param>
        /// <param name="posAccess">Access to all needed reel element info.</param>
        /// <param name="cutPosList">List with all cut positions.</param>
        internal void CompleteAndCalcAbsPosition(string idPrefixN, ReelProtocolPositionAccessData posAccess,
            CutPositions cutPosList)
        {
            // A null prefix is stored as empty so that the key mapping in GetMeasures and
            // SetStatus never works with null.
            if (idPrefixN != null)
            {
                idPrefix = idPrefixN;
            }
            else
            {
                idPrefix = "";
            }
            // Status and settings ranges are completed before the measures, because each measure
            // is completed against settingsValidList, positions and fieldReferences.
            if (statusProt != null)
            {
                statusProt.DetermineAbsPosAndEndOfStateData(posAccess, cutPosList);
            }

            if (settingsValidList != null)
            {
                settingsValidList.DetermineAbsPosAndEndOfStateData(posAccess, cutPosList);
            }

            if (fieldReferences != null)
            {
                foreach (SpectralColorFieldReferenceData refInfo in fieldReferences.Values)
                {
                    refInfo.CompleteAndCalcAbsPosition(posAccess, cutPosList);
                }
            }

            if (positions != null)
            {
                foreach (SpectralColorFieldPositionData pos in positions.Values)
                {
                    // Positions must hold complete coordinates before any measure uses them below.
                    pos.CompleteCoordinates(posAccess);
                }
            }

            if (measures != null)
            {
                if (positions != null)
                {
                    // Failed ids are collected first and removed after the loop, because removing
                    // from a Dictionary while enumerating it throws.
                    List<string> errMeasuresIds = new List<string>();
                    foreach (KeyValuePair<string, SpectralColorMeasureData> measVal in measures)
                    {
                        if (!measVal.Value.CompleteAndCalcAbsPosition(settingsValidList, positions, fieldReferences,
                            posAccess, cutPosList))
                        {
                            WriteProtocolLogs.WriteErrorMessage("SpectralColorModuleData.CalcAbsPos: " + measVal.Key +
                                " not complete. Remove it.");
                            errMeasuresIds.Add(measVal.Key);
                        }
                    }
                    if (errMeasuresIds.Any())
                    {
                        foreach (string errId in errMeasuresIds)
                        {
                            measures.Remove(errId);
                        }
                    }
                }
                else
                {
                    WriteProtocolLogs.WriteErrorMessage("SpectralColorModuleData.CalcAbsPos: no meas pos. List invalid.");
                    // Without positions no measure can be placed, so the whole measure set is
                    // dropped rather than kept incomplete.
                    measures = null;
                }
            }
        }

        /// <summary>
        /// Gets a conventional report element.
        /// </summary>
        /// <param name="elName">Element name.</param>
        /// <returns>New report element.</returns>
        internal virtual ReportElement GetReportElem(string elName)
        {
            throw new ReelDataException("Not implemented");
        }
    }
}
