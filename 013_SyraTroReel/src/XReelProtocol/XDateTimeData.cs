/*
 * Reads a date and a time from an XML element's attributes into the inherited fields and writes
 * them back onto an element, so one date-time value travels between the base data object and XML
 * attributes.
 */
namespace SyraTro.Reel.XReelProtocol
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Linq;

    [DataContract]
    internal class XDateTimeData : DateTimeData
    {
        /// <summary>
        /// Each attribute may be absent only when its expect flag is false; it then becomes null,
        /// otherwise an XReelProtocolException naming the element is thrown. A null element leaves
        /// both fields untouched.
        /// </summary>
        public XDateTimeData(XElement timeElem, bool expectTime = true, bool expectDate = true)
        {
            if (timeElem != null)
            {
                XAttribute attribute = timeElem.Attribute(Constants.AttrTime);
                if (attribute != null)
                {
                    this.time = attribute.Value;
                }
                else
                {
                    if (expectTime)
                    {
                        throw new XReelProtocolException("Missing \"" + Constants.AttrTime + "\" Attributes under Element: <" + timeElem.Name.ToString() + ">");
                    }
                    this.time = null;
                }
                attribute = timeElem.Attribute(Constants.AttrDate);
                if (attribute != null)
                {
                    this.date = attribute.Value;
                }
                else
                {
                    if (expectDate)
                    {
                        throw new XReelProtocolException("Missing \"" + Constants.AttrDate + "\" Attributes under Element: <" + timeElem.Name.ToString() + ">");
                    }
                    this.date = null;
                }
            }
        }

        public XDateTimeData()
        {
        }

        public XDateTimeData(DateTimeData src) : base(src)
        {
        }

        public void SetToCurrent()
        {
            base.SetToCurrent();
        }

        /// <summary>
        /// Date is written before time. SetAttributeValue removes an attribute when given null, so
        /// a null field clears an existing attribute instead of writing an empty one.
        /// </summary>
        public void SetAttributes(XElement currEl)
        {
            currEl.SetAttributeValue(Constants.AttrDate, this.date);
            currEl.SetAttributeValue(Constants.AttrTime, this.time);
        }
    }
}
