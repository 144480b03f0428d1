/*
 * Defines the spectral color data model: reference values, format-bound reference ranges,
 * per-field reference lists, field parameters, measures, and field positions with versioned field
 * properties. A measure's CompleteAndCalcAbsPosition ties these together. It resolves the field
 * position by measPosId, the field version by fieldVersion, and that version's parameters, then
 * derives isError from the density deviation and tolerance. After that it picks reference data by
 * fieldId and format number, and settings by format number. Reference ranges in a field list are
 * completed in a chain, each from the range after it. The measure's getters prefer values from the
 * settings and fall back to field parameter or reference data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SyraTro.Logging;

namespace SyraTro.Reel
{
    [DataContract]
    public class SpectralColorReferenceData : ColorModulesReferenceData
    {
        [DataMember]
        protected double nom_d = 0;
        [DataMember]
        protected double nom_tv = 0;

        public SpectralColorReferenceData()
            : base()
        {
        }

        public double NominalDensity
        {
            get { return nom_d; }
        }

        public double NominalTonevalue
        {
            get { return nom_tv; }
        }

        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException("SpectralColorReferenceData.GetReportElem: Not Implemented Yet.");
        }
    };

    [DataContract]
    public class SpectralColorReferenceDataRange : RangeFormatDateTimePos
    {
        [DataMember]
        protected SpectralColorReferenceData refData;

        public SpectralColorReferenceDataRange()
            : base()
        {
        }

        public SpectralColorReferenceData RefData()
        {
            return refData;
        }

        /// <summary>
        /// followUp is the next range in the list, or null for the last one; the base class
        /// completes this range from it.
        /// </summary>
        internal void CompleteAndCalcAbsPosition(SpectralColorReferenceDataRange followUp, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            CompleteFromFollowerCalcAbsPositions(followUp, posAccess, cutPosList);
        }
        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException("SpectralColorReferenceDataRange.GetReportElem: Not Implemented Yet.");
        }
    }

    [DataContract]
    public class SpectralColorFieldReferenceData
    {
        [DataMember]
        protected List<SpectralColorReferenceDataRange> fieldRefData = null;

        public SpectralColorFieldReferenceData()
        {
        }

        /// <summary>
        /// Returns the reference data of the first range whose IsFormatIn accepts formatNb. Returns
        /// null when the list is null or empty or no range matches.
        /// </summary>
        internal SpectralColorReferenceData GetReferenceData(uint formatNb)
        {
            if (fieldRefData != null)
            {
                if (fieldRefData.Any())
                {
                    foreach (SpectralColorReferenceDataRange refData in fieldRefData)
                    {
                        if (refData.IsFormatIn(formatNb))
                        {
                            return refData.RefData();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Pairs each range with its successor: for ranges A, B and C, A is completed with B, B
        /// with C, and C with null.
        /// </summary>
        internal void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            if (fieldRefData != null)
            {
                SpectralColorReferenceDataRange prevRefData = null;
                foreach (SpectralColorReferenceDataRange refData in fieldRefData)
                {
                    if (prevRefData != null)
                    {
                        prevRefData.CompleteAndCalcAbsPosition(refData, posAccess, cutPosList);
                    }
                    prevRefData = refData;
                }
                // prevRefData is null here only for an empty list, so a non-empty list always has
                // its last range completed with no follower.
                if (prevRefData != null)
                {
                    prevRefData.CompleteAndCalcAbsPosition(null, posAccess, cutPosList);
                }
            }
        }

        internal virtual ReportElement GetReportElem(string elName)
        {
            throw new ReelDataException("SpectralColorFieldReferenceData.GetReportElem: Not Implemented Yet.");
        }
    }

    [DataContract]
    public class SpectralColorFieldParameterData : ColorModulesFieldParameterData
    {
        [DataMember]
        protected bool dref = false;
        [DataMember]
        protected string dstate = null;
        [DataMember]
        protected string observer = null;
        [DataMember]
        protected string lighttyp = null;
        /// <summary>
        /// Used by SpectralColorMeasureData as the limit for the absolute density deviation dd.
        /// </summary>
        [DataMember]
        protected double dtolerance = 0;

        public SpectralColorFieldParameterData()
            : base()
        {
        }

        public bool DensityRef
        {
            get { return dref; }
        }

        public string DensityState
        {
            get { return dstate; }
        }

        public string Observer
        {
            get { return observer; }
        }

        public string Lighttyp
        {
            get { return lighttyp; }
        }

        public double DensityTolerance
        {
            get { return dtolerance; }
        }

        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException("SpectralColorFieldParameterData.GetReportElem: Not Implemented Yet.");
        }
    };

    [DataContract]
    public class SpectralColorMeasureData : ColorModulesMeasureData
    {
        /// <summary>The sample inspection module of this measure.</summary>
        public InspectionModules Module() { return InspectionModules.spcolor; }
        /// <summary>
        /// Compared by absolute value against the field's DensityTolerance; a NaN value forces an
        /// error.
        /// </summary>
        [DataMember]
        protected double dd = 0;
        [DataMember]
        protected double act_d = 0;
        [DataMember]
        protected bool plausicheck = false;
        [DataMember]
        protected double act_tv = 0;
        [DataMember]
        protected double act_op = 0;
        [DataMember]
        protected ImageClipData imageInfo = null;
        /// <summary>
        /// referenceData, fieldParameterData and settingsData are assigned by
        /// CompleteAndCalcAbsPosition, so the getters that read them return fallbacks or null until
        /// it has run.
        /// </summary>
        [DataMember]
        private SpectralColorReferenceData referenceData = null;
        [DataMember]
        private SpectralColorFieldParameterData fieldParameterData = null;
        [DataMember]
        private SpectralColorSettingsData settingsData = null;

        public SpectralColorMeasureData()
            : base()
        {
        }

        public double DeltaDensity
        {
            get { return dd; }
        }

        public double ActualDensity
        {
            get { return act_d; }
        }

        public bool PlausiCheck
        {
            get { return plausicheck; }
        }

        public double ActualToneValue
        {
            get { return act_tv; }
        }

        public double ActualOpacity
        {
            get { return act_op; }
        }

        /// <summary>
        /// Prefers the settings method; without settings it uses the reference data's method, and
        /// null when neither is set.
        /// </summary>
        public string Method
        {
            get
            {
                if (settingsData != null)
                {
                    return settingsData.Method;
                }
                return referenceData?.Method();
            }
        }

        public string Observer
        {
            get 
            {
                if (settingsData != null)
                {
                    return settingsData.Observer;
                }
                return fieldParameterData?.Observer;
            }
        }

        /// <summary>
        /// Without settings, falls back to the field parameters' DensityState, not to a separately
        /// named weight value.
        /// </summary>
        public string Weight
        {
            get 
            {
                if (settingsData != null)
                {
                    return settingsData.Weight;
                }
                return fieldParameterData?.DensityState;
            }
        }

        public string Light
        {
            get 
            {
                if (settingsData != null)
                {
                    return settingsData.Light;
                }
                return fieldParameterData?.Lighttyp;
            }
        }

        /// <summary>
        /// Backside and DensityMeasuringType come only from settings and have no fallback.
        /// </summary>
        public string Backside
        {
            get { return (settingsData != null) ? settingsData.Backside : null; }
        }

        public string DensityMeasuringType
        { 
            get { return (settingsData != null) ? settingsData.DensityMeasuringType : null; }
        }

        /// <summary>
        /// Yields "P" when settingsData is null or its OpacityMeasuring is null.
        /// </summary>
        public string OpacityMeasuring
        {
            get { return settingsData?.OpacityMeasuring ?? "P"; }
        }

        public string RefImgId
        {
            get { return referenceData?.RefImgId(); }
        }

        public SpectralColorReferenceData ReferenceData
        {
            get { return referenceData;  }
        }

        public SpectralColorFieldParameterData FieldParameterData
        {
            get { return fieldParameterData; }
        }

        public ImageClipData ImageInfo()
        {
            return imageInfo;
        }

        /// <summary>
        /// Returns false, after logging, only when the position id or the field version cannot be
        /// found. A missing reference id is logged but still returns true, with referenceData left
        /// null.
        /// </summary>
        internal bool CompleteAndCalcAbsPosition(SpectralColorSettingsListData settingsList, Dictionary<string, SpectralColorFieldPositionData> positions, Dictionary<string, SpectralColorFieldReferenceData> fieldReferences, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
	    {
		    if ((positions != null) && positions.ContainsKey(measPosId))
		    {
			    // GetFieldProperties returns null for an unknown version, which leads to the error
			    // branch below.
			    SpectralColorFieldVersionData field = positions[measPosId].GetFieldProperties(fieldVersion);
                if (field != null)
			    {
				    fieldParameterData = field.ParamData();
				    if (fieldParameterData != null)
				    {
					    // Calls the inherited overload with the field and its tolerance; the
					    // isError it leaves is then combined with the density check.
					    CompleteAndCalcAbsPosition(field, fieldParameterData.Tolerance(), posAccess, cutPosList);

					    // For example, dd = -0.12 with DensityTolerance 0.1 gives |dd| = 0.12 >
					    // 0.1, so isError becomes true. If either value is NaN, the else branch
					    // marks the measure as an error.
					    if ((double.IsNaN(dd) == false) && (double.IsNaN(fieldParameterData.DensityTolerance) == false))
					    {
                            isError = isError || (Math.Abs(dd) > fieldParameterData.DensityTolerance);
                        }
                        else
					    {
                            isError = true;
                        }
				    }
				    else
				    {
					    // Without parameter data, a tolerance of 0 is passed and the measure is
					    // marked as an error unconditionally.
					    CompleteAndCalcAbsPosition(field, 0, posAccess, cutPosList);
					    isError = true;
				    }
			    }
			    else
			    {
				    WriteProtocolLogs.WriteErrorMessage("Error in SpectralColorField: Version " + fieldVersion + " does not exist for fiel position " + measPosId + ".");
				    return false;
			    }
		    }
		    else
		    {
			    WriteProtocolLogs.WriteErrorMessage("Error in SpectralColorField: PosId " + measPosId + " is no valid PosId.");
			    return false;
		    }

            if ((fieldReferences != null) && fieldReferences.ContainsKey(fieldId))
            {
                // May still be null when no range of that field reference matches FormatNb.
                referenceData = fieldReferences[fieldId].GetReferenceData(FormatNb);
            }
            else
            {
                WriteProtocolLogs.WriteErrorMessage("Error in SpectralColorField: Reference Data Id " + fieldId + " is no valid PosId.");
                referenceData = null;
            }

            // Reset first, so settings from an earlier call do not survive when the list is null
            // or has no entry for FormatNb.
            settingsData = null;
            if (settingsList != null)
            {
                settingsData = settingsList.GetSettingsData(FormatNb);
            }

		    return true;
        }


	    internal virtual ReportElement GetReportElem()
	    {
            throw new ReelDataException("SpectralColorMeasureData.GetReportElem: Not Implemented Yet.");
        }

        /// <summary>
        /// Returns the image clip's name, or null when there is no image clip.
        /// </summary>
        internal override string GetImgSrc()
        {
            if (imageInfo != null)
            {
                return imageInfo.Name;
            }
            return null;
        }
    };

    [DataContract]
    public class SpectralColorFieldPositionData : PositionData
    {
        [DataMember]
        protected Dictionary<string, SpectralColorFieldVersionData> fieldProperties = null;  // key: version
        [DataMember]
        protected string posimgid = null;

        public SpectralColorFieldPositionData()
            : base()
        {
        }

        public string PosImgId()
        {
            return posimgid;
        }

        /// <summary>
        /// Returns null when there is no properties dictionary or the version key is absent.
        /// </summary>
        internal SpectralColorFieldVersionData GetFieldProperties(string version)
        {
            if (fieldProperties != null)
            {
                if (fieldProperties.ContainsKey(version))
                {
                    return fieldProperties[version];
                }
            }
            return null;
        }

        /// <summary>
        /// Completes this position's own coordinates first, then has each version link to this
        /// position and complete its own.
        /// </summary>
        internal void CompleteCoordinates(ProtocolFormatPositionAccessData posAccess)
	    {
		    base.CompleteCoordinates(posAccess);
		    if (fieldProperties != null)
		    {
			    foreach(SpectralColorFieldVersionData field in fieldProperties.Values)
			    {
				    field.CompleteCoordinates(this, posAccess);
			    }
		    }
	    }

        internal virtual ReportElement GetReportElem(string elName)
        {
            throw new ReelDataException("SpectralColorFieldPositionData.GetReportElem: Not Implemented Yet.");
        }
    }

    [DataContract]
    public class SpectralColorFieldVersionData : PositionData
    {
        [DataMember]
        protected string comment = null;
        [DataMember]
        protected SpectralColorFieldParameterData paramInfo = null;

        public SpectralColorFieldVersionData()
            : base()
        {
        }

        public string Comment()
        {
            return comment;
        }

        public SpectralColorFieldParameterData ParamData()
        {
            return paramInfo;
        }

        /// <summary>
        /// Passes the owning position to link before completing its own coordinates from posAccess.
        /// </summary>
        internal void CompleteCoordinates(PositionData loc, ProtocolFormatPositionAccessData posAccess)
	    {
		    link(loc);
		    CompleteCoordinates(posAccess);
	    }

        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException("SpectralColorFieldVersionData.GetReportElem: Not Implemented Yet.");
        }
    }
}
