using System.Runtime.Serialization;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    /// <summary>
    /// Serialization wrapper for the search status of a waste area with its optional add date.
    /// </summary>
    [KnownType(typeof(XDateTimeData))]
    [DataContract]
    class XMacuAreaStatusData : MacuAreaStatusData
    {
        private const string _macuAreaStatusElemString = Constants.ElemStatus;
        // the time is expected, the date is optional
        private const bool _addDate = true;
        private const bool _notSet = false;
        // Contains the maculature area status in an XML element.
        [DataMember]
        XElement macuStatusElement;

        /// <summary>
        /// Build an instance of XMacuAreaStatusData from an XML Element containing the maculature status.
        /// </summary>
        /// <param name="macuStatusElem">Element containing the maculature status.</param>
        public XMacuAreaStatusData(XElement macuStatusElem)
        {
            if (macuStatusElem != null)
            {
                try
                {
                    // The add date is optional here (_notSet), unlike use description sets.
                    XDateTimeData xAddDateTime = new XDateTimeData(macuStatusElem, _addDate, _notSet);
                    this.link(xAddDateTime);
                }
                catch (XReelProtocolException ex)
                {
                    // Data.Add throws on a duplicate key, which would hide the original exception
                    // if it was already tagged with the same element name.
                    ex.Data.Add("in <" + macuStatusElem.Name.ToString() + "> ", "from XML node");
                    throw ex;
                }

                // MacuStatus is mandatory
                string macuStatus = macuStatusElem.Value;
                // The text must match an enum name exactly, case sensitive and without surrounding
                // whitespace, or the element is rejected.
                if (macuStatus == MaculatureAreaData.MacuStatus.New.ToString())
                {
                    this.status = MaculatureAreaData.MacuStatus.New;
                }
                else if (macuStatus == MaculatureAreaData.MacuStatus.OnHold.ToString())
                {
                    this.status = MaculatureAreaData.MacuStatus.OnHold;
                }
                else if (macuStatus == MaculatureAreaData.MacuStatus.Searching.ToString())
                {
                    this.status = MaculatureAreaData.MacuStatus.Searching;
                }
                else if (macuStatus == MaculatureAreaData.MacuStatus.Searched.ToString())
                {
                    this.status = MaculatureAreaData.MacuStatus.Searched;
                }
                else
                {
                    // Unknown text is an error rather than a default, so an empty element also
                    // throws.
                    throw new XReelProtocolException("Invalid syntax. A " + _macuAreaStatusElemString + " element '"+ macuStatus +
                        "' must have one of New, OnHold, Searched, Searching");
                }

                // Successfully updated
                this.macuStatusElement = macuStatusElem;
            }
        }

        /// <summary>
        /// Constructs the XML element from the XML element as a string.
        /// </summary>
        /// <param name="xElName">The name of the XML element containing the 
        /// maculature description. Can not be empty string.</param>
        /// <param name="newStatus">A newly created maculature description.</param>
        public XMacuAreaStatusData(string xElName, MaculatureAreaData.MacuStatus newStatus) :
            base(newStatus)
        {
            // The base constructor sets status first, so the text written below is the given
            // status.
            this.macuStatusElement = new XElement(xElName);

            XDateTimeData xAddDateTime = new XDateTimeData();
            // Stamps the current add date on the element, but the date object is not linked,
            // unlike the reading constructor.
            xAddDateTime.SetAttributes(this.macuStatusElement);
                        
            this.macuStatusElement.SetValue(this.status.ToString());
        }
        public XElement MacuStatusElem()
        {
            return this.macuStatusElement;
        }
    }
}
