using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using SyraTro.Logging;

namespace SyraTro.Reel
{
	/// <summary>
	/// Data containing the position information.
	/// This data is completed with missing coordinates issued
	/// from lastest position information and from protocol data.
	/// Moreover common fields (formatNb...) are recopied.
	/// </summary>
	[DataContract]
	public class PositionData : ExtendSectionCoords
	{
		/// <summary>Constructor.</summary>
		public PositionData()
			:base()
		{
		}
	}

	/// <summary>
	/// Measure information abstract object.
	/// </summary>
	[DataContract]
	public class MeasureData : ExtendSectionFormatDateTime
	{
		/// <summary>The status of a failing measure that counts as error: as created, not edited since.</summary>
		public static class EdgeStatus { public const DefectData.DefectStatusType ERROR = DefectData.DefectStatusType.creation; }
		/// <summary>Indicate if the measure was at the origin of a defect report.</summary>
		[DataMember]
		protected bool isError;
		/// <summary>Identifier of the defect/measure to which corresponds the edit data.</summary>
		[DataMember]
		protected string measPosId;
		/// <summary>Associated defect edition information.</summary>
		[DataMember]
		protected DefectEditData editInfo;

		/// <summary>Constructor.</summary>
		protected MeasureData()
			: base()
		{
		}
		/// <summary>
		/// Constructor establishing a copy of the source object.
		/// </summary>
		/// <param name="src">Source object.</param>
		protected MeasureData(MeasureData src)
			: base()
		{
			// The base constructor runs first and then the source fields are copied. A null source
			// leaves a default object.
			link(src);
		}
		/// <summary>
		/// Get source position id.
		/// </summary>
		/// <returns>Position id of this data.</returns>
		public string PosId()
		{
			return measPosId;
		}
		/// <summary>
		/// Indicate if this is an error location.
		/// </summary>
		/// <returns>true if error occurs else false.</returns>
		public bool IsError()
		{
			return isError;
		}
		/// <summary>
		/// Get status of the reading defect.
		/// </summary>
		/// <returns>Status of the defect.</returns>
		public DefectData.DefectStatusType Status()
		{
			// With no edit information, the default status is returned instead of null.
			if (editInfo != null)
			{
				// A null argument is passed. Its meaning lies in GetStatus.
				return editInfo.GetStatus(null);
			}

			return DefectEditEntry.DefaultStatus;
		}
		/// <summary>
		/// Change the defect status and record this new status in the protocol.
		/// </summary>
		/// <param name="newStatus">New status.</param>
		/// <returns>true if status correctly changed.</returns>
		public virtual bool SetStatus(DefectData.DefectStatusType newStatus)
		{
			// The base type always refuses a status change. Only a subclass override can accept
			// one.
			throw new Exception("ERROR Attempt to RE-WRITE STATUS !");
		}
		/// <summary>
		/// Establish a copy of the source object src.
		/// </summary>
		/// <param name="src">source to copy.</param>
		protected void link(MeasureData src)
		{
			if (src != null)
			{
				base.link(src);
				// This copy is shallow. The edit information is shared with the source, not
				// cloned.
				this.measPosId = src.measPosId;
				this.isError = src.isError;
				this.editInfo = src.editInfo;
			}
		}
		/// <summary>
		/// Get image source.
		/// </summary>
		/// <returns>image source (null here).</returns>
		internal virtual string GetImgSrc()
		{
			return null;
		}
	}

	/// <summary>
	/// Reference data for the color modules inspection diagnostics.
	/// </summary>
	[DataContract]
	public class ColorModulesReferenceData
	{
		/// <summary>
		/// Nominal RGB data for the field.
		/// </summary>
		[DataMember]
		protected double[] nom_rgb;
		/// <summary>
		/// Nominal LAB data for the field.
		/// </summary>
		[DataMember]
		protected double[] nom_lab;
		/// <summary>
		/// Nominal P data for the field.
		/// </summary>
		[DataMember]
		protected double[] p;
		/// <summary>
		/// Nominal Q-TV data for the field.
		/// </summary>
		[DataMember]
		protected double[] q;
		/// <summary>
		/// Method of the field to be used for calculation.
		/// </summary>
		[DataMember]
		protected string method;
		/// <summary>
		/// Identifier of reference image.
		/// </summary>
		[DataMember]
		protected string refImgId;

		/// <summary>Constructor.</summary>
		public ColorModulesReferenceData()
		{
		}
		/// <summary>
		/// Get RGB data.
		/// </summary>
		/// <returns>RGB data table.</returns>
		public double[] NomRgb()
		{
			return nom_rgb;
		}
		/// <summary>
		/// Get LAB data.
		/// </summary>
		/// <returns>LAB data table.</returns>
		public double[] NomLab()
		{
			return nom_lab;
		}
		/// <summary>
		/// Get Q-TV data.
		/// </summary>
		/// <returns>Q_TV data table.</returns>
		public double[] NomTv()
		{
			// NomTv returns q and NomD returns p. These names do not follow the field names.
			return q;
		}
		/// <summary>
		/// Get P data.
		/// </summary>
		/// <returns>P data table.</returns>
		public double[] NomD()
		{
			return p;
		}
		/// <summary>
		/// Get method identifier.
		/// </summary>
		/// <returns>Method identifier.</returns>
		public string Method()
		{
			return method;
		}
		/// <summary>
		/// Get reference image identifier.
		/// </summary>
		/// <returns>Reference image identifier.</returns>
		public string RefImgId()
		{
			return refImgId;
		}
		/// <summary>
		/// Copy data from another source object.
		/// </summary>
		/// <param name="src">Source object.</param>
		internal void link(ColorModulesReferenceData src)
		{
			if (src != null)
			{
				// Arrays are shared by reference, so changing an element affects both objects.
				this.nom_rgb = src.nom_rgb;
				this.nom_lab = src.nom_lab;
				this.method = src.method;
				this.p = src.p;
				this.q = src.q;
				this.refImgId = src.refImgId;
			}
		}
	}

