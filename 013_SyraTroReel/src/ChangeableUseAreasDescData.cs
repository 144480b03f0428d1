/*
 * Serializable use-area description whose internal constructors forward to the base type to build
 * an even grid over a rectangle, merged groups of existing areas, or one area per use dictionary
 * sharing a collected count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace SyraTro.Reel
{
    [DataContract]
    public class ChangeableUseAreasDescData : UseAreasDescData
    {
        internal ChangeableUseAreasDescData(UInt32 nbX, UInt32 nbY, Rect posAccess) : base(nbX, nbY, posAccess) { }

        internal ChangeableUseAreasDescData(List<List<string>> idsToCollect,
                                            UseAreasDescData singleUsesDesc,
                                            UsesDescData allUses) : base(idsToCollect, singleUsesDesc, allUses) { }

        internal ChangeableUseAreasDescData(Dictionary<string, IndividualUseDescData>[] assignedUses, UInt32 nbCollected) : base(assignedUses, nbCollected) { }
    }
}
