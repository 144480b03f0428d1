/*
 * Builds one splice by parsing its start and end elements into a range and linking that range to
 * the splice.
 */
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
  [DataContract]
  public class XSplice : Splice
  {
    public XSplice(XElement startEl, XElement endEl, bool expectDateTime, bool expectFormatDateTimeData)
    {
      XRangeFormatDateTimePos range = new XRangeFormatDateTimePos(startEl, endEl, expectDateTime, expectFormatDateTimeData);

      link(range);
    }
  }
}