	/// <summary>
	/// Static field parameter data extracted from Color Modules job parameter file.
	/// </summary>
	[DataContract]
	public class ColorModulesFieldParameterData
	{
		/// <summary>Group name for the colorwatch units.</summary>
		[DataMember]
		protected string groupName;
		/// <summary>Comment for the colorwatch units.</summary>
		[DataMember]
		protected string comment;
		/// <summary>Differential color tolerance.</summary>
		[DataMember]
		protected double tolerance;
		/// <summary>L*a*b* nominal auto-validated status.</summary>
		[DataMember]
		protected bool labRefAutoValid;
		/// <summary>Nominal L*a*b*.</summary>
		[DataMember]
		protected double[] labRef;

		/// <summary>Constructor.</summary>
		public ColorModulesFieldParameterData()
		{
		}
		/// <summary>
		/// Get group name.
		/// </summary>
		/// <returns>Group name.</returns>
		public string GroupName()
		{
			return groupName;
		}
		/// <summary>
		/// Get differential color tolerance.
		/// </summary>
		/// <returns>Tolerance value.</returns>
		public double Tolerance()
		{
			return tolerance;
		}
		/// <summary>
		/// Get L*a*b* nominal auto-validated status.
		/// </summary>
		/// <returns>true if L*a*b* nominal auto-validated else false.</returns>
		public bool LabRefAutoValid()
		{
			return labRefAutoValid;
		}
		/// <summary>
		/// Get L*a*b* nominal.
		/// </summary>
		/// <returns>L*a*b* nominal table.</returns>
		public double[] LabRef()
		{
			return labRef;
		}
		/// <summary>
		/// Get user comment.
		/// </summary>
		/// <returns>user comment.</returns>
		public string Comment()
		{
			return comment;
		}
		/// <summary>
		/// Copy data from another source object.
		/// </summary>
		/// <param name="src">Source object.</param>
		internal void link(ColorModulesFieldParameterData src)
		{
			if (src != null)
			{
				this.groupName = src.groupName;
				this.comment = src.comment;
				this.tolerance = src.tolerance;
				this.labRefAutoValid = src.labRefAutoValid;
				this.labRef = src.labRef;
			}
		}
	}

	/// <summary>
	/// Color measure data read from Color Modules diagnostics output protocol.
	/// </summary>
	[DataContract]
	public class ColorModulesMeasureData : MeasureData
	{
		/// <summary>Name of the Colorwatch UniT module.</summary>
		[DataMember]
		protected string name;
		/// <summary>logical reference to color modules job parameter.</summary>
		[DataMember]
		protected string fieldId;
		/// <summary>logical reference to color modules job parameter version.</summary>
		[DataMember]
		protected string fieldVersion;
		/// <summary>Measured R-G-B data table.</summary>
		[DataMember]
		protected double[] act_rgb;
		/// <summary>Measured L*a*b* data table.</summary>
		[DataMember]
		protected double[] act_lab;
		/// <summary>Differential color value.</summary>
		[DataMember]
		protected double de;

