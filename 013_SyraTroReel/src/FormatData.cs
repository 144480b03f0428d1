/*
 * Extends a Format with lane and use descriptions so it can be serialized, deep-copied, compared
 * against an original and turned into a layout description. IsCompatibleTo checks the base format
 * first, then lanes, then uses, and reports the first blocking mismatch as text. GetUseDescription
 * lets the use description derive lanes from the format's width and length, and falls back to the
 * stored lanes.
 */
using System.Runtime.Serialization;


namespace SyraTro.Reel
{
    [DataContract]
    public class FormatData : Format
    {
        [DataMember]
        protected LanesDescData lanes;
        [DataMember]
        protected UsesInFormatDescData usesInFormat;

        protected FormatData()
            : base()
        {
        }

        /// <summary>
        /// A null source or null parts leave the fields null. Each part that is present is rebuilt
        /// through its own copy constructor, so the copy holds new description objects.
        /// </summary>
        internal FormatData(FormatData cp)
            : base(cp)
        {
            if (cp != null)
            {
                if (cp.lanes != null)
                {
                    this.lanes = new LanesDescData(cp.lanes);
                }
                if (cp.usesInFormat != null)
                {
                    this.usesInFormat = new UsesInFormatDescData(cp.usesInFormat);
                }
            }
        }

        // serializing ...
        [DataMember]
        public Format FormatInfo  
        { 
            // Returns the object itself typed as its base, so the serializer writes the Format
            // part as its own member. The empty setter discards any value on read.
            get { return this; }
            private set {}
        }

        [DataMember]
        internal LateralDirectionType Direction
        {
            get
            {
                // Without a use description, the direction is the class default from
                // UsesInFormatDescData.
                if (this.usesInFormat != null)
                {
                    return this.usesInFormat.Direction;
                }
                else
                {
                    return UsesInFormatDescData.defaultDirection;
                }
            }
            private set { }
        }

        internal bool IsCompatibleTo(FormatData orig, out bool isDifferent, out string causeOfIncompatability)
        {
            isDifferent = false;
            causeOfIncompatability = "";
            // The base formats must match. A lanes or uses mismatch blocks only when the original
            // has a non-default description and this one has a different one. Otherwise a mismatch
            // just sets isDifferent.
            if (this.IsEqual(orig))
            {
                // Example: an original with 4 lanes and this one with 5 gives the cause
                // "lanes:4--->5" and false. An original with default lanes and this one with
                // custom lanes stays compatible but is marked different.
                if (orig.lanes == null || orig.lanes.IsDefault)
                {
                    if ((this.lanes != null) && (!this.lanes.IsDefault))
                    {
                        isDifferent = true;
                    }
                }
                else
                {
                    if (this.lanes != null)
                    {
                        if (!this.lanes.IsEqual(orig.lanes))
                        {
                            isDifferent = true;
                            causeOfIncompatability =
                                "lanes:" + orig.lanes.LaneDesc.Count + "--->" + this.lanes.LaneDesc.Count;
                            return false;
                        }
                    }
                }

                if (orig.usesInFormat == null || orig.usesInFormat.IsDefault)
                {
                    if ((this.usesInFormat != null) && (!this.usesInFormat.IsDefault))
                    {
                        isDifferent = true;
                    }
                }
                else
                {
                    if (this.usesInFormat != null)
                    {
                        if (!this.usesInFormat.IsEqual(orig.usesInFormat))
                        {
                            isDifferent = true;
                            causeOfIncompatability = "usesInFormat";
                            return false;
                        }
                    }
                }
                return true;
            }
            else
            {
                isDifferent = true;
                causeOfIncompatability = "inkFormat: " + orig.PrintData() + "--->" + this.PrintData();
            }
            return false;
        }

        internal UsesAndLanesDescription GetUseDescription()
        {
            LanesDescData lanesInLayout = null;
            UsesDescData usesInLayout = null;
            UseAreasDescData useAreasInLayout = null;
            if (this.usesInFormat != null)
            {
                usesInFormat.DetermineUseDesc(new OrigFormatAccess(this.width, this.length), out lanesInLayout, out usesInLayout, out useAreasInLayout);
            }
            // If the use description yields no lanes, or there is none, the stored lanes are used.
            // The result is null only when neither has lanes.
            if (lanesInLayout == null)
            {
                lanesInLayout = this.lanes;
            }
            if (lanesInLayout != null)
            {
                return new UsesAndLanesDescription(lanesInLayout, usesInLayout, null, useAreasInLayout);
            }
            return null;
        }
    }
}
