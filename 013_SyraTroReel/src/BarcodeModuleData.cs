/*
 * Collects one module's barcode data: a status protocol, a validity parameter list, and positions
 * and measures keyed by local ids. Add merges another module's data into this one, and
 * CompleteAndCalcAbsPosition then sets the id prefix and completes every part. Positions are
 * completed before measures, because each measure looks up its position, and measures whose
 * position is missing are removed. Outside the class, measure keys appear in combined form, built
 * by SeveralProtocolsKeyManagement from idPrefix and the local key; SetStatus turns a combined key
 * back into a local one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SyraTro.Logging;

namespace SyraTro.Reel
{
    [DataContract]
    public class BarcodeModuleData
    {
        [DataMember]
        protected string idPrefix = null;
        [DataMember]
        protected InspectionStatusProtocol statusProt = null;
        [DataMember]
        protected BarcodeParameterListData paramValidList = null;
        [DataMember]
        protected Dictionary<string, BarcodePositionData> positions = null;
        [DataMember]
        protected Dictionary<string, BarcodeMeasureData> measures = null;

        public BarcodeModuleData() : base()
        {
        }

        /// <summary>
        /// False when no status protocol is present; otherwise the status protocol decides.
        /// </summary>
        internal bool ContainsValidActiveRange()
        {
            if (statusProt != null)
            {
                return statusProt.ContainsEnlargedActiveRange();
            }
            return false;
        }

        /// <summary>
        /// Returns null rather than an empty list when there is no status protocol.
        /// </summary>
        public List<InspectionStatusInfo> GetStatus()
        {
            if (statusProt != null)
            {
                return statusProt.GetStatusInfo();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// defId is a combined key, so it is reduced to the local key with idPrefix before the
        /// lookup. The method returns false when there are no measures or the key is unknown;
        /// otherwise the measure's own SetStatus decides.
        /// </summary>
        internal bool SetStatus(string defId, DefectData.DefectStatusType newStatus)
        {
            bool gotIt = false;
            string localDefId = SeveralProtocolsKeyManagement.LocalFromSevProtsKey(idPrefix, defId);
            if ((measures != null) && (measures.ContainsKey(localDefId)))
            {
                gotIt = measures[localDefId].SetStatus(newStatus);
            }
            return gotIt;
        }

        internal bool AssignSpliceInfo(SplicesProtocol splices)
        {
            if (statusProt != null)
            {
                return statusProt.AssignSpliceInfo(splices);
            }
            return false;
        }

        public Dictionary<string, BarcodePositionData> GetPositions()
        {
            return positions;
        }

        /// <summary>
        /// Builds a new dictionary on each call, keyed by combined keys but holding the same
        /// measure objects. Returns null when there are no measures.
        /// </summary>
        public Dictionary<string, BarcodeMeasureData> GetMeasures()
        {
            Dictionary<string, BarcodeMeasureData> sevProtsMeasures = null;
            if (measures != null)
            {
                sevProtsMeasures = new Dictionary<string, BarcodeMeasureData>();
                foreach (KeyValuePair<string, BarcodeMeasureData> kvp in measures)
                {
                    sevProtsMeasures.Add(SeveralProtocolsKeyManagement.SevProtsKey(idPrefix, kvp.Key), kvp.Value);
                }
            }
            return sevProtsMeasures;
        }

        internal void Add(BarcodeModuleData additionalData)
        {
            if (additionalData != null)
            {
                // Overwrites idPrefix on every merge, even when the incoming prefix is null.
                idPrefix = additionalData.idPrefix;
                if (additionalData.statusProt != null)
                {
                    if (statusProt == null)
                    {
                        statusProt = new InspectionStatusProtocol();
                    }
                    // Creates an empty status protocol first if needed, so that merging into a
                    // module that had none still works.
                    statusProt.Add(additionalData.statusProt);
                }
                if (additionalData.paramValidList != null)
                {
                    if (paramValidList == null)
                    {
                        paramValidList = new BarcodeParameterListData();
                    }
                    paramValidList.Add(additionalData.paramValidList);
                }
                if (additionalData.positions != null)
                {
                    if (positions == null)
                    {
                        positions = new Dictionary<string, BarcodePositionData>();
                    }
                    foreach (KeyValuePair<string, BarcodePositionData> kvp in additionalData.positions)
                    {
                        // On a duplicate key, the entry already present is kept and the incoming
                        // one is ignored.
                        if (!positions.ContainsKey(kvp.Key))
                        {
                            positions.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
                if (additionalData.measures != null)
                {
                    if (measures == null)
                    {
                        measures = new Dictionary<string, BarcodeMeasureData>();
                    }
                    foreach (KeyValuePair<string, BarcodeMeasureData> kvp in additionalData.measures)
                    {
                        // Same first-wins rule as for positions: an incoming measure with an
                        // existing key is dropped.
                        if (!measures.ContainsKey(kvp.Key))
                        {
                            measures.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must be called after all merging, since it fixes idPrefix and resolves measures against
        /// the positions held at that moment.
        /// </summary>
        internal void CompleteAndCalcAbsPosition(string idPrefixN, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
	    {
		    if (idPrefixN != null)
		    {
			    idPrefix = idPrefixN;
		    }
		    else
		    {
			    // A null prefix becomes an empty string, so later key building always receives a
			    // string.
			    idPrefix = "";
		    }

		    if (statusProt != null)
		    {
			    statusProt.DetermineAbsPosAndEndOfStateData(posAccess, cutPosList);
		    }
		    if (paramValidList != null)
		    {
			    paramValidList.DetermineAbsPosAndEndOfStateData(posAccess, cutPosList);
		    }
		    // Positions are completed first because each measure below reads its position's
		    // completed data.
		    if (positions != null)
		    {
			    foreach(BarcodePositionData pos in positions.Values)
			    {
				    pos.CompleteAndCalcAbsPosition(posAccess, cutPosList);
			    }
            }
		    if (measures != null)
		    {
                if (positions != null)
                {
				    // Invalid keys are collected and removed after the loop, because removing
				    // entries from a Dictionary while enumerating it throws
				    // InvalidOperationException.
				    List<string> delNames = new List<string>();
				    foreach(KeyValuePair<string, BarcodeMeasureData> measure in measures)
				    {
					    if (measure.Value.CompleteAndCalcAbsPosition(positions, paramValidList, posAccess, cutPosList) == false)
					    {
						    WriteProtocolLogs.WriteErrorMessage("Error in Barcode: PosId of Measure " + measure.Key + " is no valid PosId.");
						    delNames.Add(measure.Key);
					    }
				    }
				
				    if (delNames.Any())
				    {
					    foreach(string name in delNames)
					    {
						    measures.Remove(name);
					    }
				    }
                }
                else
                {
                    WriteProtocolLogs.WriteErrorMessage("BarcodeModuleData: no positions");
                    // Without any positions, no measure can be resolved, so all of them are
                    // discarded.
                    measures = null;
                }
		    }
	    }

        internal virtual ReportElement GetReportElem(string barcodeModuleName)
        {
            throw new ReelDataException("BarcodeModuleData.GetReportElem: Not Implemented Yet.");
        }
    }
}
