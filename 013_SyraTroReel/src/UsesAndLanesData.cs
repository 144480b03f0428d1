namespace SyraTro.Reel
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Class to provide uses and lanes data for a whistle or a winder (with references to syratro class data).
    /// </summary>
    [DataContract]
    internal class UsesAndLanesData : UsesAndLanesDescription
    {
        /// <summary>
        /// The lanes for a whistle or a winder.
        /// </summary>
        [DataMember]
        protected ChangeableLanesData lanes;

        /// <summary>
        /// The usages for a whistle or a winder.
        /// </summary>
        [DataMember]
        protected UsesData uses;

        /// <summary>
        /// The areas data for an edit board.
        /// </summary>
        [DataMember]
        protected UseAreasData editUseAreas;

        /// <summary>
        /// The areas data for a winder.
        /// </summary>
        [DataMember]
        protected UseAreasData winderUseAreas;

        /// <summary>
        /// The positions accessor object.
        /// </summary>
        [DataMember]
        private ProtocolFormatPositionAccessData locPosAccess;

        /// <summary>
        /// Initializes a new instance of the <see cref="UsesAndLanesData"/> class.
        /// As copy constructor.
        /// </summary>
        /// <param name="src">The source of type <see cref="UsesAndLanesData"/>.</param>
        protected UsesAndLanesData(UsesAndLanesData src)
            : base(src as UsesAndLanesDescription)
        {
            // The position accessor is not copied, so an instance built this way has a null
            // locPosAccess and Update or UpdateWinderUseAreas would pass null on.
            if (src != null)
            {
                // no locPosAccess copy able due to internal structure! Do not use this constructor!
                this.lanes = src.lanes;
                this.uses = src.uses;
                this.editUseAreas = src.editUseAreas;
                this.winderUseAreas = src.winderUseAreas;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UsesAndLanesData"/> class.
        /// </summary>
        /// <param name="desc">The uses and lanes description (as an UsesAndLanesDescription instance).</param>
        /// <param name="posAccess">The reel's positions access (as an ProtocolFormatPositionAccessData instance).</param>
        internal UsesAndLanesData(UsesAndLanesDescription desc, ProtocolFormatPositionAccessData posAccess)
            : base(desc)
        {
            // locPosAccess must be set before Update, because every Changeable object built there
            // takes it.
            this.locPosAccess = posAccess;
            // Uses are built first inside Update, because lanes and both area sets take this.uses
            // as input.
            this.Update(desc);
        }

        /// <summary>
        /// Gets or sets the lanes descriptions and positions (as a ChangeableLanesData instance).
        /// </summary>
        [DataMember]
        internal LanesData Lanes
        {
            get
            {
                return this.lanes;
            }

            private set
            {
            }
        }

        /// <summary>
        /// Filter the lanes data (as LanesData instance) defined by the given range.
        /// </summary>
        /// <param name="start">The start position to use as relative 0 point.</param>
        /// <param name="end">The end position.</param>
        /// <returns>the lanes data (as LanesData instance)</returns>
        internal LanesData FilterLanes(double start, double end)
        {
            // With no lanes the result is null rather than an empty LanesData.
            if (this.lanes != null)
            {
                return this.lanes.FilterLanes(start, end);
            }

            return null;
        }

        /// <summary>
        /// Gets or sets the uses description and positions (as a UsesData instance).
        /// </summary>
        [DataMember]
        internal UsesData Uses
        {
            get
            {
                return this.uses;
            }

            private set
            {
            }
        }

        /// <summary>
        /// Gets or sets the edit board uses description and positions (as a UseAreasData instance).
        /// </summary>
        [DataMember]
        internal UseAreasData EditAreas
        {
            get
            {
                return this.editUseAreas;
            }

            private set
            {
            }
        }

        /// <summary>
        /// Gets or sets the winder uses description and positions (as a UseAreasData instance).
        /// </summary>
        [DataMember]
        internal UseAreasData WinderAreas
        {
            get
            {
                return this.winderUseAreas;
            }

            private set
            {
            }
        }

        /// <summary>
        /// Update the reel's use and lane data due to a given protocol format description.
        /// </summary>
        /// <param name="desc">[ in ] The reel's usage and lanes description</param>
        internal void Update(UsesAndLanesDescription desc)
        {
            // desc is dereferenced without a check, so a null description throws here.
            if (desc.UsesDesc != null)
            {
                // A null part of the description keeps the previous data for that part rather than
                // clearing it.
                this.uses = new ChangeableUsesData(desc.UsesDesc, this.locPosAccess);
            }

            if (desc.LanesDesc != null)
            {
                // If UsesDesc was null this uses whatever uses were already held, possibly null.
                this.lanes = new ChangeableLanesData(desc.LanesDesc, this.uses, this.locPosAccess);
            }

            if (desc.EditAreasDesc != null)
            {
                this.editUseAreas = new ChangeableUseAreasData(desc.EditAreasDesc, this.uses, this.locPosAccess);
            }

            if (desc.WinderAreasDesc != null)
            {
                this.winderUseAreas = new ChangeableUseAreasData(desc.WinderAreasDesc, this.uses, this.locPosAccess);
            }
        }

        /// <summary>
        /// Create new winder use areas data with given count of x brett (= use area) parts and count of y rows (= use) parts in relation to the reel's count of lanes and lane parts.
        /// </summary>
        /// <param name="nbXParts">[ in ] Count of x brett (= use area) parts.</param>
        /// <param name="nbYParts">[ in ] Count of y rows (= use) parts.</param>
        /// <returns>the new winder use areas as UseAreasData instance; null in case of error (e.g. unknown protocol</returns>
        internal UseAreasData UpdateWinderUseAreas(uint nbXParts, uint nbYParts)
        {
            UseAreasDescData winderUseAreasDesc = null;
            // Without any uses the winder grid comes from the requested part counts; with uses,
            // nbXParts and nbYParts are ignored and one column with one row per use is built, e.g.
            // 4 uses give 1 x 4.
            if ((this.uses == null) || (this.uses.Uses == null) || (this.uses.Uses.Count == 0))
            {
                // locPosAccess is dereferenced here, so an instance without a position accessor
                // throws.
                winderUseAreasDesc = new ChangeableUseAreasDescData(nbXParts, nbYParts, this.locPosAccess.StandardFormatSection);
            }
            else
            {// Winder as well as edit board share the same main uses description for a position; but depending on the number xParts and yParts above they can be different uses definitions
                winderUseAreasDesc = new ChangeableUseAreasDescData(1, (uint)this.uses.Uses.Count, this.locPosAccess.StandardFormatSection);
            }

            // The description and the data are replaced together so the two stay consistent.
            this.winderUseAreasDesc = winderUseAreasDesc;
            if (winderUseAreasDesc != null)
            {
                // No uses are passed for the winder areas here, unlike in Update.
                this.winderUseAreas = new ChangeableUseAreasData(winderUseAreasDesc, null, this.locPosAccess);
            }
            else
            {
                this.winderUseAreas = null;
            }

            return this.winderUseAreas;
        }

        /// <summary>
        /// Create new winder use areas data with given count of y rows (= use) parts in relation to the reel's winder use areas count of lanes and lane parts.
        /// </summary>
        /// <param name="nbYUses">[ in ] Count of y rows (= use) parts.</param>
        /// <param name="newData">[ out ] Reference to the new winder areas data; only valid when the return value is true</param>
        /// <returns>true in case of the winder use areas view was changed; false otherwise</returns>
        internal bool UpdateWinderUseAreas(uint nbYUses, out UseAreasData newData)
        {
            // newData stays null unless the view is rebuilt, even when true is returned.
            newData = null;
            bool ret = false;
            if (this.uses != null)
            {
                if ((this.uses.Uses != null) && (this.winderUseAreas != null))
                {
                    if (this.winderUseAreas.UseAreas != null)
                    {
                        // the sorted entries are used below to define the uses for the winder areas
                        List<string> sortedUses = this.winderUseAreas.SortedList;

                        Dictionary<string, UseAreaDefData> areas = this.winderUseAreas.UseAreas;
                        List<List<string>> usesOfAreaParts = new List<List<string>>();

                        // The sorted IDs are walked once and split into consecutive groups; each
                        // group closes at the first ID whose NbCollected reaches nbYUses.
                        int i = 0;
                        while (i < sortedUses.Count)
                        {
                            // temporal list describing all the IDs involved in the winder part that is defined at the moment.
                            List<string> temporalIds = new List<string>();

                            string nextUseAreaId = null;

                            // needed for the first loop run
                            uint numNeighCollected = 1;
                            // do-while takes at least one ID per group; if the last IDs never
                            // reach nbYUses, the group closes at the end of the list.
                            do
                            {// add entries step by step, identified by increasing integer number (the given order of the Ids for uses is the one as defined for drawing the uses)

                                // assign the Ids to the temporary container and increase the loop counter
                                nextUseAreaId = sortedUses.ElementAt(i++);

                                temporalIds.Add(nextUseAreaId);
                                // UseAreaDef must return an entry for every sorted ID, otherwise
                                // this dereference throws.
                                numNeighCollected = this.winderUseAreas.UseAreaDef(nextUseAreaId).NbCollected;
                            }
                            while ((numNeighCollected < nbYUses) && (i < sortedUses.Count));

                            // finally collect all the involved IDs that make up a surface part for the winder
                            usesOfAreaParts.Add(temporalIds);
                        }

                        bool batchAlreadyIn = false;
                        if (usesOfAreaParts != null)
                        {
                            foreach (List<string> uop in usesOfAreaParts)
                            {
                                // Any group with more than one ID means the areas are already
                                // combined, so the view is left unchanged while true is still
                                // returned.
                                if (uop.Count > 1)
                                {
                                    batchAlreadyIn = true;
                                    break;
                                }
                            }
                        }

                        if (!batchAlreadyIn)
                        {
                            // Only when every group holds a single ID is a new combined
                            // description built from the groups, the current winder areas and the
                            // uses.
                            UseAreasDescData winderUseAreasDesc = new ChangeableUseAreasDescData(usesOfAreaParts, (UseAreasDescData)this.winderUseAreas, (UsesDescData)this.uses);
                            this.winderUseAreasDesc = winderUseAreasDesc;
                            this.winderUseAreas = new ChangeableUseAreasData(winderUseAreasDesc, this.uses, this.locPosAccess);
                            newData = this.winderUseAreas;
                        }

                        ret = true;
                    }
                }
            }

            // Any missing uses, winder areas or area map clears the winder areas as well as
            // returning false.
            if (!ret)
            {
                this.winderUseAreas = newData = null;
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Replaces the current lanes within this specialized UsesAndLanesData instance with new given lanes if available.
        /// </summary>
        /// <param name="laneCoords">
        /// List with lane boundaries (filled by relative positions); count of items in the list is the value count of lanes decreased by 1;
        /// each item within it consists of an array with two present values:
        /// array[0] indicates double value to be used as relative lane start position value, array[1] indicates double value to be used as lane start offset value.
        /// </param>
        /// <returns>true if the replace function was successful; otherwise false</returns>
        internal bool ReplaceLanesWith(List<double[]> laneCoords)
        {
            if (this.lanes != null)
            {
                // Replacement happens in place on the lanes object, which also serves as the new
                // lanes description.
                bool replaced = this.lanes.ReplaceWith(laneCoords);
                if (replaced)
                {
                    this.lanesDesc = this.lanes;
                    // New lane boundaries void the uses and all area layouts derived from the old
                    // lanes, so they are dropped and must be rebuilt.
                    this.uses = null;
                    this.usesDesc = null;
                    this.editUseAreasDesc = null;
                    this.winderUseAreasDesc = null;
                    this.editUseAreas = null;
                    this.winderUseAreas = null;
                }

                return replaced;
            }

            return false;
        }
    }
}
