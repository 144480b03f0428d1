/*
 * An edit entry for a defect that keeps an XML element alongside its status, area id and
 * modification time. Two constructors build that element from values: they name it with the given
 * element name and add time attributes, the status and a non-empty area id. The third constructor
 * reads those values from an existing element and keeps that element unchanged. GetReportElem and
 * EditElement expose the stored element.
 */
using SyraTro.Reel;
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    [DataContract]
    internal class XDefectEditEntry : DefectEditEntry
    {

        [DataMember]
        XElement editElement = null;

        /// <summary>
        /// The given entry's data is copied through the base constructor, and a new element is
        /// built from it. The status is written by passing the enum value, and the area id only
        /// when non-empty.
        /// </summary>
        internal XDefectEditEntry(string xElName, DefectEditEntry data): base(data)
        {
            editElement = new XElement(xElName);
            XDateTimeData timeMod = new XDateTimeData();
            this.link(timeMod);
            timeMod.SetAttributes(editElement);
            editElement.SetAttributeValue(xAttribute.defectStatus, defectStatus);
            if (useAreaId != null)
            {
                if (useAreaId != "")
                {
                    editElement.SetAttributeValue(DefectDataXML.xUseAreaId, useAreaId);
                }
            }
        }

        /// <summary>
        /// The per-area edits are built here. The status attribute is written as the enum name,
        /// which the reading constructor parses back exactly.
        /// </summary>
        public XDefectEditEntry(string xElName, string useAreaIdToSet, DefectData.DefectStatusType status)
        {
            useAreaId = useAreaIdToSet;
            defectStatus = status;

            XDateTimeData timeMod = new XDateTimeData();
            this.link(timeMod);

            editElement = new XElement(xElName);
            timeMod.SetAttributes(editElement);
            editElement.SetAttributeValue(xAttribute.defectStatus, defectStatus.ToString());

            if (useAreaId != null)
            {
                if (useAreaId != "")
                {
                    editElement.SetAttributeValue(DefectDataXML.xUseAreaId, useAreaId);
                }
            }
        }
        /// <summary>
        /// Time attributes are read first, so a bad time format throws before the status is
        /// checked. A missing status attribute throws, while a missing area id becomes the empty
        /// string. A null element leaves every field at its default and editElement null.
        /// </summary>
        public XDefectEditEntry(XElement defEElem)
        {
            if (defEElem != null)
            {

                try
                {
                    XDateTimeData timeData = new XDateTimeData(defEElem, true, false);
                    this.link(timeData);
                }
                // add extra information just for context
                catch (XReelProtocolException e)
                {
                    e.Data.Add("Bad Format occurred when reading " + defEElem.Name.ToString() + " element.", Reel.mandatoryElsMessage);
                    throw e;
                }

                XAttribute statusElem = defEElem.Attribute(xAttribute.defectStatus);
                if (statusElem != null)
                {
                    // Status text must match a status name exactly, case included, as the
                    // writers write it (the status's name); any other value throws.
                    if (Enum.IsDefined(typeof(DefectData.DefectStatusType), statusElem.Value))
                    {
                        defectStatus = (DefectData.DefectStatusType)Enum.Parse(typeof(DefectData.DefectStatusType), statusElem.Value);
                    }
                    else
                    {
                        throw new XReelProtocolException("Inability to find a defect status for the protocol attribute value "
                            + statusElem.Value
                            + " on "
                            + defEElem.Name.ToString()
                            + " element.");
                    }
                }
                else
                {
                    throw new XReelProtocolException("Inability to find attribute "
                        + xAttribute.defectStatus
                        + " on "
                        + defEElem.Name.ToString()
                        + " element.");
                }

                XAttribute areaElem = defEElem.Attribute(DefectDataXML.xUseAreaId);
                if (areaElem != null)
                {
                    useAreaId = areaElem.Value;
                }
                else
                {
                    useAreaId = "";
                }

                // The source element is kept unchanged, so reports show it as read, including
                // attributes not modelled here.
                editElement = defEElem;
            }
        }
        internal XElement EditElement()
        {
            return editElement;
        }
        internal override ReportElement GetReportElem()
        {
            return new ReportElement(editElement);
        }
    }
}