		/// <summary>Constructor.</summary>
		public ColorModulesMeasureData()
		{
		}
		/// <summary>
		/// Get module name.
		/// </summary>
		/// <returns>Module name.</returns>
		public string Name()
		{
			return name;
		}
		/// <summary>
		/// Get differential color value.
		/// </summary>
		/// <returns>Differential color value.</returns>
		public double De()
		{
			return de;
		}
		/// <summary>
		/// Get measured RGB value.
		/// </summary>
		/// <returns>measured RGB value table.</returns>
		public double[] ActRgb()
		{
			return act_rgb;
		}
		/// <summary>
		/// Get measured L*a*b* value.
		/// </summary>
		/// <returns>measured L*a*b* value table.</returns>
		public double[] ActLab()
		{
			return act_lab;
		}
		/// <summary>
		/// Complete information and assign position and if measure is an error.
		/// </summary>
		/// <param name="position">section information of the position.</param>
		/// <param name="tolerance">differential color tolerance.</param>
		/// <param name="posAccess">Section information of Standard format.</param>
		/// <param name="cutPosList">Cut position list.</param>
		internal void CompleteAndCalcAbsPosition(PositionData position, double tolerance, ReelProtocolPositionAccessData posAccess,
			CutPositions cutPosList)
		{
			// With no position the section data stay as they are, but the error flag is still
			// recomputed below.
			if (position != null)
			{
				CompleteSectionDataAndCalcAbsPosition(position, posAccess, cutPosList);
			}
			// A NaN colour difference or a NaN tolerance never marks an error. Otherwise the error
			// is strict, so a de equal to the tolerance is not an error. Example: tolerance 2.0
			// with de 2.0 gives no error, and de 2.01 gives an error.
			if (!Double.IsNaN(de))
			{
				if (!Double.IsNaN(tolerance))
				{
					isError = (de > tolerance);
				}
				else
				{
					isError = false;
				}
			}
			else
			{
				isError = false;
			}
		}
		/// <summary>
		/// Copy data from another source object.
		/// </summary>
		/// <param name="src">Source object.</param>
		internal void link(ColorModulesMeasureData src)
		{
			if (src != null)
			{
				base.link(src);
				this.fieldId = src.fieldId;
				this.fieldVersion = src.fieldVersion;
				// The measured arrays are shared with the source, not copied.
				this.act_rgb = src.act_rgb;
				this.act_lab = src.act_lab;
				this.de = src.de;
				this.name = src.name;
			}
		}
		/// <summary>
		/// Get report element and throw an exception if undfined.
		/// </summary>
		/// <returns>Element in report.</returns>
		internal virtual ReportElement GetReportElem()
		{
			throw new ReelDataException(ReelVignettesConvert.ErrorBadInheriting);
		}
	}
	/// <summary>
	/// Parameters to identify Camera color validity data.
	/// The validity is searched in the range of the section.
	/// </summary>
	[DataContract]
	public class SisParameterData : RangeFormatDateTimePos
	{
		/// <summary>Gray_Scale error Level [0..3].</summary>
		[DataMember]
		protected double errLevel;
		/// <summary>Error limit where high defect laser information is generated.</summary>
		[DataMember]
		protected double warnLevel;
		/// <summary>Record comment (begins by *REMARK).</summary>
		[DataMember]
		protected string comment;
		/// <summary>Sensitivity value.</summary>
		[DataMember]
		protected int sensVal;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SisParameterData()
			:base()
		{
		}
		/// <summary>
		/// Get error level.
		/// </summary>
		/// <returns>error level value.</returns>
		public double ErrLevel()
		{
			return errLevel;
		}
		/// <summary>
		/// Get warning level.
		/// </summary>
		/// <returns>warning level value.</returns>
		public double WarnLevel()
		{
			return warnLevel;
		}
		/// <summary>
		/// Get comment value.
		/// </summary>
		/// <returns>comment value.</returns>
		public string Comment()
		{
			return comment;
		}
		/// <summary>
		/// Get sensibility value.
		/// </summary>
		/// <returns>Sensibility value.</returns>
		public int SensVal()
		{
			return sensVal;
		}
		/// <summary>
		/// Complete information storing 
		/// and calculate absolute start and end position.
		/// </summary>
		/// <param name="followUp">next object if exists o/w null.</param>
		/// <param name="posAccess">Section information of Standard format.</param>
		/// <param name="cutPosList">Cut position list.</param>
		internal void CompleteAndCalcAbsPosition(SisParameterData followUp, ReelProtocolPositionAccessData posAccess,
			CutPositions cutPosList)
		{
			CompleteFromFollowerCalcAbsPositions(followUp, posAccess, cutPosList);
		}
		/// <summary>
		/// Get report element and throw an exception if undfined.
		/// </summary>
		/// <returns>Element in report.</returns>
		internal virtual ReportElement GetReportElem()
		{
			throw new ReelDataException(ReelVignettesConvert.ErrorBadInheriting);
		}
	}

	/// <summary>
	/// List of parameters.
	/// </summary>
	[DataContract]
	public class SisParameterListData
	{
		/// <summary>
		/// Parameters list valid for the range [posBegin,posEnd].
		/// </summary>
		[DataMember]
		protected List<SisParameterData> paramValidList;

		/// <summary>
		/// Constructor.
		/// </summary>
		internal SisParameterListData()
		{
			// The list is created here and never set to null by this class, yet the methods still
			// check for null. A deserialized instance can still have a null list.
			paramValidList = new List<SisParameterData>();
		}
		/// <summary>
		/// Parameters list valid for the range [posBegin,posEnd].
		/// </summary>
		/// <returns>Parameters list valid for the range [posBegin,posEnd].</returns>
		public List<SisParameterData> ParamValidListInfo()
		{
			return paramValidList;
		}
		/// <summary>
		/// Determine absolute start and end of state data.
		/// </summary>
		/// <param name="posAccess">Object to access to stadard format section.</param>
		/// <param name="cutPosList">position cut list.</param>
		internal void DetermineAbsPosAndEndOfStateData(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
		{
			if (paramValidList != null)
			{
				SisParameterData previous = null;
				// Each range is completed with its successor, and the last one with null, so
				// ranges should be in positional order. An empty list does nothing.
				foreach (SisParameterData act in paramValidList)
				{
					if (previous != null)
					{
						previous.CompleteAndCalcAbsPosition(act, posAccess, cutPosList);
					}
					previous = act;
				}
				if (previous != null)
				{
					previous.CompleteAndCalcAbsPosition(null, posAccess, cutPosList);
				}
			}
		}
		/// <summary>
		/// Add new status information on list located before or overlaps orginal list.
		/// </summary>
		/// <param name="src">Source object to add before initial list.</param>
		internal void Add(SisParameterListData src)
		{
			// Process each position available
			if (src != null)
			{
				if (src.paramValidList != null)
				{
					foreach (SisParameterData rgInfo in src.paramValidList)
					{
						// Entries are appended in source order, so
						// DetermineAbsPosAndEndOfStateData pairs the last existing entry with the
						// first added one.
						paramValidList.Add(rgInfo);
					}
				}
			}
		}
		/// <summary>
		/// Get report element and throw an exception if undfined.
		/// </summary>
		/// <param name="elName">Element name.</param>
		/// <returns>Element in report.</returns>
		internal virtual ReportElement GetReportElem(string elName)
		{
			throw new ReelDataException(ReelVignettesConvert.ErrorBadInheriting);
		}
	}

