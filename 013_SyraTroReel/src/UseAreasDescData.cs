/*
 * Stores use areas keyed by generated id, each an IndividualUseAreaDescData. Areas come from an
 * even grid over a rectangle, from merging groups of existing single areas against a table of all
 * uses, from one use dictionary each, or from a deep copy. IsDefault and IsEqual compare the area
 * sets without regard to id or order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace SyraTro.Reel
{
    [DataContract]
    public class UseAreasDescData
    {
        [DataMember]
        protected Dictionary<string, IndividualUseAreaDescData> useAreasDesc;

        protected UseAreasDescData()
        {
            this.useAreasDesc = new Dictionary<string, IndividualUseAreaDescData>();
        }

        /// <summary>
        /// Copies each area through its copy constructor under the same id; a null cp gives an
        /// empty set.
        /// </summary>
        protected UseAreasDescData(UseAreasDescData cp)
        {
            this.useAreasDesc = new Dictionary<string, IndividualUseAreaDescData>();
            if (cp != null)
            {
                if (cp.useAreasDesc.Count > 0)
                {
                    foreach (var uAreaDesc in cp.useAreasDesc)
                    {
                        this.useAreasDesc.Add(uAreaDesc.Key, new IndividualUseAreaDescData(uAreaDesc.Value));
                    }
                }
            }
        }

        // On default, every use of the Uses should be contained in exactly
        // one use-area bounded by fixed coordinates
        protected UseAreasDescData(UInt32 nbX, UInt32 nbY, Rect formCoords)
        {
            this.useAreasDesc = new Dictionary<string, IndividualUseAreaDescData>();
            // Cells are equal slices of formCoords: a 100 by 50 rect with nbX 2 and nbY 1 gives
            // two 50 by 50 cells at left offsets 0 and 50; a zero count adds no areas.
            double width = formCoords.Width / nbX;
            double height = formCoords.Height / nbY;

            for (uint y = 0; y < nbY; ++y)
            {
                for (uint x = 0; x < nbX; ++x)
                {
                    // Ids combine a fresh generated id with the cell's column and row, and cells
                    // are added row by row.
                    useAreasDesc.Add(UseIdGenerator.GenId(UseIdGenerator.Next(), x, y), new IndividualUseAreaDescData(x * width + formCoords.Left, y * height + formCoords.Top, width, height));
                }
            }
        }

        /// <summary>
        /// Builds one merged area per non-null inner list of area ids; ids missing from
        /// singleUsesDesc are skipped, and null inputs leave the set empty.
        /// </summary>
        protected UseAreasDescData(List<List<string>> areaIdsToCollect, UseAreasDescData singleUsesDesc, UsesDescData allUses)
        {
            this.useAreasDesc = new Dictionary<string, IndividualUseAreaDescData>();
            if (areaIdsToCollect != null)
            {
                if ((singleUsesDesc != null) && (singleUsesDesc.useAreasDesc != null) && (allUses != null))
                {
                    if (allUses.UsesDesc != null)
                    {
                        // Iteration through list of all Areas that are to be collected:
                        Dictionary<string, IndividualUseDescData> collectedUses = null;
                        foreach (var mergeList in areaIdsToCollect)
                        {
                            if (mergeList != null)
                            {
                                // A new dictionary per group keeps the uses of different merged
                                // areas apart.
                                collectedUses = new Dictionary<string, IndividualUseDescData>();
                                UInt32 nbInArea = 0;
                                foreach (var areaId in mergeList)
                                {
                                    // Increment nbInArea by the number of Uses this area is replacing
                                    if (singleUsesDesc.useAreasDesc.ContainsKey(areaId))
                                    {
                                        IndividualUseAreaDescData area = singleUsesDesc.useAreasDesc[areaId];
                                        string[] useIds = area.UseIds;
                                        if (useIds != null)
                                        {
                                            foreach (var singleUseId in useIds)
                                            {
                                                // Uses unknown to allUses are left out of the merged
                                                // area, and a use id reached twice in one group
                                                // makes Dictionary.Add throw.
                                                if (allUses.UsesDesc.ContainsKey(singleUseId))
                                                {
                                                    collectedUses.Add(singleUseId, allUses.UsesDesc[singleUseId]);
                                                }
                                            }
                                        }
                                        // NbCollected counts add up even when some of an area's
                                        // uses were left out, e.g. areas with 1 and 2 give 3.
                                        nbInArea += area.NbCollected;
                                    }
                                }
                                // An empty inner list still yields an area, with no uses and a
                                // count of 0.
                                useAreasDesc.Add(UseAreaIdGenerator.Next(), new IndividualUseAreaDescData(collectedUses, nbInArea));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one area per dictionary in uses, all sharing the same nbCollected; null uses gives
        /// an empty set.
        /// </summary>
        internal UseAreasDescData(Dictionary<string, IndividualUseDescData>[] uses, UInt32 nbCollected)
        {
            if (this.useAreasDesc == null)
            {
                this.useAreasDesc = new Dictionary<string, IndividualUseAreaDescData>();
            }
            else
            {
                this.useAreasDesc.Clear();
            }

            if (uses != null)
            {
                foreach (var collection in uses)
                {
                    this.useAreasDesc.Add(UseAreaIdGenerator.Next(), new IndividualUseAreaDescData(collection, nbCollected));
                }
            }
        }

        [DataMember]
        internal Dictionary<string, IndividualUseAreaDescData> UseAreasDesc
        {
            get
            {
                return useAreasDesc;
            }
            private set
            {
            }
        }

        [DataMember]
        internal bool IsDefault
        {
            // True when the set is null, empty, or every area reports IsDefault.
            get
            {
                if (useAreasDesc != null)
                {
                    foreach (var entry in useAreasDesc.Values)
                    {
                        if (!entry.IsDefault)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Needs equal counts and, for each area in origUseAreas, some area here that IsEqual
        /// accepts; null on either side gives false.
        /// </summary>
        internal bool IsEqual(UseAreasDescData origUseAreas)
        {
            if (origUseAreas != null)
            {
                if (origUseAreas.useAreasDesc != null && useAreasDesc != null)
                {
                    if (origUseAreas.useAreasDesc.Count == useAreasDesc.Count)
                    {
                        foreach (var origEntry in origUseAreas.useAreasDesc.Values)
                        {
                            bool found = false;
                            foreach (var entry in useAreasDesc.Values)
                            {
                                if (entry.IsEqual(origEntry))
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
