/*
 * Builds runtime use and use-area definitions from their descriptions, places them with a shared
 * ProtocolFormatPositionAccessData, and stores the status records and lane helpers kept next to
 * them. UsesData must be built first, because UseAreasData and ChangeableLaneDefData get that
 * UsesData and UseAreaDefData looks up each of its use ids there to take its sections. Both
 * collection classes keep their entries in protected DataMember dictionaries of the changeable
 * subtype, and their public properties hand out freshly built base-typed copies. The
 * calcAssignToSection methods add to an assign collection the keys of entries that match a given
 * rectangle, so callers can add to one assign object over several calls.
 */
using SyraTro.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace SyraTro.Reel
{
    /// <summary>
    /// KnownType lets the DataContract serializer handle the ChangeableUseDefData values held in
    /// the uses dictionary.
    /// </summary>
    [KnownType(typeof(ChangeableUseDefData))]
    [DataContract]
    public class UsesData : UsesDescData
    {
        /// <summary>
        /// Holds the real state, keyed like UsesDesc; the public Uses property is only a base-typed
        /// view over it.
        /// </summary>
        [DataMember]
        protected Dictionary<string, ChangeableUseDefData> uses;

        protected UsesData(UsesDescData desc, ProtocolFormatPositionAccessData posAccess)
            : base(desc)
        {
            uses = new Dictionary<string, ChangeableUseDefData>();
            // Builds one entry for each description and completes its coordinates at once, so
            // every stored use already has a position before any area looks it up. A duplicate key
            // would make Add throw, though keys that come from a dictionary are unique.
            foreach (KeyValuePair<string, IndividualUseDescData> itemUseDesc in UsesDesc)
            {
                ChangeableUseDefData items = new ChangeableUseDefData(itemUseDesc.Value, posAccess);
                items.CompleteCoordinates(posAccess);
                uses.Add(itemUseDesc.Key, items);
            }
        }

        /// <summary>
        /// Returns a new dictionary on every get, because a Dictionary of ChangeableUseDefData
        /// cannot be cast to one of UseDefData. Adding to or removing from the result leaves uses
        /// unchanged, but the values are the same objects. An empty or null store gives null, not
        /// an empty dictionary.
        /// </summary>
        [DataMember]
        public Dictionary<string, UseDefData> Uses
        {
            get
            {
                if ((uses != null) && (uses.Count > 0))
                {
                    Dictionary<string, UseDefData> collect = new Dictionary<string, UseDefData>();
                    foreach (KeyValuePair<string, ChangeableUseDefData> item in uses)
                    {
                        collect.Add(item.Key, item.Value);
                    }
                    return collect;
                }
                return null;
            }
            // The empty setter throws away any value the serializer passes in, so after
            // deserialization the protected uses field carries the data.
            private set { }
        }

        /// <summary>
        /// Reads the status from the description, not from the built uses, and gives undef when
        /// UsesDesc is null or has no such key.
        /// </summary>
        public IndividualUseDescData.UseDescStatus Status(string key)
        {
            Dictionary<string, IndividualUseDescData> desc = UsesDesc;

            if (desc != null)
            {
                if (desc.ContainsKey(key))
                {
                    return desc[key].Status;
                }
            }
            return IndividualUseDescData.UseDescStatus.undef;
        }

        /// <summary>
        /// True when uses is null; with exactly one entry the result is that entry's FillsFormat;
        /// zero entries or two or more give false.
        /// </summary>
        [DataMember]
        public bool IsDefault
        {
            get
            {
                if (uses != null)
                {
                    if (uses.Count == 1)
                    {
                        // test the enumerator into the uses
                        return uses.First().Value.FillsFormat;
                    }
                    return false;
                }
                return true;
            }
            private set { /* Needs to be implemented because DataContract with get and without set leads to an error */}
        }

        /// <summary>
        /// Gets the pointer to the Use definition
        /// </summary>
        /// <param name="id">id of useDef</param>
        /// <returns></returns>
        public UseDefData Use(string id)
        {
            // Gives null for a null store, an empty one or an unknown id, so callers must check
            // the result.
            UseDefData result = null;
            if (uses != null)
            {
                if (uses.Count > 0)
                {
                    if (uses.ContainsKey(id))
                    {
                        result = uses[id];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the key of each use whose IsAssignedTo(extend) is true, and skips keys already
        /// present so repeated calls add nothing twice. A null assign is ignored and nothing is
        /// returned.
        /// </summary>
        public void calcAssignToSection(Rect extend, UseAssignData assign)
        {
            if (assign != null)
            {
                if (uses != null)
                {
                    if (uses.Any())
                    {
                        foreach (KeyValuePair<string, ChangeableUseDefData> use in uses)
                        {
                            if (use.Value.IsAssignedTo(extend))
                            {
                                if (!assign.Contains(use.Key))
                                {
                                    assign.Add(use.Key);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    [DataContract]
    public class ChangeableUseAreaDefData : UseAreaDefData
    {
        /// <summary>
        /// Only passes its arguments to the protected base constructor, which lets UseAreasData in
        /// this assembly create areas.
        /// </summary>
        internal ChangeableUseAreaDefData(IndividualUseAreaDescData cp, UsesData allUses, ProtocolFormatPositionAccessData posAccess)
            : base(cp, allUses, posAccess)
        {
        }
    }

    [DataContract]
    public class UseAreaDefData : FullSectionCoords
    {
        /// <summary>
        /// Holds only uses that were found in allUses, keyed by id; it stays null when the
        /// description lists no ids.
        /// </summary>
        [DataMember]
        protected Dictionary<string, UseDefData> uses;

        [DataMember]
        protected uint nbCollected;

        /// <summary>
        /// When the description lists use ids, the area's coordinates are the union of those uses'
        /// sections; otherwise the base Init builds them from the description itself.
        /// </summary>
        protected UseAreaDefData(IndividualUseAreaDescData cp, UsesData allUses, ProtocolFormatPositionAccessData posAccess)
        {
            nbCollected = 0;
            if ((cp != null) && (cp.UseIds != null) && (cp.UseIds.Length > 0))
            {
                uses = new Dictionary<string, UseDefData>();
                Rect totalCover = Rect.Empty;
                // Duplicate ids and ids missing from allUses are skipped without error. Example:
                // ids {a, a, x} with only a known gives one entry, a, and its section as the
                // cover.
                foreach (string id in cp.UseIds)
                {
                    if (!uses.ContainsKey(id))
                    {
                        if ((allUses.Uses != null) && allUses.Uses.ContainsKey(id))
                        {
                            UseDefData _useAddress = allUses.Use(id);
                            // The first section found seeds the cover, because a union with
                            // Rect.Empty would stay empty.
                            if (totalCover.IsEmpty)
                            {
                                totalCover = _useAddress.Section_LeftUpperOrigin();
                            }
                            else
                            {
                                totalCover.Union(_useAddress.Section_LeftUpperOrigin());
                            }
                            uses.Add(id, _useAddress);
                        }
                    }
                }
                // When no listed id matched, uses is an empty dictionary and the area takes the
                // current upper-left format section of posAccess instead.
                if (totalCover == Rect.Empty)
                {
                    totalCover = posAccess.CurrentUpperLeftFormatSection;
                }
                InitFromCoords(totalCover, posAccess);
                // NbCollected is copied only on this branch; an area built through Init keeps 0.
                nbCollected = cp.NbCollected;
            }
            else
            {
                Init(cp, posAccess);
            }
        }

        [DataMember]
        public uint NbCollected
        {
            get { return nbCollected; }
            private set { }
        }

        /// <summary>
        /// An area that holds at least one use intersects only when one of its uses is assigned to
        /// extend, so its bounding rectangle alone does not count. With no collected uses, either
        /// null or empty, the base geometric test decides.
        /// </summary>
        public bool IntersectsWith(Rect extend)
        {
            if (uses != null)
            {
                if (uses.Any())
                {
                    foreach (KeyValuePair<string, UseDefData> use in uses)
                    {
                        if (use.Value.IsAssignedTo(extend))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            return base.IntersectsWith(extend);
        }
    }

    [DataContract]
    public class ChangeableUseAreasData : UseAreasData
    {
        internal ChangeableUseAreasData(UseAreasDescData desc, UsesData allUses, ProtocolFormatPositionAccessData posAccess)
            : base(desc, allUses, posAccess)
        {
        }
    }

    [KnownType(typeof(ChangeableUseAreaDefData))]
    [DataContract]
    public class UseAreasData : UseAreasDescData
    {
        /// <summary>
        /// Holds the real area state; UseAreas, SortedList and UseAreaDef all read from it.
        /// </summary>
        [DataMember]
        protected Dictionary<string, ChangeableUseAreaDefData> useAreas;

        protected UseAreasData(UseAreasDescData desc, UsesData allUses, ProtocolFormatPositionAccessData posAccess)
            : base(desc)
        {
            useAreas = new Dictionary<string, ChangeableUseAreaDefData>();

            // allUses must already hold its built uses here, since each area takes its sections
            // from it while it is being built.
            foreach (KeyValuePair<string, IndividualUseAreaDescData> itemUseAreaDesc in UseAreasDesc)
            {
                useAreas.Add(itemUseAreaDesc.Key, new ChangeableUseAreaDefData(itemUseAreaDesc.Value, allUses, posAccess));
            }
        }

        /// <summary>
        /// Like UsesData.Uses, this builds a new base-typed dictionary on each get and gives null
        /// when there are no areas.
        /// </summary>
        [DataMember]
        public Dictionary<string, UseAreaDefData> UseAreas
        {
            get
            {
                if ((useAreas != null) && (useAreas.Count > 0))
                {
                    Dictionary<string, UseAreaDefData> collect = new Dictionary<string, UseAreaDefData>();

                    foreach (KeyValuePair<string, ChangeableUseAreaDefData> item in useAreas)
                    {
                        collect.Add(item.Key, item.Value);
                    }
                    return collect;
                }
                return null;
            }
            private set { }
        }

        public UseAreaDefData UseAreaDef(string key)
        {
            UseAreaDefData result = null;
            if (useAreas != null)
            {
                if (useAreas.Count > 0)
                {
                    if (useAreas.ContainsKey(key))
                    {
                        result = useAreas[key];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get the ordered list of the useAreaIds where order is made according to Preceeds
        /// </summary>
        [DataMember]
        public List<String> SortedList
        {
            get
            {
                if (useAreas != null)
                {
                    if (useAreas.Count > 0)
                    {
                        List<string> result = new List<string>();
                        foreach (KeyValuePair<string, ChangeableUseAreaDefData> item in useAreas)
                        {
                            if (result.Count > 0)
                            {
                                int i = 0;
                                while ((i < result.Count) && (useAreas[result[i]].Preceeds(item.Value)))
                                {
                                    i++;
                                }
                                result.Insert(i, item.Key);
                            }
                            else
                            {
                                result.Add(item.Key);
                            }
                        }
                        return result;
                    }
                }
                return null;

            }
            private set { }
        }

        /// <summary>
        /// Same pattern as UsesData.calcAssignToSection, but it tests areas with
        /// UseAreaDefData.IntersectsWith and adds area keys rather than use keys.
        /// </summary>
        public void calcAssignToSection(Rect extend, UseAssignData assign)
        {
            if (assign != null)
            {
                if (useAreas != null)
                {
                    if (useAreas.Any())
                    {
                        foreach (KeyValuePair<string, ChangeableUseAreaDefData> useArea in useAreas)
                        {
                            if (useArea.Value.IntersectsWith(extend))
                            {
                                if (!assign.Contains(useArea.Key))
                                {
                                    assign.Add(useArea.Key);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Can define the status of a UseArea
    /// </summary>
    [DataContract]
    public class UseAreaStatusData : DateTimeData
    {
        /// <summary>
        /// Set only by the constructors; the public Status property cannot change it.
        /// </summary>
        [DataMember]
        protected LStatus status;

        // The use Area to which the status applies
        [DataMember]
        protected string useAreaId;

        protected UseAreaStatusData()
        {
            status = LStatus.undef;
        }

        protected UseAreaStatusData(LStatus newStatus)
        {
            status = newStatus;
        }

        /// <summary>
        /// NONE is an alias of UseDefined with the same value, so comparing with either name gives
        /// the same result, and ToString may show either name.
        /// </summary>
        public enum LStatus { accepted, rejected, undef, UseDefined, EnabledBranchUART, DisabledBranchUART, Active, Deactiv, PERFECT, good, NONE = UseDefined }

        [DataMember]
        public LStatus Status
        {
            get
            {
                return status;
            }
            // This setter and the one below ignore their values, so both fields keep whatever the
            // constructors or the serializer wrote into them.
            set { }
        }

        [DataMember]
        public string UseAreaId
        {
            get
            {
                return useAreaId;
            }
            set { }
        }
    }

    /// <summary>
    /// The status of the use area
    /// </summary>
    [DataContract]
    public class UseAreaSetStatusData
    {
        [DataMember]
        protected String id;

        [DataMember]
        protected List<UseAreaStatusData> statusList;

        protected UseAreaSetStatusData()
        {
            id = null; // initial in list is setting "null" so that for an object it is considered to be unset
            statusList = new List<UseAreaStatusData>();
        }

        /// <summary>
        /// The copy shares the source's statusList instance, so entries added through either object
        /// show up in both. A null source leaves id null and an empty list.
        /// </summary>
        protected UseAreaSetStatusData(UseAreaSetStatusData src)
        {
            statusList = new List<UseAreaStatusData>();
            if (src != null)
            {
                id = src.id;
                statusList = src.statusList;
            }
        }

        [DataMember]
        public String Id
        {
            get
            {
                return id;
            }
            private set { }
        }

        [DataMember]
        public List<UseAreaStatusData> StatusList
        {
            get
            {
                return statusList;
            }
            private set { }
        }
    }

    /// <summary>
    /// Goal is to provide information that reports the acceptable things done for each of the areas defined in the UsesDesc
    /// </summary>
    [DataContract]
    public class UseAreaSetsStatusData
    {
        [DataMember]
        protected List<UseAreaSetStatusData> useAreaSetsStatus;

        protected UseAreaSetsStatusData()
        {
            useAreaSetsStatus = new List<UseAreaSetStatusData>();
        }

        /// <summary>
        /// Copies into a new list, so later adds to one set list do not change the other, but the
        /// UseAreaSetStatusData items are the same objects.
        /// </summary>
        protected UseAreaSetsStatusData(UseAreaSetsStatusData src)
        {
            useAreaSetsStatus = new List<UseAreaSetStatusData>();
            if (src != null)
            {
                if (src.useAreaSetsStatus != null)
                {
                    foreach (UseAreaSetStatusData item in src.useAreaSetsStatus)
                    {
                        useAreaSetsStatus.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// The newest set is the last one in the list; null when there are none.
        /// </summary>
        [DataMember]
        public UseAreaSetStatusData CurrentSet
        {
            get
            {
                if (useAreaSetsStatus != null)
                {
                    if (useAreaSetsStatus.Count > 0)
                    {
                        return useAreaSetsStatus.Last<UseAreaSetStatusData>();
                    }
                }
                return null;
            }
            private set { }
        }
    }

    /// <summary>
    /// Maps a key to a list of strings; keys can be present with a null list.
    /// </summary>
    public class LaneAssignData : Dictionary<String, List<String>>
    {
        public LaneAssignData(Dictionary<string, List<string>> data)
            : base(data)
        {
        }
        /// <summary>
        /// Each distinct string becomes a key with a null value, and repeats are ignored. A null
        /// list makes the foreach throw.
        /// </summary>
        public LaneAssignData(List<string> data)
        {
            foreach (string item in data)
            {
                if (!ContainsKey(item))
                {
                    Add(item, null);
                }
            }
        }
        public LaneAssignData()
            : base()
        {
        }

        /// <summary>
        /// Adds only keys not already present, so existing entries win; the added lists are the
        /// same objects as in newData. A null argument is ignored.
        /// </summary>
        internal void SupplementWith(LaneAssignData newData)
        {
            if (newData != null)
            {
                foreach (KeyValuePair<string, List<string>> set in newData)
                {
                    if (!ContainsKey(set.Key))
                    {
                        Add(set.Key, set.Value);
                    }
                }
            }
        }

    }

    [DataContract]
    public class ChangeableLaneDefData : LaneDefData
    {
        public ChangeableLaneDefData(ChangeableLaneDefData cp)
            : base(cp)
        {
        }

        public ChangeableLaneDefData(LaneDefData cp)
            : base(cp)
        {
        }

        public ChangeableLaneDefData(IndividualLaneDescData cp, UsesData allUses, ProtocolFormatPositionAccessData posAccess)
            : base(cp, allUses, posAccess)
        {
        }

        /// <summary>
        /// new makes the base members Move and SetEquiPartOf public on this type and just calls
        /// them; a call through a LaneDefData reference reaches the base member instead.
        /// </summary>
        public new bool Move(double pos1, double pos2)
        {
            return base.Move(pos1, pos2);
        }

        /// <summary>
        /// Writes the inherited status field directly, the only way shown here to change a lane's
        /// status after it is built.
        /// </summary>
        public void SetStatus(UseAreaStatusData.LStatus newStatus)
        {
            status = newStatus;
        }

        public new void SetEquiPartOf(double start, double end, uint totalNb, uint index)
        {
            base.SetEquiPartOf(start, end, totalNb, index);
        }

    }

    public class LaneDefDataComparer : IComparer<LaneDefData>
    {
        public LaneDefDataComparer()
            : base()
        {
        }

        /// <summary>
        /// Orders lanes by Start_LeftUpperOrigin ascending; equal starts give 0, so List.Sort may
        /// leave such lanes in any order. Null lanes make the property access throw.
        /// </summary>
        public int Compare(LaneDefData l1, LaneDefData l2)
        {
            if (l1.Start_LeftUpperOrigin < l2.Start_LeftUpperOrigin)
            {
                return -1;
            }
            else if (l1.Start_LeftUpperOrigin > l2.Start_LeftUpperOrigin)
            {
                return 1;
            }
            else return 0;

        }
    }
}
