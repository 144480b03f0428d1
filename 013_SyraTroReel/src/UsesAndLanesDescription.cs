namespace SyraTro.Reel
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Class to provide the lanes and usages description for a whistle or a winder.
    /// </summary>
    [DataContract]
    public class UsesAndLanesDescription : DateTimeData
    {
        /// <summary>
        /// The usages description for a whistle or a winder.
        /// </summary>
        [DataMember]
        protected UsesDescData usesDesc;

        /// <summary>
        /// The lanes description for a whistle or a winder.
        /// </summary>
        [DataMember]
        protected LanesDescData lanesDesc;

        /// <summary>
        /// The areas description for an edit board.
        /// </summary>
        [DataMember]
        protected UseAreasDescData editUseAreasDesc;

        /// <summary>
        /// The areas description for a winder.
        /// </summary>
        [DataMember]
        protected UseAreasDescData winderUseAreasDesc;

        /// <summary>
        /// Initializes a new instance of the <see cref="UsesAndLanesDescription"/> class.
        /// </summary>
        protected UsesAndLanesDescription()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UsesAndLanesDescription"/> class.
        /// As copy constructor.
        /// </summary>
        /// <param name="src">The source of type <see cref="UsesAndLanesDescription"/>.</param>
        protected UsesAndLanesDescription(UsesAndLanesDescription src)
            : base(src)
        {
            // A null source leaves all four descriptions null, which IsDefault treats as default.
            if (src != null)
            {
                // The references are shared with the source, so both instances point at the same
                // description objects.
                this.lanesDesc = src.lanesDesc;
                this.usesDesc = src.usesDesc;
                this.editUseAreasDesc = src.editUseAreasDesc;
                this.winderUseAreasDesc = src.winderUseAreasDesc;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UsesAndLanesDescription"/> class.
        /// </summary>
        /// <param name="l">the lanes description.</param>
        /// <param name="u">The usages description.</param>
        /// <param name="e">The areas description for an edit board</param>
        /// <param name="w">The areas description for a winder</param>
        internal UsesAndLanesDescription(LanesDescData l, UsesDescData u, UseAreasDescData e, UseAreasDescData w)
        {
            this.lanesDesc = l;
            this.usesDesc = u;
            this.editUseAreasDesc = e;
            this.winderUseAreasDesc = w;
        }

        /// <summary>
        /// Gets a value indicating whether the lanes data are the default values.
        /// </summary>
        [DataMember]
        internal bool IsDefault
        {
            // A null description counts as default, so an instance with no descriptions at all
            // reports true.
            get
            {
                // Resharper disable PossibleNullReferenceException
                return (this.lanesDesc == null || this.lanesDesc.IsDefault) && (this.usesDesc == null || this.usesDesc.IsDefault) && (this.editUseAreasDesc == null || this.editUseAreasDesc.IsDefault) && (this.winderUseAreasDesc == null || this.winderUseAreasDesc.IsDefault);

                // Resharper restore PossibleNullReferenceException
            }

            // The empty private setter lets the data contract serializer write this member; values
            // read back are discarded because the getter always recomputes.
            private set
            {
            }
        }

        /// <summary>
        /// Gets or sets the lanes description (as a LanesDescData instance).
        /// </summary>
        [DataMember]
        public LanesDescData LanesDesc
        {
            get
            {
                return this.lanesDesc;
            }

            // The setter is empty, so a deserialized value for this member is ignored; the value
            // comes from the lanesDesc field instead.
            private set
            {
            }
        }

        /// <summary>
        /// Gets or sets the uses description (as a UsesDescData instance).
        /// </summary>
        [DataMember]
        public UsesDescData UsesDesc
        {
            get
            {
                return this.usesDesc;
            }

            private set
            {
            }
        }

        /// <summary>
        /// Gets or sets the uses description of the edit board machine (as a UseAreasDescData instance).
        /// </summary>
        [DataMember]
        public UseAreasDescData EditAreasDesc
        {
            get
            {
                return this.editUseAreasDesc;
            }

            private set
            {
            }
        }

        /// <summary>
        /// Gets or sets the uses description of the winder machine (as a UseAreasDescData instance).
        /// </summary>
        [DataMember]
        public UseAreasDescData WinderAreasDesc
        {
            get
            {
                return this.winderUseAreasDesc;
            }

            private set
            {
            }
        }

        /// <summary>
        /// Indicates whether a specified lanes and uses description is defined the same as the current one.
        /// </summary>
        /// <param name="orig">[ in ] Object of type UsesAndLanesDescription to compare with the current instance</param>
        /// <returns>true in case of same lanes and uses definition; false otherwise</returns>
        internal bool IsEqual(UsesAndLanesDescription orig)
        {
            // A null argument is never equal, even when every description here is null.
            if (orig != null)
            {
                // When only one side is null, the right operand runs; if this side is the null
                // one, the comparison yields false.
                if ((this.lanesDesc == null && orig.LanesDesc == null) || (this.lanesDesc != null && this.lanesDesc.IsEqual(orig.LanesDesc)))
                {
                    if ((this.usesDesc == null && orig.UsesDesc == null) || (this.usesDesc != null && this.usesDesc.IsEqual(orig.UsesDesc)))
                    {
                        if ((this.editUseAreasDesc == null && orig.EditAreasDesc == null) || (this.editUseAreasDesc != null && this.editUseAreasDesc.IsEqual(orig.EditAreasDesc)))
                        {
                            // All four descriptions must match in this order; the first mismatch
                            // falls through to false.
                            if ((this.winderUseAreasDesc == null && orig.WinderAreasDesc == null) || (this.winderUseAreasDesc != null && this.winderUseAreasDesc.IsEqual(orig.WinderAreasDesc)))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
