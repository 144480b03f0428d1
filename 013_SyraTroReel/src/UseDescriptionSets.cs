namespace SyraTro.Reel
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Class to provide a set of use descriptions for a reel.
    /// </summary>
    [DataContract]
    public class UseDescriptionSets
    {
        /// <summary>
        /// Set of use descriptions for the given reel.
        /// </summary>
        [DataMember]
        protected List<UseDescriptionSet> useDescSets;

        /// <summary>
        /// Initializes a new instance of the <see cref="UseDescriptionSets"/> class.
        /// </summary>
        protected UseDescriptionSets()
        {
            // The list starts empty, so CurrentSet returns null until a set is added.
            this.useDescSets = new List<UseDescriptionSet>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UseDescriptionSets"/> class.
        /// As copy constructor.
        /// </summary>
        /// <param name="src">The source of type <see cref="UseDescriptionSets"/>.</param>
        protected UseDescriptionSets(UseDescriptionSets src)
            : this()
        {
            if (src != null)
            {
                // Only the list is new; the UseDescriptionSet entries are shared with the source.
                foreach (UseDescriptionSet useDesc in src.useDescSets)
                {
                    this.useDescSets.Add(useDesc);
                }
            }
        }

        /// <summary>
        /// Gets the current (last) use description set.
        /// </summary>
        [DataMember]
        public UseDescriptionSet CurrentSet
        {
            get
            {
                if ((this.useDescSets != null) && (this.useDescSets.Count > 0))
                {
                    // Sets are appended over time, so the last entry is the one currently valid.
                    return this.useDescSets.Last();
                }

                return null;
            }

            // The empty setter lets the serializer accept this member; the value is always derived
            // from useDescSets.
            private set
            {
            }
        }

        /// <summary>
        /// The get report element function can only be used within class UseAreasDescData and derived classes.
        /// </summary>
        /// <returns>nothing; should return an instance of class ReportElement</returns>
        /// <exception cref="ReelDataException"> ReelDataException in any way </exception>
        internal virtual ReportElement GetReportElem()
        {
            // Callers must not reach this base version; it always throws.
            throw new ReelDataException("This function can only be implemented for class objects UseAreasDescData and subclasses.");
        }
    }
}
