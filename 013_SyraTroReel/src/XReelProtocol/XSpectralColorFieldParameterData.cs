/*
 * Fills spectral color field parameters from one XML element: a color-module parameter object is
 * built from the same element and linked first, then the optional attributes are copied onto this
 * object's fields.
 */
using SyraTro.Server.Properties;
using System;
using System.Xml.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel.XReelProtocol
{
  [DataContract]
  class XSpectralColorFieldParameterData : SpectralColorFieldParameterData
  {
    public XSpectralColorFieldParameterData(XElement paramElement) {
      // A null element leaves nothing linked and no field set.
      if (paramElement != null) {
        XColorModulesFieldParameterData mst = new XColorModulesFieldParameterData(paramElement);
        link(mst);
        XAttribute dref_att = paramElement.Attribute(Resource.DREF);
        XAttribute dstate_att = paramElement.Attribute(Resource.DSTATE);
        XAttribute observer_att = paramElement.Attribute(Resource.OBSERVER);
        XAttribute lighttype_att = paramElement.Attribute(Resource.LIGHTTYP);
        XAttribute dtolerance_att = paramElement.Attribute(Resource.DTOLERANCE);
        // Boolean.Parse accepts only true or false, ignoring case and surrounding spaces; any
        // other text throws and ends construction.
        if (dref_att != null) dref = Boolean.Parse(dref_att.Value);
        if (dstate_att != null) dstate = dstate_att.Value;
        if (observer_att != null) observer = observer_att.Value;
        if (lighttype_att != null) lighttyp = lighttype_att.Value;
        // Only the tolerance gets a fallback, NaN, when its attribute is absent; missing string
        // attributes are not assigned here.
        if (dtolerance_att != null) {
          bool isSuc;
          // The infinity flag is ignored; whatever readDoubleValue returns on a bad string is
          // stored as the tolerance.
          dtolerance = ReadWriteVals.readDoubleValue(dtolerance_att.Value, out isSuc);
        } else dtolerance = Double.NaN;
      }
    }

  }
}