	/// <summary>
	/// Reference data for module description.
	/// Based on formatNb, we can get the reference image on which the
	/// defects was detected.
	/// </summary>
	[DataContract]
	public class SisRefData : RangeFormatDateTimePos
	{
		/// <summary>
		/// Reference of the file image used to compute location reference.
		/// </summary>
		[DataMember]
		protected string refId;

		public SisRefData()
			: base()
		{
		}
		/// <summary>
		/// Get identifier of the Refrence Image at source of the defect.
		/// </summary>
		/// <returns>Reference image identifier.</returns>
		internal string RefImgId()
		{
			return refId;
		}

		/// <summary>
		/// Get report element and throw an exception if undfined.
		/// </summary>
		/// <param name="elName">Element name.</param>
		/// <returns>Element in report.</returns>
		internal virtual ReportElement GetReportElem(string elName)
		{
			throw new ReelDataException(ReelVignettesConvert.ErrorBadInheriting);
		}
	}

	/// <summary>
	/// Position data read from SIS output protocol.
	/// This data completes Standard Protocol Position data.
	/// </summary>
	[DataContract]
	public class SisPositionData : PositionData
	{
		/// <summary>List of reference data used to located the position.</summary>
		[DataMember]
		protected List<SisRefData> refDataList;

		/// <summary>Constructor.</summary>
		public SisPositionData()
			:base()
		{
		}
		/// <summary>
		/// Complete the section data with the standard format section position information
		/// for absolute require information expecially in case of section depending motors pulses.
		/// </summary>
		/// <param name="posAccess">Section information of Standard format.</param>
		/// <param name="cutPosList">Cut position list.</param>
		internal void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
		{
			// The coordinates of this position are completed before its reference ranges, which
			// are then chained to their followers like the parameter ranges.
			CompleteCoordinates(posAccess);

			if (refDataList != null)
			{
				SisRefData previous = null;
				foreach (SisRefData act in refDataList)
				{
					if (previous != null)
					{
						previous.CompleteFromFollowerCalcAbsPositions(act, posAccess, cutPosList);
					}
					previous = act;
				}
				if (previous != null)
				{
					previous.CompleteFromFollowerCalcAbsPositions(null, posAccess, cutPosList);
				}
			}
		}
		/// <summary>
		/// Get list of identifiers of the Refernce Image at source of the defect.
		/// </summary>
		/// <returns>list of identifiers of the Refernce Image or null.</returns>
		internal List<string> GetAllRefImgIds()
		{
			// The result is null, not empty, when there is no reference list. An entry may hold a
			// null id.
			List<string> refImgIds = null;

			if (refDataList != null)
			{
				refImgIds = new List<string>();
				foreach (SisRefData rgSRef in refDataList)
				{
					refImgIds.Add(rgSRef.RefImgId());
				}
			}

			return refImgIds;
		}
		/// <summary>
		/// Update refImg with the reference image identifier used
		/// by location application.
		/// </summary>
		/// <param name="formatNB">Format on which the identifier is searched.</param>
		/// <param name="refImg">reference image identifier.</param>
		/// <returns>true if identifier found.</returns>
		internal bool GetRefImgId(uint formatNB, out string refImg)
		{
			refImg = null;
			if (refDataList != null)
			{
				foreach (SisRefData act in refDataList)
				{
					// The first range covering the format that has a non-null id wins. Ranges with
					// a null id are skipped rather than ending the search.
					if (act.IsFormatIn(formatNB))
					{
						if (act.RefImgId() != null)
						{
							refImg = act.RefImgId();
							// This is always true at this point, because the id was just checked
							// for null.
							return (refImg != null);
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Get report element and throw an exception if undfined.
		/// </summary>
		/// <param name="elName">Element name.</param>
		/// <returns>Element in report.</returns>
		internal virtual ReportElement GetReportElem(string elName)
		{
			throw new ReelDataException(ReelVignettesConvert.ErrorBadInheriting);
		}
	}

	/// <summary>
	/// SIS measurement data read from SIS ouput protocol
	/// </summary>
	[DataContract]
	public class SisMeasureData : MeasureData
	{
		/// <summary>The sample inspection module of this measure.</summary>
		public InspectionModules Module() { return InspectionModules.sis; }
		/// <summary>Rating value.</summary>
		[DataMember]
		protected double rating;
		/// <summary>List of images that fits the <c>position</c> and format.</summary>
		[DataMember]
		protected ImageClipData imageInfo;
		/// <summary>reference image identifier used as source of the current image.</summary>
		[DataMember]
		private string refId;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SisMeasureData()
			:base()
		{
		}
		/// <summary>
		/// Get Rating value.
		/// </summary>
		/// <returns>Rating value.</returns>
		public double Rating()
		{
			return rating;
		}
		/// <summary>
		/// Get image information.
		/// </summary>
		/// <returns>Image information.</returns>
		public ImageClipData ImageInfo()
		{
			return imageInfo;
		}
		/// <summary>
		/// Get reference image identifier.
		/// </summary>
		/// <returns>Reference image identifier.</returns>
		public string GetRefImgId()
		{
			return refId;
		}
		/// <summary>
		/// Complete information and assign position and if measure is an error.
		/// </summary>
		/// <param name="positions">list of position that correspond to measures.</param>
		/// <param name="refImages">Reference images associated to each position.</param>
		/// <param name="posAccess">Section information of Standard format.</param>
		/// <param name="cutPosList">Cut position list.</param>
		/// <returns>true if found.</returns>
		internal bool CompleteAndCalcAbsPosition(Dictionary<string, SisPositionData> positions,
			InspectionReferenceImages refImages, ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
		{
			if (positions != null)
			{
				// A measure whose position id has no entry returns false, and the caller then
				// removes it. Nothing is changed on the measure in that case.
				if (positions.ContainsKey(PosId()))
				{
					SisPositionData position = positions[PosId()];
					// Clone the position information
					CompleteSectionDataAndCalcAbsPosition(position, posAccess, cutPosList);

					// Retrieve the reference image
					bool refImgFound = position.GetRefImgId(FormatNb, out refId);

					// Check information in the image and complete it if required.
					if (imageInfo != null)
					{
						imageInfo.CompleteCoordinatesInfoWithSection(position, posAccess);
						if (refImgFound)
						{
							imageInfo.AssignRefImgId(refId);
						}
						//  Determine if this is an error
						isError = true;
					}
					else
					{
						isError = false;
					}

					return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Get report element and throw an exception if undfined.
		/// </summary>
		/// <returns>Element in report.</returns>
		internal virtual ReportElement GetReportElem()
		{
			throw new ReelDataException(ReelVignettesConvert.ErrorBadInheriting);
		}
		/// <summary>
		/// Get image source.
		/// </summary>
		/// <returns>image source.</returns>
		internal override string GetImgSrc()
		{
			if (imageInfo != null)
			{
				// The image name is used as the image source. Without image information this
				// returns null, as the base does.
				return imageInfo.Name;
			}

			return null;
		}
	}

	/// <summary>
	/// Module based on SIS(Laser Systems) vision system.
	/// Concerned modules
	/// - Non scanning systems laser : un.., cas.., lit..
	/// - scanning  systems :laser_s..., oph... 
	/// </summary>
	[DataContract]
	public class SisModuleData
	{
		/// <summary>Identifier prefix for all elements in that group.</summary>
		[DataMember]
		protected string idPrefix;
		/// <summary>Status data structure from SIS protocol.</summary> 
		[DataMember]
		protected InspectionStatusProtocol statusProt;
		/// <summary>Parameters list.
		/// (RGB + Gray_Scale Status").</summary> 
		[DataMember]
		protected SisParameterListData paramValidList;
		/// <summary>List of Position data defined by an identifier.</summary>
		[DataMember]
		protected Dictionary<string, SisPositionData> positions;
		/// <summary>Reference images definition for module.</summary>
		[DataMember]
		protected InspectionReferenceImages refImages;
		/// <summary>Measurement data from SIS diagnostics.</summary>
		[DataMember]
		protected Dictionary<string, SisMeasureData> measures;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SisModuleData()
		{
		}
		/// <summary>
		/// Check if thereis a valid status range of length greater than information development. 
		/// </summary>
		/// <returns>true if valid status range contains at least one position.</returns>
		internal bool ContainsValidActiveRange()
		{
			if (statusProt != null)
			{
				return statusProt.ContainsEnlargedActiveRange();
			}

			return false;
		}
		/// <summary>
		/// Get list of status.
		/// </summary>
		/// <returns>List of status.</returns>
		public List<InspectionStatusInfo> GetStatus()
		{
			if (statusProt != null)
			{
				return statusProt.GetStatusInfo();
			}

			return null;
		}
		/// <summary>
		/// Assigns splice information on valid status list.
		/// </summary>
		/// <param name="splices">Raw spliceData information.</param>
		/// <returns>true if valid assignment.</returns>
		internal bool AssignSpliceInfo(SplicesProtocol splices)
		{
			if (statusProt != null)
			{
				return statusProt.AssignSpliceInfo(splices);
			}
			return false;
		}
		/// <summary>
		/// Set status.
		/// </summary>
		/// <param name="defId">Identifier of the defect.</param>
		/// <param name="newStatus">New Status value.</param>
		/// <returns>true if status correctly set.</returns>
		internal bool SetStatus(string defId, DefectData.DefectStatusType newStatus)
		{
			bool wasSet = false;

			// Incoming ids are in the merged several-protocols form and are converted back to the
			// local key. This is the reverse of the mapping in GetMeasures.
			string key = SeveralProtocolsKeyManagement.LocalFromSevProtsKey(idPrefix, defId);
			if (measures != null)
			{
				if (measures.ContainsKey(key))
				{
					// For the types shown, MeasureData.SetStatus throws, so this succeeds only for
					// a subclass that overrides it.
					wasSet = measures[key].SetStatus(newStatus);
				}
			}

			return wasSet;
		}
		/// <summary>
		/// Obtain reference image information.
		/// </summary>
		/// <param name="refId">identifier of found reference.</param>
		/// <returns>Reference information if found o/w null.</returns>
		public ImageLocData GetReferenceImageData(string refId)
		{
			if (refImages != null)
			{
				return refImages.GetReferenceImageData(refId);
			}
			return null;
		}
		/// <summary>
		/// Get positions information.
		/// </summary>
		/// <returns>Dictionary of position (identifier/position).</returns>
		public Dictionary<string, SisPositionData> GetPositions()
		{
			return positions;
		}
		/// <summary>
		/// Get measures information.
		/// </summary>
		/// <returns>Dictionary of defect information (identifier/defect).</returns>
		public Dictionary<string, SisMeasureData> GetMeasures()
		{
			Dictionary<string, SisMeasureData> measuresKeys = null;
			if (measures != null)
			{
				measuresKeys = new Dictionary<string, SisMeasureData>();
				foreach (KeyValuePair<string, SisMeasureData> item in measures)
				{
					// This returns a new dictionary keyed by the prefixed ids. The values are the
					// same measure objects, not copies. It throws if two local keys map to the
					// same prefixed key.
					measuresKeys.Add(SeveralProtocolsKeyManagement.SevProtsKey(idPrefix, item.Key), item.Value);
				}
			}
			return measuresKeys;
		}
		/// <summary>
		/// Add the data information inside existing one.
		/// </summary>
		/// <param name="additionalData">Source object to add inside current one.</param>
		internal void Add(SisModuleData additionalData)
		{
			if (additionalData != null)
			{
				// The prefix of the added data overwrites the current one, even when it is null.
				this.idPrefix = additionalData.idPrefix;
				// Status protocol
				if (additionalData.statusProt != null)
				{
					if (this.statusProt == null)
					{
						this.statusProt = new InspectionStatusProtocol();
					}
					// Each part is created only when the incoming data have it, so a missing part
					// on either side never raises a null access.
					this.statusProt.Add(additionalData.statusProt);
				}
				// Parameters  list
				if (additionalData.paramValidList != null)
				{
					if (this.paramValidList == null)
					{
						this.paramValidList = new SisParameterListData();
					}
					this.paramValidList.Add(additionalData.paramValidList);
				}
				// Positions
				if (additionalData.positions != null)
				{
					if (this.positions == null)
					{
						this.positions = new Dictionary<string, SisPositionData>();
					}
					// Insert all new positions (in case of merge from command line, no overlap can be raised)
					foreach (KeyValuePair<string, SisPositionData> item in additionalData.positions)
					{
						// On a key clash the existing position is kept and the incoming one is
						// ignored. Measures below follow the same first-wins rule.
						if (!positions.ContainsKey(item.Key))
						{
							positions.Add(item.Key,item.Value);
						}
					}
				}
				// Reference images
				if (additionalData.refImages != null)
				{
					if (this.refImages == null)
					{
						this.refImages = new InspectionReferenceImages();
					}
					this.refImages.Add(additionalData.refImages);
				}
				// Defect measurements
				if (additionalData.measures != null)
				{
					if (this.measures == null)
					{
						this.measures = new Dictionary<string, SisMeasureData>();
					}
					foreach (KeyValuePair<string, SisMeasureData> item in additionalData.measures)
					{
						if (!measures.ContainsKey(item.Key))
						{
							measures.Add(item.Key,item.Value);
						}
					}
				}
			}
		}
		/// <summary>
		/// Complete and caculate relative position from standard section.
		/// </summary>
		/// <param name="idPrefixN">Prefix for all elements in that group.</param>
		/// <param name="posAccess">Object to access to stadard format section.</param>
		/// <param name="cutPosList">position cut list.</param>
		internal void CompleteAndCalcAbsPosition(string idPrefixN, ReelProtocolPositionAccessData posAccess,
			CutPositions cutPosList)
		{
			// Store prefix
			if (idPrefixN != null)
			{
				// A null prefix is stored as an empty string so the key conversions in SetStatus
				// and GetMeasures always get a non-null prefix.
				idPrefix = idPrefixN;
			}
			else
			{
				idPrefix = "";
			}

			// Process status
			if (statusProt != null)
			{
				// Status and parameter ranges are completed before positions and measures. Each
				// range takes its end from its follower, so list order matters.
				statusProt.DetermineAbsPosAndEndOfStateData(posAccess, cutPosList);
			}
			// Process parameters
			if (paramValidList != null)
			{
				paramValidList.DetermineAbsPosAndEndOfStateData(posAccess, cutPosList);
			}
			// Process positions
			if (positions != null)
			{
				foreach (SisPositionData dPos in positions.Values)
				{
					// Positions must be completed before measures, because each measure copies its
					// section from its position.
					dPos.CompleteAndCalcAbsPosition(posAccess, cutPosList);
				}
			}

			// Process reference images
			if (refImages != null)
			{
				// This maps each reference image id to the position that uses it, so the reference
				// images can take their coordinates from that position's section.
				Dictionary<string, FullSectionCoords> refSection = new Dictionary<string, FullSectionCoords>();
				List<string> refImgIds;
				if (positions != null)
				{
					foreach (SisPositionData dPos in positions.Values)
					{
						refImgIds = dPos.GetAllRefImgIds();
						if (refImgIds != null)
						{
							foreach (string refId in refImgIds)
							{
								// If two positions, or one position twice, name the same
								// reference image id, the first position found is kept.
								if (!refSection.ContainsKey(refId))
								{
									refSection.Add(refId, dPos);
								}
							}
						}
					}
				}
				refImages.CompleteDataWithSection("", refSection, posAccess);
			}

			// Process measures (maybe position have been purged)
			if (measures != null)
			{
				if (positions != null)
				{
					List<string> removedList = new List<string>();
					foreach (KeyValuePair<string, SisMeasureData> item in measures)
					{
						// Removal is deferred to a second list because removing from the
						// dictionary while enumerating it would invalidate the enumerator.
						if (!item.Value.CompleteAndCalcAbsPosition(positions, refImages, posAccess, cutPosList))
						{
							WriteProtocolLogs.WriteErrorMessage("ERROR : Incoherency between SIS measures and positions : Remove measure " + item.Key + " !");
							removedList.Add(item.Key);
						}
					}
					if (removedList.Any())
					{
						foreach (string key in removedList)
						{
							measures.Remove(key);
						}
					}
				}
				else
				{
					WriteProtocolLogs.WriteErrorMessage("ERROR : Impossible to locate SIS measures and no positions were found : Remove all measures !");
					// With measures but no positions, none can be located, so the whole measure
					// set is dropped rather than emptied.
					measures = null;
				}
			}
		}
		/// <summary>
		/// Get report element and throw an exception if undfined.
		/// </summary>
		/// <param name="sisModuleName">Name of the sis module in report.</param>
		/// <returns>Element in report.</returns>
		internal virtual ReportElement GetReportElem(string sisModuleName)
		{
			throw new ReelDataException(ReelVignettesConvert.ErrorBadInheriting);
		}
	}

	/// <summary>
	/// Parameters to identify Tolerances and Length tansport validity.
	/// The validity is searched in the range of the section.
	/// </summary>
	[DataContract]

	public class RlmTolerancesData : RangeFormatDateTimePos
	{
		/// <summary>Length Shrinkage error Level.</summary>
		[DataMember]
		protected double errShrink;
		/// <summary>Length Expansion error Level.</summary>
		[DataMember]
		protected double errExpand;
		/// <summary>Length Shrinkage warning Level.</summary>
		[DataMember]
		protected double warnShrink;
		/// <summary>Length Expansion warning Level.</summary>
		[DataMember]
		protected double warnExpand;
		/// <summary>Nominal length.</summary>
		[DataMember]
		protected double nomLength;

		/// <summary>
		/// Constructor.
		/// </summary>
		public RlmTolerancesData()
			:base()
		{
		}
		/// <summary>
		/// Shrinkage error level.
		/// </summary>
		/// <returns>Shrinkage error limit.</returns>
		public double ErrShrink()
		{
			return errShrink;
		}
		/// <summary>
		/// Expansion error level.
		/// </summary>
		/// <returns>Expansion error limit.</returns>
		public double ErrExpand()
		{
			return errExpand;
		}
		/// <summary>
		/// Shrinkage warning level.
		/// </summary>
		/// <returns>Shrinkage warning limit.</returns>
		public double WarnShrink()
		{
			return warnShrink;
		}
		/// <summary>
		/// Expansion warning level.
		/// </summary>
		/// <returns>Expansion warning limit.</returns>
		public double WarnExpand()
		{
			return warnExpand;
		}
		/// <summary>
		/// Nominal length.
		/// </summary>
		/// <returns>Nominal length.</returns>
		public double NomLength()
		{
			return nomLength;
		}
		/// <summary>
		/// Complete information storing 
		/// and calculate absolute start and end position.
		/// </summary>
		/// <param name="followUp">next object if exists o/w null.</param>
		/// <param name="posAccess">Section information of Standard format.</param>
		/// <param name="cutPosList">Cut position list.</param>
		internal void CompleteAndCalcAbsPosition(RlmTolerancesData followUp, ReelProtocolPositionAccessData posAccess,
			CutPositions cutPosList)
		{
			CompleteFromFollowerCalcAbsPositions(followUp, posAccess, cutPosList);
		}
		/// <summary>
		/// Get report element and throw an exception if undfined.
		/// </summary>
		/// <returns>Element in report.</returns>
		internal virtual ReportElement GetReportElem()
		{
			throw new ReelDataException(ReelVignettesConvert.ErrorBadInheriting);
		}
	}

	/// <summary>
	/// List of tolerances.
	/// </summary>
	[DataContract]
	public class RlmTolerancesListData
	{
		/// <summary>
		/// Tolerances list valid for the range [posBegin,posEnd].
		/// </summary>
		[DataMember]
		protected List<RlmTolerancesData> toleranceValidList;

		/// <summary>
		/// Constructor.
		/// </summary>
		internal RlmTolerancesListData()
		{
			// The list starts empty. Add relies on it being non-null.
			toleranceValidList = new List<RlmTolerancesData>();
		}
		/// <summary>
		/// Tolerances list valid for the range [posBegin,posEnd].
		/// </summary>
		/// <returns>Tolerances list valid for the range [posBegin,posEnd].</returns>
		public List<RlmTolerancesData> TolerancesValidListInfo()
		{
			return toleranceValidList;
		}
		/// <summary>
		/// Get tolerances information.
		/// </summary>
		/// <param name="formatNb">Format number for which the tolerance data are searched.</param>
		/// <returns>Tolerance data if found o/w null.</returns>
		public RlmTolerancesData GetTolerancesData(uint formatNb)
		{
			if (toleranceValidList != null)
			{
				foreach (RlmTolerancesData act in toleranceValidList)
				{
					// The first matching entry wins, so overlapping ranges resolve in list order.
					if (act.IsFormatIn(formatNb))
					{
						return act;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Determine absolute start and end of state data.
		/// </summary>
		/// <param name="posAccess">Object to access to stadard format section.</param>
		/// <param name="cutPosList">position cut list.</param>
		internal void DetermineAbsPosAndEndOfStateData(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
		{
			if (toleranceValidList != null)
			{
				RlmTolerancesData previous = null;
				foreach (RlmTolerancesData act in toleranceValidList)
				{
					if (previous != null)
					{
						previous.CompleteAndCalcAbsPosition(act, posAccess, cutPosList);
					}
					previous = act;
				}
				if (previous != null)
				{
					previous.CompleteAndCalcAbsPosition(null, posAccess, cutPosList);
				}
			}
		}
		/// <summary>
		/// Add new status information on list located before or overlaps orginal list.
		/// </summary>
		/// <param name="src">Source object to add before initial list.</param>
		internal void Add(RlmTolerancesListData src)
		{
			// Process each position available
			if (src != null)
			{
				if (src.toleranceValidList != null)
				{
					foreach (RlmTolerancesData rgInfo in src.toleranceValidList)
					{
						// This is appended at the end even though the summary says "before". The
						// follower pairing therefore depends on this order.
						toleranceValidList.Add(rgInfo);
					}
				}
			}
		}
		/// <summary>
		/// Get report element and throw an exception if undfined.
		/// </summary>
		/// <param name="elName">Element name.</param>
		/// <returns>Element in report.</returns>
		internal virtual ReportElement GetReportElem(string elName)
		{
			throw new ReelDataException(ReelVignettesConvert.ErrorBadInheriting);
		}
	}


	/// <summary>
	/// Measure data extracted from RLM and TRM diagnostics protocol.
	/// </summary>
	[DataContract]
	public class RlmMeasureData : MeasureData
	{
		/// <summary>The sample inspection module of this measure.</summary>
		public InspectionModules Module() { return InspectionModules.rlm; }
		/// <summary>Web Current length during acquisition.</summary>
		[DataMember]
		protected double currLength;
		/// <summary>Speed during the measurement.</summary>
		[DataMember]
		protected double webSpeed;
		/// <summary>Tolerancies for this measure.</summary>
		[DataMember]
		protected RlmTolerancesData tolerancesData;

		/// <summary>
		/// Constructor.
		/// </summary>
		public RlmMeasureData()
			: base()
		{
		}
		/// <summary>
		/// Get instant web length.
		/// </summary>
		/// <returns>Current length value.</returns>
		public double CurrLength()
		{
			return currLength;
		}
		/// <summary>
		/// Get web speed.
		/// </summary>
		/// <returns>web speed value.</returns>
		public double WebSpeed()
		{
			return webSpeed;
		}

		/// <summary>
		/// Get reference length.
		/// </summary>
		/// <returns>Reference length.</returns>
		public double RefLength()
		{
			if (tolerancesData == null)
			{
				return Double.NaN;
			}

			return tolerancesData.NomLength();
		}
		/// <summary>
		/// Calcul different length.
		/// </summary>
		/// <returns>Differential length between current and nominal length.</returns>
		public double DiffLength()
		{
			if (tolerancesData == null)
			{
				// With no tolerance the raw current length is returned, not NaN, so callers cannot
				// tell a missing nominal from a zero nominal by this value alone. RefLength
				// returns NaN in that case.
				return currLength;
			}

			return currLength - tolerancesData.NomLength();
		}
		/// <summary>
		/// Complete information and assign position and if measure is an error.
		/// </summary>
		/// <param name="toleranceList">list of tolerances that correspond to measure positions.</param>
		/// <param name="posAccess">Section information of Standard format.</param>
		/// <param name="cutPosList">Cut position list.</param>
		/// <returns>true if positions found.</returns>
		internal bool CompleteAndCalcAbsPosition(RlmTolerancesListData toleranceList, ReelProtocolPositionAccessData posAccess,
			CutPositions cutPosList)
		{
			// Clone the position information
			base.CompleteAndCalcAbsPosition(posAccess, cutPosList);
			// The tolerance and the error flag are reset first, so a repeated call never keeps a
			// tolerance or error state from an earlier call when no tolerance now matches the
			// format.
			this.tolerancesData = null;
			this.isError = false;

			if (toleranceList != null)
			{
				// Only the first tolerance entry whose format range holds this measure's format
				// number is used.
				tolerancesData = toleranceList.GetTolerancesData(this.FormatNb);
			}
			if (this.tolerancesData != null)
			{
				double difft = DiffLength();
				// A positive difference is checked against the expansion limit and a negative one
				// against the shrinkage limit, both as magnitudes. Example: nominal 500, current
				// 497 gives -3, which is an error only if ErrShrink is below 3. A difference of
				// exactly 0 takes the shrinkage branch and is never an error for a non-negative
				// limit.
				isError = (difft > 0.0) ? (difft > tolerancesData.ErrExpand()) : ((-difft) > tolerancesData.ErrShrink());
			}
			// This runs after the base completion, so the section always ends up as the standard
			// format section, whatever the base call assigned.
			this.section = posAccess.StandardFormatSection;

			// This always returns true, unlike the SIS variant, so callers never drop a length
			// measure here.
			return true;
		}
		/// <summary>
		/// Get report element and throw an exception if undfined.
		/// </summary>
		/// <returns>Element in report.</returns>
		internal virtual ReportElement GetReportElem()
		{
			throw new ReelDataException(ReelVignettesConvert.ErrorBadInheriting);
		}
	}
}
