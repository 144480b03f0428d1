/*
 * An ICM measure is completed by looking up its position and field version and taking the field
 * parameters and tolerance from there. It then picks reference data for its format number from the
 * field references. It returns false only when the position or the field version can't be found. A
 * missing parameter block or reference is logged but still counts as success.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
  [DataContract]
  public class IcmMeasureData : ColorModulesMeasureData
  {
    /// <summary>The sample inspection module of this measure.</summary>
    public InspectionModules Module() { return InspectionModules.icm; }
    [DataMember]
    private IcmReferenceData referenceData;

    [DataMember]
    private IcmFieldParameterData fieldParameterData;

    public IcmMeasureData()
    {
    }

    public IcmReferenceData ReferenceData()
    {
      return referenceData;
    }

    public IcmFieldParameterData FieldParameterData()
    {
      return fieldParameterData;
    }

    internal bool CompleteAndCalcAbsPosition(Dictionary<string, IcmPositionData> positions, Dictionary<string, IcmFieldReferenceData> fieldReferences, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
    {
      bool result = false;
      if (positions != null && positions.ContainsKey(PosId()))
      {
        // Two-level lookup on the position, first by field id and then by field version; the
        // result is null if either is unknown.
        IcmFieldVersionData fieldInfo = positions[PosId()].GetFieldProperties(fieldId, fieldVersion);
        if (fieldInfo != null)
        {
          fieldParameterData = fieldInfo.ParamData();
          if (fieldParameterData != null)
          {
            CompleteAndCalcAbsPosition(fieldInfo, fieldParameterData.Tolerance(), posAccess, cutPosList);
          }
          else
          {
            WriteProtocolLogs.WriteErrorMessage("Field mit Id: " + fieldId + " und Version: " + fieldVersion + " nicht gefunden!");
            // Without parameters the completion still runs with a tolerance of 0.0, and
            // fieldParameterData stays null.
            CompleteAndCalcAbsPosition(fieldInfo, 0.0, posAccess, cutPosList);
          }
        }
        else
        {
          WriteProtocolLogs.WriteErrorMessage("Position mit Id: " + fieldId + " und Version: " + fieldVersion + " nicht gefunden!");
          return result;
        }
      }
      else
      {
        WriteProtocolLogs.WriteErrorMessage("Positionsinformation für Position mit Id: " + PosId() + " nicht gefunden!");
        return result;
      }

      if (fieldReferences != null && fieldReferences.ContainsKey(fieldId))
      {
        // The range is chosen by the inherited FormatNb. The result can still be null when no
        // range accepts that format.
        referenceData = fieldReferences[fieldId].GetReferenceData(FormatNb);
      }
      else
      {
        WriteProtocolLogs.WriteErrorMessage("Referenz für Field mit Id: " + fieldId + " nicht gefunden!");
        // A missing reference leaves referenceData null but does not make the method return false.
        referenceData = null;
      }

      return true;
    }

    internal virtual ReportElement GetReportElem()
    {
      throw new ReelDataException("Method not implemented in base class.");
    }

  }
}
