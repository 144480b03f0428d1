using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    /// <summary>
    /// Holds the list of use description sets together with the parent XML element that contains
    /// one child per set.
    /// </summary>
    [KnownType(typeof(XUseDescriptionSet))]
    [DataContract]
    class XUseDescriptionSets : UseDescriptionSets
    {
        private const string _useDescSetElemRootString = "useDescSet";
        private const string _uDescSetsRootElemName = ReelProtocolFileNames.UsesDescRootElementName;
        // Contains one or more use description sets in XML elements.
        [DataMember]
        XElement useDescSetsElement;

        /// <summary>
        /// internal use in tests
        /// </summary>
        /// <param name="elem"></param>
        /// <param name="data"></param>
        internal XUseDescriptionSets(XElement elem, UseDescriptionSets data) :
            base(data)
        {
            this.useDescSetsElement = elem;
        }

        /// <summary>
        /// Construct a new XUseDescriptionSets instance containing an XElement ready to receive UseDescriptionSet instances.
        /// </summary>
        /// <param name="useDescSetsElemRootName">The element containing the use description set(s).</param>
        public XUseDescriptionSets(string useDescSetsElemRootName)
        {
            // Starts with an empty element and an empty list; Extend must be used to fill both in
            // step.
            this.useDescSetsElement = new XElement(useDescSetsElemRootName);
        }
        /// <summary>
        /// Build an instance of UseDescriptionSets from an XML Element containing one or more UseDescriptionSet .
        /// </summary>
        /// <param name="useDescSetsElem">Element containing the use description set(s).</param>
        public XUseDescriptionSets(XElement useDescSetsElem)
        {
            // A null element leaves both the list and the element unset, so Extend would then fail
            // on the null element.
            if (useDescSetsElem != null)
            {
                var useSetsDesc = useDescSetsElem.Elements(_useDescSetElemRootString);
                // An empty container is rejected: at least one use description set is required
                // when reading.
                if (useSetsDesc.Any())
                {
                    XUseDescriptionSet xUses;
                    foreach (var useSetDesc in useSetsDesc)
                    {
                        // Any set that fails to parse aborts the whole container, and the sets
                        // already added stay in the list.
                        xUses = new XUseDescriptionSet(useSetDesc);
                        this.useDescSets.Add(xUses);
                    }
                }
                else
                {
                        throw new XReelProtocolException("In <" + useDescSetsElem.Name.ToString() + "> a " + _useDescSetElemRootString +
                                                         " element must be present in a UseDescriptionSets.");
                }

                // Successfully updated
                this.useDescSetsElement = useDescSetsElem;
            }
        }

        internal XElement XUseDescSetsElem()
        {
            return this.useDescSetsElement;
        }
        

        /// <summary>
        /// Convert the data to an XML element that can be put into a report.
        /// </summary>
        /// <param name="data">The data to convert.</param>
        /// <param name="origDesc">The use description set providing id, origin and standard flag.</param>
        /// <returns>An ReportElement containing the definition of the use description set.</returns>
        static internal ReportElement GetReportElem (UsesAndLanesData data, UseDescriptionSet origDesc)
        {
            ReportElement resultRep = null;
            
            if (data != null)
            {
                // The container is created even when the inner call returns null, giving an empty
                // sets element in that case.
                resultRep = new ReportElement(_uDescSetsRootElemName);
                    
                // XContainer.Add ignores null, so an empty set adds nothing instead of failing.
                resultRep.Add(XUseDescriptionSet.GetReportElem(data, _useDescSetElemRootString, origDesc));

            }

            return resultRep;
        }

        /// <summary>
        /// Always returns true; a failure shows only as an exception from the set constructor.
        /// </summary>
        public bool Extend (string origin, bool isStandard, UsesAndLanesDescription uLanes)
        {
            XUseDescriptionSet newXUse = new XUseDescriptionSet(_useDescSetElemRootString, origin, isStandard, uLanes);
            this.useDescSets.Add(newXUse);
            // List and element are extended together so the object model and XML stay in step.
            this.useDescSetsElement.Add(newXUse.XUseDescSetElem());

            return true;
        }
        /// <summary>
        /// The copy keeps the id of newSet, so adding the same set twice gives two entries with the
        /// same id.
        /// </summary>
        public bool Extend (UseDescriptionSet newSet)
        {
            XUseDescriptionSet newXUse = new XUseDescriptionSet(_useDescSetElemRootString, newSet);
            this.useDescSets.Add(newXUse);
            this.useDescSetsElement.Add(newXUse.XUseDescSetElem());

            return true;
        }
    }
}
