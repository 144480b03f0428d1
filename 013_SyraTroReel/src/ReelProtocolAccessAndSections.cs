/*
 * Length figures for a reel (active, inactive and total length plus lane count) are kept together
 * with the protocol sections they belong to, and all of it is serializable through DataContract.
 * ReelLanesLengthStats is filled either from inspection status records via UpdatedStatusStatistics
 * or from plain numbers, and Add sums two of them. ProtocolSectionDef ties one stats object to a
 * protocol id and an optional sub-protocol id. ReelProtocolAccess keeps an array of sections, can
 * concatenate several access sets, and GetLengthStatistics folds every section's stats into one
 * new object. Public properties have empty private setters, so values set through them are dropped
 * and the protected fields carry the state.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using SyraTro.Reel.XReelProtocol;
#nullable enable
namespace SyraTro.Reel
{
    /// <summary>
    /// Two independent flags track validity: lenDataValid covers the three lengths and
    /// laneDataValid covers nbLanes. IsValid needs both.
    /// </summary>
    [DataContract]
    public class ReelLanesLengthStats
    {
        [DataMember]
        protected double allLength;
        [DataMember]
        protected double inactiveLength;
        [DataMember]
        protected double activeLength;
        [DataMember]
        protected bool lenDataValid;
        [DataMember]
        protected int nbLanes;
        [DataMember]
        protected bool laneDataValid;
     
        internal ReelLanesLengthStats()
        {
            // A default instance has zero lengths and no lanes, and both flags are false.
            allLength = inactiveLength = activeLength = 0.0;
            nbLanes = 0;
            lenDataValid = laneDataValid = false;
        }

        /// <summary>
        /// A null source leaves the default, invalid state.
        /// </summary>
        internal ReelLanesLengthStats(ReelLanesLengthStats? src) : this()
        {
            if(src != null)
            {
                allLength = src.allLength;
                inactiveLength = src.inactiveLength;
                activeLength = src.activeLength;
                nbLanes = src.nbLanes;
                lenDataValid = src.lenDataValid;
                laneDataValid = src.laneDataValid;
            }
        }

        /// <summary>
        /// Only the lengths come from src. The lane count comes from newNbLanes, and only if it is
        /// positive. Zero or a negative value leaves nbLanes at 0 and laneDataValid false, even
        /// when src had lane data.
        /// </summary>
        internal ReelLanesLengthStats(ReelLanesLengthStats? src, int newNbLanes) : this()
        {
            if (src != null)
            {
                allLength = src.allLength;
                inactiveLength = src.inactiveLength;
                activeLength = src.activeLength;
                lenDataValid = src.lenDataValid;
            }
            if (newNbLanes > 0)
            {
                nbLanes = newNbLanes;
                laneDataValid = true;
            }
        }

        internal ReelLanesLengthStats(List<InspectionStatusInfo> statusProt, CutPositions cutsToUpdate, Dictionary<string, MaculatureAreaData>? macuCutList, double allLen, Dictionary<string, LaneDefData>? lanes) : this()
        {
            // The statistics run over all inspection modules. If GetReelLengthByStatus returns
            // null, active and inactive stay 0, but lenDataValid is still set to true.
            UpdatedStatusStatistics stats = new UpdatedStatusStatistics(InspectionModules.All, statusProt, cutsToUpdate, macuCutList, lanes);
            var act_len = stats.GetReelLengthByStatus();
            lenDataValid = true;
            if (act_len != null)
            {
                activeLength = act_len.ActiveLength;
                inactiveLength = act_len.InactiveLength;
            }
            // allLength is kept only when the computed lengths sum to less than LargeFailEpsVal,
            // and otherwise stays 0. For example, active 0, inactive 0 and allLen 120 store 120,
            // and InactiveLength then reports 120.
            if(activeLength + inactiveLength < ReadWriteCoords.LargeFailEpsVal) // for from size for older xx-protocols
            {
                allLength = allLen;
            }
            // A null lanes dictionary counts as one lane. An empty dictionary gives 0 lanes, yet
            // laneDataValid is still true.
            nbLanes = 1;
            if(lanes != null)
            {
                nbLanes = lanes.Count;
            }
            laneDataValid = true;
        }
        /// <summary>
        /// Same flow as the lanes overload, except that no lane definitions are passed to the
        /// statistics and the lane count is taken as given.
        /// </summary>
        internal ReelLanesLengthStats(List<InspectionStatusInfo> statusProt, CutPositions cutsToUpdate, Dictionary<string, MaculatureAreaData>? macuCutList, double allLen, int nbL) : this()
        {
            UpdatedStatusStatistics stats = new UpdatedStatusStatistics(InspectionModules.All, statusProt, cutsToUpdate, macuCutList, null);
            var act_len = stats.GetReelLengthByStatus();
            lenDataValid = true;
            if (act_len != null)
            {
                activeLength = act_len.ActiveLength;
                inactiveLength = act_len.InactiveLength;
            }
            if (activeLength + inactiveLength < ReadWriteCoords.LargeFailEpsVal) // for from size for older xx-protocols
            {
                allLength = allLen;
            }
            nbLanes = nbL; 
            laneDataValid = true;
        }

        /// <summary>
        /// Lengths are taken directly, with the same rule that allLength is stored only when active
        /// plus inactive is below LargeFailEpsVal.
        /// </summary>
        internal ReelLanesLengthStats(double activeLen, double inactiveLen, double allLen, int nbL) : this()
        {
            inactiveLength = inactiveLen;
            activeLength = activeLen;
            lenDataValid = true;
            if (activeLength + inactiveLength < ReadWriteCoords.LargeFailEpsVal) // for from size for older xx-protocols
            {
                allLength = allLen;
            }
            nbLanes = nbL;
            laneDataValid = true;
        }

        [DataMember]
        public double InactiveLength
        {
            get 
            {
                // When no active or inactive length was computed, the stored total stands in as
                // the inactive length.
                if (activeLength + inactiveLength < ReadWriteCoords.LargeFailEpsVal)
                {
                    return allLength; // no calculated values of inactive and active length
                }
                else
                {
                    return inactiveLength;
                }
            }
            private set { }
        }
        [DataMember]
        public double ActiveLength
        {
            get 
            { 
                return activeLength;
            }
            private set { }
        }
        [DataMember]
        public bool IsValid
        {
            get { 
                if(lenDataValid && laneDataValid)
                {
                    return true;
                }
                return false;
            }
            private set { }
        }

        [DataMember]
        public bool LenDataValid
        {
            get => lenDataValid;
            private set { }
        }

        [DataMember]
        public int NbLanes
        {
            get => nbLanes;
            private set { }
        }

        [DataMember]
        public bool LaneDataValid
        {
            get => laneDataValid;
            private set { }
        }

        /// <summary>
        /// Nothing changes unless src has valid lengths. If this instance has no valid lengths, it
        /// copies src. Otherwise the lengths are summed, and the lane counts are compared only when
        /// both sides have lane data.
        /// </summary>
        internal void Add(ReelLanesLengthStats src)
        { 
            if(src != null)
            {
                if(src.lenDataValid)
                {
                    if(lenDataValid)
                    {
                        // add stats ...
                        inactiveLength = InactiveLength + src.InactiveLength;
                        allLength += src.allLength;
                        activeLength += src.activeLength;
                        if(laneDataValid && src.laneDataValid) // if not valid, the log warning should have occured before
                        {
                            if(nbLanes != src.nbLanes)
                            {
                                // The lengths have already been summed when this throws.
                                throw new OrderProtocolException("Add of ReelLanesLengthStats failed, different lane numbers: "+src.nbLanes.ToString()+" vs. "+nbLanes.ToString()+"!!!");
                            }
                        }
                    }
                    else
                    {
                        // copy all ...
                        allLength = src.allLength;
                        inactiveLength = src.inactiveLength;
                        activeLength = src.activeLength;
                        lenDataValid = true;
                        // Lane data comes from src only if src has it. Otherwise this instance
                        // keeps its own lane fields and flag.
                        if (src.laneDataValid)
                        {
                            nbLanes = src.nbLanes;
                            laneDataValid = true;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Bundles a sub-protocol id with its length stats and coordinates. Only Id and LenStats are
    /// exposed.
    /// </summary>
    public class SubProtAccessData
    {
        private string  id;
        private ReelLanesLengthStats lenStats;
        private XYCoords xyCoords; //for future usage/better checking of number of subprotocols see PopDownProtocol, AddToReelAccess

        internal SubProtAccessData(string subProtId, ReelLanesLengthStats stats, XYCoords coords)
        {
            id = subProtId;
            lenStats = stats;
            xyCoords = coords;  
        }

        internal ReelLanesLengthStats LenStats
        {
            get => lenStats;
        }
        internal string Id
        {
            get => id;
        }
    }

    /// <summary>
    /// IsReference makes the serializer preserve object identity, so an instance referenced several
    /// times is written once.
    /// </summary>
    [DataContract(IsReference = true)]
    public class ProtocolSectionDef
    {
        [DataMember]
        protected string protocolId;
        [DataMember]
        protected string subProtocolId;
        [DataMember]
        protected ReelLanesLengthStats lengthStats;

        protected ProtocolSectionDef()
        {
        }
        /// <summary>
        /// The copy shares the same ReelLanesLengthStats instance as src rather than cloning it.
        /// </summary>
        protected ProtocolSectionDef(ProtocolSectionDef? src) : this()
        {
            if(src != null)
            {
                protocolId = src.protocolId;
                subProtocolId = src.subProtocolId;
                lengthStats = src.lengthStats;
            }
        }

        /// <summary>
        /// subProtId is null for a section that covers a whole protocol.
        /// </summary>
        public ProtocolSectionDef(string protId, string? subProtId, ReelLanesLengthStats lenStats)
        { 
            protocolId = protId;
            subProtocolId = subProtId;
            lengthStats = lenStats;
        }

        [DataMember]
        public string ProtocolId
        {
            get { return protocolId; }
            private set { }
        }
        [DataMember]
        public string? SubProtocolId
        {
            get => subProtocolId;
            private set { }
        }
        [DataMember]
        public ReelLanesLengthStats LengthStats
        {
            get => lengthStats;
            private set { }
        }

    }

    
      
    /// <summary>
    /// Adds the reel's customer id to the section list handled by the base class.
    /// </summary>
    [DataContract]
    public class ReelProtocolAccessAndId : ReelProtocolAccess
    {
        [DataMember]
        private string reelCustomerId;

        public ReelProtocolAccessAndId(string id,List<ProtocolSectionDef> sectionAccessData) : base(sectionAccessData)
        {
            reelCustomerId = id;
        }

        [DataMember]
        public string ReelCustomerId
        {
            get { return reelCustomerId; }
            private set { }
        }
    }


    /// <summary>
    /// The KnownType attributes let the serializer handle XReelProtocolAccess and
    /// XProtocolSectionDef instances where the base types are declared.
    /// </summary>
    [KnownType(typeof(XReelProtocolAccess))]
    [DataContract(IsReference = true)]
    [KnownType(typeof(XProtocolSectionDef))]
    public class ReelProtocolAccess
    {
        /// <summary>
        /// sections stays null after the parameterless constructor and after the dictionary
        /// constructor with null or empty input. NbSections treats null as 0.
        /// </summary>
        [DataMember]
        protected ProtocolSectionDef[] sections = null!;

        protected ReelProtocolAccess()
        {
        }
        /// <summary>
        /// Only the array is new. The section objects are shared with cp.
        /// </summary>
        protected ReelProtocolAccess(ReelProtocolAccess cp)
        {
            sections = new ProtocolSectionDef[cp.sections.Length];
            for(int i = 0; i < cp.sections.Length; ++i)
            {
                sections[i] = cp.sections[i]; 
            }
        }

        public ReelProtocolAccess(string protId, ReelLanesLengthStats protStats)
        {
            sections = new ProtocolSectionDef[1];
            sections[0] = new ProtocolSectionDef(protId, null, protStats);
        }
        public ReelProtocolAccess(string protId, string subProtId, ReelLanesLengthStats protStats)
        {
            sections = new ProtocolSectionDef[1];
            sections[0] = new ProtocolSectionDef(protId, subProtId, protStats);
        }
        /// <summary>
        /// Creates one section per dictionary entry, in enumeration order, all with the same
        /// protId.
        /// </summary>
        public ReelProtocolAccess(string protId, Dictionary<string, ReelLanesLengthStats> subProtAccessData)
        {
            sections = new ProtocolSectionDef[subProtAccessData.Count];
            int i = 0; 
            foreach(var subProt in subProtAccessData)
            {   
                sections[i++] = new ProtocolSectionDef(protId, subProt.Key, subProt.Value); 
            }
        }
        public ReelProtocolAccess(List<ProtocolSectionDef> sectionAccessData)
        { 
            sections = new ProtocolSectionDef[sectionAccessData.Count];
            int i = 0;
            foreach(var sectionDef in sectionAccessData)
            {
                sections[i++] = sectionDef;
            }
        }
        /// <summary>
        /// set1's sections come first, then set2's. For example, 2 + 3 sections fill indices 0–1
        /// from set1 and 2–4 from set2.
        /// </summary>
        public ReelProtocolAccess(ReelProtocolAccess set1, ReelProtocolAccess set2)
        {
          
            int nbIds = set1.NbSections + set2.NbSections;
            sections = new ProtocolSectionDef[nbIds];

            int j = 0;
            for (j=0; j < set1.NbSections; ++j)
            {
                sections[j] = set1.sections[j];
            }
            for (j = 0; j < set2.NbSections; ++j)
            {
                sections[set1.NbSections + j] = set2.sections[j];
            }
        }

        /// <summary>
        /// The first pass sums the sizes and the second copies each set at offset k. For example,
        /// sets of 2 and 1 sections are written at k = 0 and k = 2.
        /// </summary>
        public ReelProtocolAccess(Dictionary<string, ReelProtocolAccess> listOfSets)
        {
            if(listOfSets != null)
            {
                if(listOfSets.Count > 0)
                {
                    int nbIds = 0;
                    foreach(var set in listOfSets.Values)
                    {
                        nbIds += set.NbSections;
                    }
                    sections = new ProtocolSectionDef[nbIds];
                    int j = 0;
                    int k = 0;
                    foreach (var set in listOfSets.Values)
                    {
                        for (j = 0; j < set.NbSections; ++j)
                        {
                            sections[j + k] = set.sections[j];
                        }
                        k += set.NbSections;
                    }
                }
            }
        }

        [DataMember]
        public int NbSections
        {
            get => sections == null ? 0 : sections.Length; 
            private set { }
        }

        [DataMember]
        public ProtocolSectionDef[] Sections
        {
            get => sections;
            private set { }
        }

        /// <summary>
        /// Returns each distinct protocol id once, in first-seen order, or null when there are no
        /// sections.
        /// </summary>
        [DataMember]
        public List<string>? ProtIdsInvolved
        { 
            get { 
                if(NbSections > 0)
                {
                    List<string> ids = new List<string>();
                    foreach (var section in sections)
                    {
                        if (!ids.Contains(section.ProtocolId))
                        {
                            ids.Add(section.ProtocolId);
                        }
                    }
                    return ids;
                }
                return null; 
            } 
            private set { }
        }

        /// <summary>
        /// The first non-null stats are copied so that the later Add calls do not change the
        /// section's own object. Null stats on earlier sections are skipped until a copy exists,
        /// and null ones afterwards are ignored by Add. The result is null when there are no
        /// sections or none carry stats. Sections with differing lane counts make Add throw
        /// OrderProtocolException.
        /// </summary>
        public ReelLanesLengthStats? GetLengthStatistics()
        {
            ReelLanesLengthStats? stats = null;
            if (sections != null)
            {
                foreach (var section in sections)
                {
                    if (stats == null)
                    {
                        stats = section.LengthStats == null ? null : new ReelLanesLengthStats(section.LengthStats);
                    }
                    else
                    {
                        stats.Add(section.LengthStats);
                    }
                }
            }
            return stats;
        }

    }
}
