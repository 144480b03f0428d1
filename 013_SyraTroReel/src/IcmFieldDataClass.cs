/*
 * Field data maps version strings to IcmFieldVersionData, each a position carrying its field
 * parameters. Lookup by version returns null when nothing matches, and coordinate completion is
 * passed on to every stored version.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
  [DataContract]
  public class IcmFieldData
  {
    [DataMember]
    protected Dictionary<string, IcmFieldVersionData> fieldProperties;

    public IcmFieldData()
    {
    }

    internal IcmFieldVersionData GetFieldProperties(string version)
    {
      // An absent dictionary and an unknown version both give null, so the caller cannot tell the
      // two apart.
      if (fieldProperties != null)
      {
        if (fieldProperties.ContainsKey(version))
        {
          return fieldProperties[version];
        }
      }
      return null;
    }

    internal void CompleteCoordinates(ReelProtocolPositionAccessData posAccess)
    {
      if (fieldProperties != null)
      {
        foreach (var item in fieldProperties.Values)
        {
          item.CompleteCoordinates(posAccess);
        }
      }
    }

    internal virtual ReportElement GetReportElem(string elName)
    {
      throw new ReelDataException("Method not implemented in base class.");
    }
  }

  [DataContract]
  public class IcmFieldVersionData : PositionData
  {
    [DataMember]
    protected IcmFieldParameterData paramInfo;

    public IcmFieldVersionData()
    {
    }

    public IcmFieldParameterData ParamData()
    {
      return paramInfo;
    }

    internal virtual ReportElement GetReportElem()
    {
      throw new ReelDataException("Method not implemented in base class.");
    }
  }

}
