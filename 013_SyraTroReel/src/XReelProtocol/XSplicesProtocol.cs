/*
 * Parses a splices element into a list of splices and a handled flag. The element is kept so
 * SetHandled can mark it and GetReportElem can reuse its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
  [DataContract]
  public class XSplicesProtocol : SplicesProtocol
  {
    [DataMember]
    XElement splicesElement;
    
    internal XSplicesProtocol(XElement splicesEl)
    {
      if (splicesEl != null)
      {
        XAttribute handledAt = splicesEl.Attribute("splicesHandled");
        if (handledAt != null)
        {
          // Only the exact text true sets the flag; any other value leaves it unchanged.
          if (handledAt.Value == "true")
          {
            handled = true;
          }
        }
        List<XElement> spliceEls = splicesEl.Elements("splice").ToList<XElement>();
        if (spliceEls.Any())
        {
          foreach (XElement spliceEl in spliceEls)
          {
            // Each splice child gives an XSplice from its spliceStart and spliceEnd children.
            XSplice xs = new XSplice(spliceEl.Element("spliceStart"), spliceEl.Element("spliceEnd"), true, true);
            Add(xs);
          }
        }

        splicesElement = splicesEl;
      }
    }

    internal override ReportElement GetReportElem()
    {
      ReportElement repEl = null;
      // Returns null when there are no splices, and the caller then drops the section; otherwise
      // the start and end elements of all splices are listed flat, in pairs.
      if (this.Any<Splice>())
      {
        repEl = new ReportElement(splicesElement.Name.ToString());

        foreach (RangeFormatDateTimePos spl in this)
        {
          ReportElement repStEl = new ReportElement("spliceStart");
          spl.AddStartToReportElem(repStEl);
          repEl.Add(repStEl);

          ReportElement repEndEl = new ReportElement("spliceEnd");
          spl.AddEndToReportElem(repEndEl);
          repEl.Add(repEndEl);
        }
      }
      return repEl;
    }

    internal override bool SetHandled()
    {
      // Marks both the source element and the flag; returns false when the object was built from a
      // null element.
      if (splicesElement != null)
      {
        splicesElement.SetAttributeValue("splicesHandled", "true");
        this.handled = true;
        return true;
      }
      return false;
    }

  }
}
