/*
 * Builds one marker from a marker element of a synchronisation block, reading its optional
 * attributes, its date/time position format and an optional image section child. The source
 * element is kept only once the whole read succeeds. GetReportElem later uses it for the element
 * name and writes the current field values back as attributes, plus the image section's own report
 * element.
 */
using System.Xml.Linq;
using System;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
    /// <summary>
    /// This class represents an xml element of a Syncinfo element 
    /// representing an instance of a marker
    /// </summary>
    [DataContract]
    public class XMarkerData : MarkerData
    {

        /// <summary>XElement of the marker</summary>

        [DataMember]
        private XElement syncElement;

        /// <summary>
        /// Initializes a new instance of the XMarkerData from its xml element
        /// </summary>
        ///<param name="syncMarkerElem">syncMarkerElem</param>
        ///<param name="protPath">protPath</param>

        internal XMarkerData(XElement syncMarkerElem, string protPath)
        {
            // With a null element nothing is read and syncElement stays null, so GetReportElem
            // will return null for this marker.
            if (syncMarkerElem != null)
            {
                try
                {
                    // The id is read under the old attribute name, and GetReportElem writes it
                    // back under the same name.
                    XAttribute idAttr = syncMarkerElem.Attribute(YdXElemAttrNames.pmsMarkerIdAttrOldName);
                    if (idAttr != null)
                    {
                        this.id = idAttr.Value;
                    }
                    // The date/time position format is read from the same element and linked into
                    // this marker; the two true flags are passed as the format reader expects.
                    XFormatDateTimePos formatDef = new XFormatDateTimePos(syncMarkerElem, true, true);
                    this.link(formatDef);

                    XAttribute typeAttr = syncMarkerElem.Attribute(YdXElemAttrNames.markerTypeAttr);
                    if (typeAttr != null)
                    {
                        this.type = typeAttr.Value;
                    }

                    XAttribute contentAttr = syncMarkerElem.Attribute(YdXElemAttrNames.markerContentAttr);
                    if (contentAttr != null)
                    {
                        this.content = contentAttr.Value;
                    }

                    XAttribute reasonAttr = syncMarkerElem.Attribute(YdXElemAttrNames.markerReasonAttr);
                    if (reasonAttr != null)
                    {
                        this.reason = reasonAttr.Value;
                    }

                    XAttribute statusAttr = syncMarkerElem.Attribute(YdXElemAttrNames.markerStatusAttr);
                    // The current status attribute name wins; the old name is only a fallback, so
                    // an element carrying both uses the current one.
                    if (statusAttr == null)
                    {
                        statusAttr = syncMarkerElem.Attribute(YdXElemAttrNames.pmsMarkerStatusAttrOldName);
                    }
                    if (statusAttr != null)
                    {
                        // Parsing ignores case, so "confirmed" and "CONFIRMED" both match. A value
                        // that fails to parse becomes Confirmed. When neither attribute exists,
                        // status is left unchanged.
                        if (!Enum.TryParse(statusAttr.Value, true, out this.status))
                        {
                            this.status = MarkerStatusType.Confirmed;
                        }
                    }

                    XAttribute coordDescAttr = syncMarkerElem.Attribute(YdXElemAttrNames.markerCoordsAttr);

                    if (coordDescAttr != null)
                    {
                        // Any parse failure is swallowed and leaves coordDesc null, so malformed
                        // coordinates do not reject the whole marker.
                        try
                        {
                            double coordStart, coordEnd;
                            ReadWriteCoords.readTwoDoubleCoords(coordDescAttr.Value, out coordStart, out coordEnd);
                            this.coordDesc = new XIntervalCoords(coordStart, coordEnd);
                        }
                        catch
                        {
                            this.coordDesc = null;
                        }
                    }
                    XElement imageMarkerSectionElem = syncMarkerElem.Element(YdXElemAttrNames.markerImageScreenSectionElementName);
                    if (imageMarkerSectionElem != null)
                    {
                        // The protocol path is passed on so the image section reader gets the path
                        // the marker was loaded from.
                        XMarkerImgSectionData imgData = new XMarkerImgSectionData(imageMarkerSectionElem, protPath);
                        this.imageInfo = imgData;

                    }
                }
                catch (Exception ex)
                {
                    // Any failure is tagged with the element name in the exception's Data, then
                    // raised again to the caller.
                    ex.Data.Add("problem with " + syncMarkerElem.Name.ToString() + " ", "");
                    throw ex;
                }

                // This is reached only when no exception escaped, so a half-read marker never
                // keeps its source element.
                this.syncElement = syncMarkerElem;
            }
        }

        /// <summary>
        /// Returns null when the marker is not valid or was built without an element.
        /// </summary>
        internal override ReportElement GetReportElem()
        {
            ReportElement synMarkerElem = null;
            if (this.IsValid())
            {
                if (this.syncElement != null)
                {
                    synMarkerElem = new ReportElement(this.syncElement.Name.ToString());

                    // Id, date/time format and type are written on every call. Content and reason
                    // are written only when non-empty, and status only when it is not None.
                    synMarkerElem.SetAttributeValue(YdXElemAttrNames.pmsMarkerIdAttrOldName, this.id);
                    XFormatDateTimePos formatDef = new XFormatDateTimePos(this);
                    formatDef.AddToReportElem(synMarkerElem);

                    synMarkerElem.SetAttributeValue(YdXElemAttrNames.markerTypeAttr, this.type);
                    if (this.content != null && this.content != "")
                    {
                        synMarkerElem.SetAttributeValue(YdXElemAttrNames.markerContentAttr, this.content);
                    }
                    if (this.reason != null && this.reason != "")
                    {
                        synMarkerElem.SetAttributeValue(YdXElemAttrNames.markerReasonAttr, this.reason);
                    }
                    if (status != MarkerStatusType.None)
                        synMarkerElem.SetAttributeValue(YdXElemAttrNames.markerStatusAttr, this.status.ToString());

                    if (positionCoords != null)
                    {
                        // The coordinates are written in adapted form, taking start and end from
                        // AdaptedStart and AdaptedEnd.
                        synMarkerElem.SetAttributeValue(YdXElemAttrNames.markerCoordsAttr, ReadWriteCoords.coordsStringFromValPair(positionCoords.AdaptedStart(), positionCoords.AdaptedEnd()));
                    }

                    if (imageInfo != null)
                    {
                        synMarkerElem.Add(imageInfo.GetReportElem());
                    }
                }
            }
            return synMarkerElem;
        }
    }
}
