/*
 * Collects the marker class definition and every marker element of a synchronisation block,
 * building one XMarkerData per marker in document order. It keeps the source element for its name.
 * GetReportElem writes the definition first, then the marker reports sorted by
 * ReportElementFormatComparer. When nothing is produced, it returns null instead of an empty
 * element.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Linq;
using System.IO;


namespace SyraTro.Reel.XReelProtocol
{
  /// <summary> 
  /// A Container of all marker information 
  /// </summary>
  [DataContract]
    public class XSynchronisationData : SynchronisationData
    {

        /// <summary> 
        /// Xml element containing synchronisation from xml source<see cref="XSynchronisationData" />
        ///</summary>
        [DataMember]
        private XElement syncDataElement;
        /// <summary>
        /// Initializes a new instance of the XSynchronisationData, 
        /// when the xml element source is ready
        /// </summary>
        ///<param name="syncInfoElem"> Xml element source </param>
        ///<param name="protPath"> Path of xml source file </param>

        public XSynchronisationData(XElement syncInfoElem, string protPath)
        {
            // A null source leaves syncDataElement null. GetReportElem needs it non-null for the
            // element name.
            if (syncInfoElem != null)
            {
                XElement synMarkDefElem = syncInfoElem.Element(YdXElemAttrNames.pmsMarkersDefElementName);
                if (synMarkDefElem != null)
                {
                    var syncMarkersDef = new XMarkersClassDefinition(synMarkDefElem);
                    this.syncMarkersDef = syncMarkersDef;
                }

                XElement markerInfoElem = syncInfoElem.Element(YdXElemAttrNames.pmsMarkerInfoElementName);

                if (markerInfoElem != null)
                {
                    var listSyncElems = markerInfoElem.Elements(YdXElemAttrNames.pmsMarkerElementName);
                    // Markers are appended one by one, so if a later marker fails, the earlier
                    // ones remain in syncPosList before the exception propagates.
                    if (listSyncElems.Any())
                    {
                        foreach (var sel in listSyncElems)
                        {
                            try
                            {
                                var marker = new XMarkerData(sel, protPath);
                                this.syncPosList.Add(marker);
                            }
                            catch (XReelProtocolException ex)
                            {
                                // The marker element name is added to the exception's Data.
                                // XMarkerData has already added its own entry with the same key
                                // text, and Add throws on a duplicate key.
                                ex.Data.Add("problem with " + sel.Name.ToString() + " ", "");
                                throw ex;
                            }

                        }
                    }
                }
                this.syncDataElement = syncInfoElem;

            }
        }

        internal override ReportElement GetReportElem()
        {
            var syncDataRepElem = new ReportElement(syncDataElement.Name.ToString());
            if (syncMarkersDef != null)
            {
                syncDataRepElem.Add(syncMarkersDef.GetReportElem());
            }
            if (syncPosList != null)
            {
                List<ReportElement> marks = new List<ReportElement>();
                foreach (MarkerData sync in syncPosList)
                {
                    ReportElement syncElem = sync.GetReportElem();
                    marks.Add(syncElem);
                }
                if (marks.Count > 0)
                {
                    // The markers are sorted in report form, so report order follows
                    // ReportElementFormatComparer rather than source order.
                    marks.Sort(new ReportElementFormatComparer());
                    foreach (ReportElement elem in marks)
                    {
                        syncDataRepElem.Add(elem);
                    }
                }
            }
            // Callers must handle null: a block with no definition and no markers produces no
            // element.
            if (syncDataRepElem.HasElements) return syncDataRepElem;
            return null;
        }
    }
}
