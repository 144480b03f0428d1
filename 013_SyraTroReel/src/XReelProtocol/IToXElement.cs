/*
 * Contract for types that can turn themselves into an XElement.
 */
using System.Xml.Linq;

namespace SyraTro.Reel.XReelProtocol
{
    interface IToXElement
    {
        XElement ToXElement();
    }

}
