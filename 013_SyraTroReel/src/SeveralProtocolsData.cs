/*
 * Combines the sections of one or more loaded reels into a single view that other code can query
 * and edit. LoadProtocolAndInit fills parallel arrays of sections and key prefixes, records each
 * reel's index range and turning flag, and chains section positions. Most queries read section 0
 * or merge every section's result. Edits find the owning section by the prefix of a combined key
 * or by a reel position. Save, CloseWithoutSave, Close and CancelClose hand each section's data
 * back and clear all state, but only if every section succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

using System.ServiceModel;
using System.Web;
using System.Runtime.InteropServices.ComTypes;


namespace SyraTro.Reel
{
	/// <summary>
	/// Holds no data of its own until LoadProtocolAndInit has run; before that, and again after a
	/// successful save or close, the section arrays are null and most members return null, false or
	/// 0.
	/// </summary>
	[DataContract]
	public class SeveralProtocolsData
	{
		/// <summary>
		/// Maps each reel id to the inclusive index range of its sections in
		/// allSubProtDescriptions, plus whether that reel's sections were stored in reverse order.
		/// </summary>
		[DataMember]
		Dictionary<string, ReelProtIndexData> reelIdsStartProtIndizes;

		/// <summary>
		/// Sections of all reels, concatenated. Each reel occupies one contiguous block, and the
		/// reels follow each other in the order they were loaded.
		/// </summary>
		[DataMember]
		IndividualProtocolReelData[] allSubProtDescriptions;

		/// <summary>
		/// Key prefix for each section, at the same index as in allSubProtDescriptions. A combined
		/// key is a section-local key joined to this prefix.
		/// </summary>
		[DataMember]
		string[] allSubProtIdPres;

		/// <summary>
		/// While loading, this is the start index of the next reel's block. Afterwards it is the
		/// total number of sections.
		/// </summary>
		[DataMember]
		int nbEntries;


		/// <summary>
		/// Starts empty. Callers must run LoadProtocolAndInit before any section-based member
		/// returns data.
		/// </summary>
		protected SeveralProtocolsData()
		{
			allSubProtDescriptions = null;
			allSubProtIdPres = null;
			nbEntries = 0;
			reelIdsStartProtIndizes = null;
		}


		/// <summary>
		/// Returns the index of the first section whose prefix matches the combined key. If nothing
		/// matches and there is only one section, that section is used for every key. An unmatched
		/// key with two or more sections throws ReelDataException, so callers never receive -1.
		/// </summary>
		int IndFromSevProtsKey(string sevReelsKey)
		{
			int retVal = -1;

			if (allSubProtDescriptions != null)
			{
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					if (SeveralProtocolsKeyManagement.TestLocalFromSevProtsKey(allSubProtIdPres[i], sevReelsKey))
					{
						retVal = i;
						break;
					};
				}
				// patch corporate ids: return first element for all elements not in the list
				if (retVal < 0 && allSubProtDescriptions.Length == 1)
				{
					retVal = 0;
				}
			}

			if (retVal < 0 || retVal >= allSubProtDescriptions.Length)
			{
				throw new ReelDataException("Object identifier " + sevReelsKey + " is unexpected.");
			}
			return retVal;
		}


		/// <summary>
		/// Linear search by sub-protocol id. As with the combined-key lookup, no match throws
		/// instead of returning -1.
		/// </summary>
		int IndFromSubProtId(string subProtId)
		{
			int retVal = -1;

			if (allSubProtDescriptions != null)
			{
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					if (allSubProtDescriptions[i].ContainsSubProt(subProtId))
					{
						retVal = i;
						break;
					};
				}
			}

			if (retVal < 0 || retVal >= allSubProtDescriptions.Length)
			{
				throw new ReelDataException("Object id " + subProtId + " is unexpected.");
			}
			return retVal;
		}


		/// <summary>
		/// Returns the first section whose inclusive range FirstReelPos..LastReelPos contains the
		/// position, or -1 if none does. A boundary position shared by two adjacent sections
		/// resolves to the earlier one; for example, sections 0–100 and 100–250 map position 100 to
		/// index 0.
		/// </summary>
		int IndFromSevProtsPos(double sevReelsPos)
		{
			int retVal = -1;

			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					for (int i = 0; i < allSubProtDescriptions.Length; i++)
					{
						if ((sevReelsPos >= allSubProtDescriptions[i].FirstReelPos) &&
							(sevReelsPos <= allSubProtDescriptions[i].LastReelPos))
						{
							retVal = i;
							break;
						};
					}
				}
			}
			return retVal;
		}


		/// <summary>
		/// Answers only when exactly one reel is loaded. With several reels, or none, it returns
		/// false even if some reel is turned.
		/// </summary>
		public bool ReelIsTurnedDirection()
		{
			if (reelIdsStartProtIndizes != null)
			{
				if (reelIdsStartProtIndizes.Count == 1)
				{
					return (reelIdsStartProtIndizes[reelIdsStartProtIndizes.First().Key].Turn);
				}
			}
			return false;
		}


		/// <summary>
		/// Defined only for a single loaded reel; otherwise null. The setter discards the value, so
		/// after deserialization the result still comes from reelIdsStartProtIndizes.
		/// </summary>
		[DataMember]
		public string ReelId 
		{
			get
			{
				if (reelIdsStartProtIndizes != null)
				{
					if (reelIdsStartProtIndizes.Count == 1)
					{
						return reelIdsStartProtIndizes.First().Key;
					}
				}
				return null;
			}
			private set
			{
				return;
			}
		}

		/// <summary>
		/// Returns null rather than an empty array when no reel is loaded. The setter ignores its
		/// value like ReelId's.
		/// </summary>
		[DataMember]
		public string[] ReelIds
		{
			get
			{
				if (reelIdsStartProtIndizes != null)
				{
					if (reelIdsStartProtIndizes.Any())
					{
						return reelIdsStartProtIndizes.Keys.ToArray();
					}
				}
				return null;
			}
			private set
			{
				return;
			}
		}


		/// <summary>
		/// With no key, returns the lanes of section 0. With a reel id, returns the lanes of that
		/// reel's block start (FirstIndex). For a turned reel, that is the section that was loaded
		/// last.
		/// </summary>
		public Dictionary<string, LaneDefData> GetLanes(string reelIndKey = null)
		{
			if (reelIndKey == null)
			{
				if (allSubProtDescriptions != null)
				{
					if (allSubProtDescriptions.Length > 0)
					{
						if (allSubProtDescriptions[0] != null)
						{
							if (allSubProtDescriptions[0].LaneData != null)
							{
								return allSubProtDescriptions[0].LaneData.Lanes;
							}
						}
					}
				}
			}
			else
			{
				if (reelIdsStartProtIndizes != null)
				{
					if (reelIdsStartProtIndizes.ContainsKey(reelIndKey) && allSubProtDescriptions != null)
					{
						if (allSubProtDescriptions.Length > reelIdsStartProtIndizes[reelIndKey].FirstIndex)
						{
							if (allSubProtDescriptions[reelIdsStartProtIndizes[reelIndKey].FirstIndex] != null)
							{
								if (allSubProtDescriptions[reelIdsStartProtIndizes[reelIndKey].FirstIndex].LaneData != null)
								{
									return allSubProtDescriptions[reelIdsStartProtIndizes[reelIndKey].FirstIndex].LaneData.Lanes;
								}
							}
						}
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Read from section 0 only, with LtoR as the fallback when no section exists.
		/// </summary>
		public LateralDirectionType GetLaneDataEnumeration()
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					if (allSubProtDescriptions[0] != null)
					{
						return allSubProtDescriptions[0].LaneDataEnumeration;
					}
				}
			}
			return LateralDirectionType.LtoR;
		}


		public Format GetFormatInfo()
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					if (allSubProtDescriptions[0] != null)
					{
						return (allSubProtDescriptions[0].FormatInfo);
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Returns the class dictionary of the merged definition built by GetInspectionClassesDef.
		/// </summary>
		public Dictionary<string, InspectionDefClass> GetInspectionClasses()
		{
			InspectionDefectClassDefinition defects = GetInspectionClassesDef();
			if (defects != null)
			{
				return defects.AllDefClasses;
			}
			return null;
		}


		/// <summary>
		/// Starts from section 0's definition and calls ExtendWith with each later section's
		/// definition in array order. If section 0 has no definition, null is returned and the
		/// later sections are not consulted.
		/// </summary>
		public InspectionDefectClassDefinition GetInspectionClassesDef()
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					InspectionDefectClassDefinition retVal = allSubProtDescriptions[0].InspectionClassesDef;
					if (retVal != null)
					{
						for (int i = 1; i < allSubProtDescriptions.Length; i++)
						{
							retVal.ExtendWith(allSubProtDescriptions[i].InspectionClassesDef);
						}
					}
					return (retVal);
				}
			}
			return null;
		}


		/// <summary>
		/// True as soon as any section reports defect values; sections after it are not asked.
		/// </summary>
		public bool DefectValuesAvailable()
		{
			if (allSubProtDescriptions != null)
			{
				for (int i = 0; i < allSubProtDescriptions.Length; i += 1)
				{
					if (allSubProtDescriptions[i].DefectValuesAvailable())
					{
						return true;
					}
				}
			}
			return false;
		}


		/// <summary>
		/// Collects one value source per defect class from all sections, then asks the merged class
		/// definition for nbLevels thresholds per class. A zero or negative nbLevels, or an
		/// unrecognized mode, yields null.
		/// </summary>
		public DefectLevelClassData CalcDefectClassLevelsFromData(DefectLevelClassData.ThresholdDataMode mode, int nbLevels)
		{
			if (allSubProtDescriptions != null)
			{
				if ((allSubProtDescriptions.Length > 0) && (nbLevels > 0))
				{
					InspectionDefectClassDefinition defects = GetInspectionClassesDef();
					// A class reported by only one section keeps that section's sensitivity value.
					// When a second section reports the same class, its entry is set to Math.PI.
					if (mode == DefectLevelClassData.ThresholdDataMode.FromSensitivityValues)
					{
						Dictionary<string, double> sensVals = new Dictionary<string, double>();
						for (int i = 0; i < allSubProtDescriptions.Length; i += 1)
						{
							Dictionary<string, double> currDefVals = allSubProtDescriptions[i].GetClassSensValues();
							if (currDefVals != null)
							{
								foreach (KeyValuePair<string, double> currClass in currDefVals)
								{
									if (sensVals.ContainsKey(currClass.Key))
									{
										sensVals[currClass.Key] = Math.PI;
									}
									else
									{
										sensVals.Add(currClass.Key, currClass.Value);
									}
								}
							}
						}
						Dictionary<string, double[]> retVal = new Dictionary<string, double[]>();
						foreach (KeyValuePair<string, double> currClass in sensVals)
						{
							double[] currLevels = defects.DetermineLevels(currClass.Key, currClass.Value, nbLevels);
							retVal.Add(currClass.Key, currLevels);
						}
						return new DefectLevelClassData(retVal, DefectLevelClassData.ThresholdMode.SensitivityBased);
					}
					else if ((mode == DefectLevelClassData.ThresholdDataMode.FromDefectValuesByThresholdFromAll) ||
						(mode == DefectLevelClassData.ThresholdDataMode.FromDefectValuesByThresholdPerRecorder))
					{
						// Defect values of the same class from every section are concatenated into
						// one list before levels are determined. The flag passed to each section
						// tells it whether the all-data threshold mode is in use.
						Dictionary<string, List<double>> valsArr = new Dictionary<string, List<double>>();
						for (int i = 0; i < allSubProtDescriptions.Length; i += 1)
						{
							Dictionary<string, List<double>> currDefVals = allSubProtDescriptions[i].GetDefectEvalData(
								(mode == DefectLevelClassData.ThresholdDataMode.FromDefectValuesByThresholdFromAll));
							if (currDefVals != null)
							{
								foreach (KeyValuePair<string, List<double>> currClass in currDefVals)
								{
									if (valsArr.ContainsKey(currClass.Key))
									{
										valsArr[currClass.Key].AddRange(currClass.Value);
									}
									else
									{
										valsArr.Add(currClass.Key, currClass.Value);
									}
								}
							}
						}
						Dictionary<string, double[]> retVal = new Dictionary<string, double[]>();
						foreach (KeyValuePair<string, List<double>> currClass in valsArr)
						{
							double[] currLevels = defects.DetermineLevels(currClass.Key, currClass.Value, nbLevels);
							retVal.Add(currClass.Key, currLevels);
						}
						// The returned mode records which threshold variant produced the levels:
						// all-data or per-recorder.
						return new DefectLevelClassData(retVal, (mode == DefectLevelClassData.ThresholdDataMode.FromDefectValuesByThresholdFromAll)
							? DefectLevelClassData.ThresholdMode.DefValByFromAllThreshold : DefectLevelClassData.ThresholdMode.DefValByPerRModuleThreshold);
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Winder use areas are read from section 0 only.
		/// </summary>
		public UseAreasData GetWinderUseAreaDef()
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					if (allSubProtDescriptions[0] != null)
					{
						return (allSubProtDescriptions[0].WinderUseAreas);
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Adds the winder use area partition to every section; true when all sections took it.
		/// </summary>
		public bool AddWinderUseAreaDef(uint nbXParts, uint nbYParts)
		{
			if (allSubProtDescriptions == null || !allSubProtDescriptions.Any())
				return false;
			bool result = true;
			foreach (IndividualProtocolReelData section in allSubProtDescriptions)
				result = (section != null) && section.AddWinderUseAreaDef(nbXParts, nbYParts) && result;
			return result;
		}

		/// <summary>
		/// Same all-sections rule as the two-dimensional overload. The section call comes before
		/// the result operand, so a failure does not stop the remaining sections from being
		/// updated.
		/// </summary>
		public bool AddWinderUseAreaDef(uint nbYUses)
		{
			if (allSubProtDescriptions == null || !allSubProtDescriptions.Any())
				return false;
			bool result = true;
			foreach (IndividualProtocolReelData section in allSubProtDescriptions)
				result = (section != null) && section.AddWinderUseAreaDef(nbYUses) && result;
			return result;
		}


		/// <summary>
		/// Merges the reference image ids of all sections, dropping duplicates and keeping
		/// first-seen order. Returns an empty list rather than null when sections exist but none
		/// has ids.
		/// </summary>
		public List<string> GetAllRefImgIds()
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					List<string> retVal = new List<string>();
					for (int i = 0; i < allSubProtDescriptions.Length; i++)
					{
						if (allSubProtDescriptions[i] != null)
						{
							List<string> currRefIds = allSubProtDescriptions[i].GetAllRefImgIds();
							if (currRefIds != null)
							{
								if (currRefIds.Count > 0)
								{
									foreach (string refId in currRefIds)
									{
										if (!retVal.Contains(refId))
										{
											retVal.Add(refId);
										}
									}
								}
							}
						}
					}
					return retVal;
				}
			}
			return null;
		}


		/// <summary>
		/// Returns the first non-null id found, searching sections in array order.
		/// </summary>
		public string GetExemplaryReferenceImageId()
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					string retVal = null;
					for (int i = 0; i < allSubProtDescriptions.Length; i++)
					{
						if (allSubProtDescriptions[i] != null)
						{
							retVal = allSubProtDescriptions[i].GetExemplaryReferenceImageId();
							if (retVal != null)
							{
								return retVal;
							}
						}
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Searches sections in array order and returns the first match for refId.
		/// </summary>
		public ImageLocData GetReferenceImageData(string refId)
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					ImageLocData retVal = null;
					for (int i = 0; i < allSubProtDescriptions.Length; i++)
					{
						if (allSubProtDescriptions[i] != null)
						{
							retVal = allSubProtDescriptions[i].GetReferenceImageData(refId);
							if (retVal != null)
							{
								return retVal;
							}
						}
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Sums the section lengths, skipping null entries. InsertMacuArea uses this sum as its
		/// upper clamp for positions.
		/// </summary>
		public double GetReelLength()
		{
			double retVal = 0.0;
			if (allSubProtDescriptions != null)
			{
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					if (allSubProtDescriptions[i] != null)
					{
						retVal += allSubProtDescriptions[i].Length;
					}
				}
			}
			return retVal;
		}


		/// <summary>
		/// Taken from the last array entry. For a turned reel, that is the section that was loaded
		/// first.
		/// </summary>
		public double GetLastReelPos()
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					return allSubProtDescriptions[allSubProtDescriptions.Length - 1].LastReelPos;
				}
			}
			return 0.0;
		}


		/// <summary>
		/// With allChildCoords, merges every child coordinate dictionary. Otherwise, adds one entry
		/// per section keyed by its SubProtId. Dictionary.Add throws ArgumentException if two
		/// sections yield the same key.
		/// </summary>
		public Dictionary<string, XYCoords> SubProtCoords(bool allChildCoords)
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					Dictionary<string, XYCoords> retVal = new Dictionary<string, XYCoords>();
					for (int i = 0; i < allSubProtDescriptions.Length; i++)
					{
						if (allSubProtDescriptions[i] != null)
						{
							if (allChildCoords)
							{
								Dictionary<string, XYCoords> currSubProtCoords = allSubProtDescriptions[i].GetAllSubProtCoords();
								if (currSubProtCoords != null)
								{
									foreach (KeyValuePair<string, XYCoords> cElem in currSubProtCoords)
									{
										retVal.Add(cElem.Key, cElem.Value);
									}
								}
							}
							else
							{
								XYCoords currSubProtCoords = allSubProtDescriptions[i].GetSubProtCoords();
								if (currSubProtCoords != null)
								{
									retVal.Add(allSubProtDescriptions[i].SubProtId, currSubProtCoords);
								}
							}
						}
					}
					return retVal;
				}
			}
			return null;
		}


		/// <summary>
		/// Concatenates the status lists of all sections in array order.
		/// </summary>
		public List<InspectionStatusInfo> GetInspectionStatus()
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					List<InspectionStatusInfo> retVal = new List<InspectionStatusInfo>();
					for (int i = 0; i < allSubProtDescriptions.Length; i++)
					{
						if (allSubProtDescriptions[i] != null)
						{
							List<InspectionStatusInfo> currStatus = allSubProtDescriptions[i].GetInspectionStatus();
							if (currStatus != null)
							{
								if (currStatus.Count > 0)
								{
									retVal.AddRange(currStatus);
								}
							}
						}
					}
					return retVal;
				}
			}
			return null;
		}


		/// <summary>
		/// Passes the same level definition to every non-null section.
		/// </summary>
		public void CalcDefectLevelClassAssigns(DefectLevelClassData currDefectLevelClassDef)
		{
			if (allSubProtDescriptions != null)
			{
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					if (allSubProtDescriptions[i] != null)
					{
						allSubProtDescriptions[i].CalcDefectLevelClassAssigns(currDefectLevelClassDef);
					}
				}
			}
		}


		public void ChangeUser(string newOpName)
		{
			if (allSubProtDescriptions != null)
			{
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					if (allSubProtDescriptions[i] != null)
					{
						allSubProtDescriptions[i].ChangeUser(newOpName);
					}
				}
			}
		}


		public void SetLaneStatus(string laneId, UseAreaStatusData.LStatus newStatus)
		{
			if (allSubProtDescriptions != null)
			{
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					if (allSubProtDescriptions[i] != null)
					{
						allSubProtDescriptions[i].SetLaneStatus(laneId, newStatus);
					}
				}
			}
		}


		/// <summary>
		/// Merges per-lane defect areas. A lane seen in several sections gets their lists appended
		/// to the list that first introduced that lane.
		/// </summary>
		public Dictionary<string, List<DefectAreaData>> GetDefectAreasPerLane()
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					Dictionary<string, List<DefectAreaData>> retVal = new Dictionary<string, List<DefectAreaData>>();
					for (int i = 0; i < allSubProtDescriptions.Length; i++)
					{
						if (allSubProtDescriptions[i] != null)
						{
							Dictionary<string, List<DefectAreaData>> currDefects = allSubProtDescriptions[i].GetDefectAreaDataPerLane();
							if (currDefects != null)
							{
								if (currDefects.Count > 0)
								{
									foreach (KeyValuePair<string, List<DefectAreaData>> currL in currDefects)
									{
										if (retVal.ContainsKey(currL.Key))
										{
											retVal[currL.Key].AddRange(currL.Value);
										}
										else
										{
											retVal.Add(currL.Key, currL.Value);
										}
									}
								}
							}
						}
					}
					return retVal;
				}
			}
			return null;
		}


		/// <summary>
		/// Built the same way as GetInspectionClassesDef: section 0's definition extended by each
		/// later section's.
		/// </summary>
		public MarkersClassDefinition GetMarkerClassesDef()
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					MarkersClassDefinition retVal = allSubProtDescriptions[0].GetMarkerClassesDef();
					if (retVal != null)
					{
						for (int i = 1; i < allSubProtDescriptions.Length; i++)
						{
							retVal.ExtendWith(allSubProtDescriptions[i].GetMarkerClassesDef());
						}
					}
					return (retVal);
				}
			}
			return null;
		}


		/// <summary>
		/// Concatenates the markers of all sections in array order.
		/// </summary>
		public List<SyncMarkerData> GetMarkers()
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					List<SyncMarkerData> retVal = new List<SyncMarkerData>();
					for (int i = 0; i < allSubProtDescriptions.Length; i++)
					{
						if (allSubProtDescriptions[i] != null)
						{
							List<SyncMarkerData> currMarkers = allSubProtDescriptions[i].GetMarkers();
							if (currMarkers != null)
							{
								if (currMarkers.Count > 0)
								{
									retVal.AddRange(currMarkers);
								}
							}
						}
					}
					return retVal;
				}
			}
			return null;
		}


		/// <summary>
		/// Merges every section's defects into one dictionary. A key reported by two sections makes
		/// Dictionary.Add throw ArgumentException.
		/// </summary>
		public Dictionary<string, DefectGroupData> GetAllDefects(string id = null)
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					Dictionary<string, DefectGroupData> retVal = new Dictionary<string, DefectGroupData>();
					for (int i = 0; i < allSubProtDescriptions.Length; i++)
					{
						if (allSubProtDescriptions[i] != null)
						{
							Dictionary<string, DefectGroupData> currDefects = allSubProtDescriptions[i].GetAllDefects(id);
							if (currDefects != null)
							{
								if (currDefects.Count > 0)
								{
									foreach (KeyValuePair<string, DefectGroupData> currD in currDefects)
									{
										retVal.Add(currD.Key, currD.Value);
									}
								}
							}
						}
					}
					return retVal;
				}
			}
			return null;
		}


		/// <summary>
		/// Same merge as GetAllDefects, but using each section's lane filter. Duplicate keys across
		/// sections throw.
		/// </summary>
		public Dictionary<string, DefectGroupDataByUseArea> GetDefectsByLane(string laneId)
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					Dictionary<string, DefectGroupDataByUseArea> retVal = new Dictionary<string, DefectGroupDataByUseArea>();
					for (int i = 0; i < allSubProtDescriptions.Length; i++)
					{
						if (allSubProtDescriptions[i] != null)
						{
							Dictionary<string, DefectGroupDataByUseArea> currDefects = allSubProtDescriptions[i].DefectsFilter(laneId);
							if (currDefects != null)
							{
								if (currDefects.Count > 0)
								{
									foreach (KeyValuePair<string, DefectGroupDataByUseArea> currD in currDefects)
									{
										retVal.Add(currD.Key, currD.Value);
									}
								}
							}
						}
					}
					return retVal;
				}
			}
			return null;
		}


		/// <summary>
		/// Routes by the prefix of defId. The full combined id, not the local one, is then passed
		/// on to the section. An id matching no section throws through IndFromSevProtsKey when two
		/// or more sections are loaded.
		/// </summary>
		public bool DefectSetStatus(InspectionModules defModule, string defId, DefectData.DefectStatusType newStatus, string laneId)
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					int ind = IndFromSevProtsKey(defId);
					if (allSubProtDescriptions[ind] != null)
					{
						return allSubProtDescriptions[ind].SetDefectStatus(defModule, defId, newStatus, laneId);
					}
					return false;
				}
			}
			return false;
		}


		/// <summary>
		/// The owning section is chosen from groupId; defId, laneId and useAreaId are passed
		/// through unchanged.
		/// </summary>
		public bool DefectSetWinderStatus(string groupId, string defId, DefectData.DefectWinderStatusType newStatus, string laneId, string useAreaId)
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					int ind = IndFromSevProtsKey(groupId);
					if (allSubProtDescriptions[ind] != null)
					{
						return allSubProtDescriptions[ind].SetDefectWinderStatus(groupId, defId, newStatus, laneId,useAreaId);
					}
					return false;
				}
			}
			return false;
		}


		/// <summary>
		/// Each section's local area key is combined with that section's prefix. The returned keys
		/// are therefore distinct across sections and can later be routed back by DeleteMacuArea
		/// and MoveMacuArea.
		/// </summary>
		public Dictionary<string, MaculatureAreaData> Maculature(MaculatureAreaData.MacuStatus mStatus)
		{
			if (allSubProtDescriptions != null)
			{
				Dictionary<string, MaculatureAreaData> retVal = new Dictionary<string, MaculatureAreaData>();
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					if (allSubProtDescriptions[i] != null)
					{
						Dictionary<string, MaculatureAreaData> currMacuAreas = allSubProtDescriptions[i].Maculature(mStatus);
						if (currMacuAreas != null)
						{
							if (currMacuAreas.Count > 0)
							{
								foreach (string key in currMacuAreas.Keys)
								{
									retVal.Add(SeveralProtocolsKeyManagement.SevProtsKey(allSubProtIdPres[i],key), currMacuAreas[key]);
								}
							}
						}
					}
				}
				return retVal;
			}
			return null;
		}


		/// <summary>
		/// Both positions must fall in the same section; otherwise ReelDataException is thrown. The
		/// section then computes the format-adapted range into the out parameters.
		/// </summary>
		public bool GetPosAdaptedToFormat(double pos1, double pos2, ReelData.PosInFormatMode startPosInFormat,
			bool adaptToFormatLength, out double startPos, out double endPos)
		{
			startPos = endPos = 0.0;
			int ind1 = IndFromSevProtsPos(pos1);
			int ind2 = IndFromSevProtsPos(pos2);
			if ((ind1 != ind2) || (ind1 < 0) || (ind1 >= allSubProtDescriptions.Count()) ||
				(ind1 < 0) || (ind1 >= allSubProtDescriptions.Count()))
			{
				throw new ReelDataException("Computing an address inside format for a complete reel requires both parameters"
					+ " within the same sub-object. Parameters: (" + pos1 + ") - (" + pos2 + ").");
			}
			return (allSubProtDescriptions[ind1].GetPosAdaptedToFormat(pos1, pos2, startPosInFormat,
				adaptToFormatLength, out startPos, out endPos));
		}


		/// <summary>
		/// Starts from the owning section's CurrentPos value. It then adds, once per distinct start
		/// position, the gap (LastReelPos minus CurrentPos at that end) of every other section that
		/// starts before the owning section. Example: the position lies in a section starting at
		/// 100; another section runs 0–120 and reports CurrentPos(120) = 110. That adds 10, and the
		/// sum is rounded to an int.
		/// </summary>
		public int CutCorrectedPos(double pos)
		{
			int ind = IndFromSevProtsPos(pos);
			if (ind < 0 || ind >= allSubProtDescriptions.Count())
			{
				throw new ReelDataException("Reel is not valid for input position " + pos + ".");
			}

			double refPos = allSubProtDescriptions[ind].FirstReelPos;
			double retVal = allSubProtDescriptions[ind].CurrentPos(pos);

			List<double> allPos = new List<double>();
			List<double> allPosEnd = new List<double>();
			bool firstFrame = true;
			for (int i = 0; i < allSubProtDescriptions.Length; i += 1)
			{
				if (ind != i)
				{
					double currPos = allSubProtDescriptions[i].FirstReelPos;

					// Sections starting at or after the owning section's start contribute nothing.
					if (currPos < refPos)			// if start of later applied cut is BEFORE start of generating cut => special handling (two cases to consider)
					{
						double currPosEnd = allSubProtDescriptions[i].LastReelPos;
						// A section that starts before the owning one must still reach at least
						// its start, or the overlap assumption does not hold.
						if (currPosEnd < refPos)
						{
							throw new ReelDataException("Cutting interference indicates a wrong estimated transition position, condition is not expected.");
						}

						if (firstFrame || !allPos.Contains(currPos))
						{
							for (int j = 0; j < allPos.Count; j += 1)
							{
								// Every new interval must lie strictly before or strictly after
								// each recorded one, in both start and end. Sharing a start or
								// end, or nesting, throws.
								if (!(currPos < allPos[j] && currPosEnd < allPosEnd[j]) && !(currPos > allPos[j] && currPosEnd > allPosEnd[j]))
								{
									throw new ReelDataException("Cutting interference indicates a wrong estimated transition position, condition is not expected.");
								}
							}
							allPos.Add(currPos);
							allPosEnd.Add(currPosEnd);
							firstFrame = false;
							retVal += currPosEnd - allSubProtDescriptions[i].CurrentPos(currPosEnd);
						}
						else if (!firstFrame)
						{
							// A repeated start position is accepted only with the same end, and
							// its gap is not added a second time.
							if (allPosEnd[allPos.IndexOf(currPos)] != currPosEnd)
							{
								throw new ReelDataException("Cutting interference with concurrent start position cannot be expected.");
							}
						}
						// not need to consider start position of reel, since this should be take account in appropriate case: not expected here
					}
				}
			}

			return ((int)Math.Round(retVal));
		}


		public double ReelOffset()
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Any())
				{
					return (allSubProtDescriptions[0].ReelOffset());
				}
			}
			return 0.0;
		}


		/// <summary>
		/// Searches for a reel position whose cut-corrected value reaches start plus length.
		/// Example: start 0 and length 50; the correction at 50 is 45. The shift is 5, so pos
		/// becomes 55. If the correction there is 50, the loop stops. The Planned area then spans
		/// from section 0 up to the section containing the final pos.
		/// </summary>
		public bool InsertStartingCut(double length)
		{
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Any())
				{
					// Lengths at or below LargeFailEpsVal insert nothing and return false.
					if (length > ReadWriteCoords.LargeFailEpsVal)
					{
						double start = allSubProtDescriptions[0].FirstReelPos + allSubProtDescriptions[0].ReelOffset();

						double pos = start + length;
						double correction = CutCorrectedPos(pos);
						while (true)
						{
							double shift = start + length - correction;
							pos += shift;
							correction = CutCorrectedPos(pos);
							// The loop also ends once a computed shift is zero or negative,
							// meaning the correction already meets or exceeds the target.
							if ((shift <= 0.0) || (correction >= length + start - ReadWriteCoords.FailEpsVal))			// windup reel seems to continue to step if file end is reached
							{
								break;
							}
						}

						// corrected cut (consider macus, lanes and mode of starting pos within the page)
						int ind2 = IndFromSevProtsPos(pos);
						return InsertCut(0, ind2, MaculatureAreaData.MacuStatus.Planned, start, pos);
					}
				}
			}
			return false;
		}


		/// <summary>
		/// Clamps both positions to 0 through the summed section length and swaps them if they are
		/// reversed. For example, with a length of 200, (250, 10) becomes (10, 200) before the
		/// sections are looked up.
		/// </summary>
		public bool InsertMacuArea(MaculatureAreaData.MacuStatus mStatus, double pos1, double pos2)
		{
			if (allSubProtDescriptions == null)
			{
				return false;
			}

			double maximalReelPos = GetReelLength();
			if (pos1 < 0.0)
			{
				pos1 = 0.0;
			}
			if (pos1 > maximalReelPos)
			{
				pos1 = maximalReelPos;
			}
			if (pos2 < 0.0)
			{
				pos2 = 0.0;
			}
			if (pos2 > maximalReelPos)
			{
				pos2 = maximalReelPos;
			}
			// condtion pos2 < pos1 is precondition
			if (pos2 < pos1)
			{
				double helpVal = pos1; pos1 = pos2; pos2 = helpVal;
			}

			int ind1 = IndFromSevProtsPos(pos1);
			int ind2 = IndFromSevProtsPos(pos2);
			return (InsertCut(ind1, ind2, mStatus, pos1, pos2));
		}


		/// <summary>
		/// Returns false if either index is -1 or out of range. Within one section, the span must
		/// be at least LargeFailEpsVal. Across sections, the first gets pos1 to its end, each
		/// middle section is covered whole, and the last gets its start to pos2. The first failing
		/// section stops the loop, and areas already inserted in earlier sections stay in place.
		/// </summary>
		bool InsertCut(int pos1Ind, int pos2Ind, MaculatureAreaData.MacuStatus mStatus, double pos1, double pos2)
		{
			if ((pos1Ind < 0) || (pos1Ind >= allSubProtDescriptions.Count()) || (pos2Ind < 0) || (pos2Ind >= allSubProtDescriptions.Count()))
			{
				return false;
			}

			if (pos1Ind == pos2Ind)
			{
				if (pos2 - pos1 < ReadWriteCoords.LargeFailEpsVal)
				{
					return false;
				}
				if (!allSubProtDescriptions[pos1Ind].InsertMacuArea(mStatus, pos1, pos2))
				{
					return false;
				}
			}
			else
			{
				if (!allSubProtDescriptions[pos1Ind].InsertMacuArea(mStatus, pos1, allSubProtDescriptions[pos1Ind].LastReelPos))
				{
					return false;
				}
				for (int i = pos1Ind + 1; i < pos2Ind; i += 1)
				{
					if (!allSubProtDescriptions[i].InsertMacuArea(mStatus, allSubProtDescriptions[i].FirstReelPos, allSubProtDescriptions[i].LastReelPos))
					{
						return false;
					}
				}
				if (!allSubProtDescriptions[pos2Ind].InsertMacuArea(mStatus, allSubProtDescriptions[pos2Ind].FirstReelPos, pos2))
				{
					return false;
				}
			}
			return true;
		}


		/// <summary>
		/// Strips the section prefix from the combined key, so the section receives its own local
		/// area id.
		/// </summary>
		public bool DeleteMacuArea(string areaId)
		{
			int ind = IndFromSevProtsKey(areaId);
			if (allSubProtDescriptions != null)
			{
				if (ind > -1 && ind < allSubProtDescriptions.Length)
				{
					return allSubProtDescriptions[ind].DeleteMacuArea(SeveralProtocolsKeyManagement.LocalFromSevProtsKey(allSubProtIdPres[ind], areaId));
				}
			}
			return (false);
		}


		/// <summary>
		/// If both new positions lie in the area's own section, the section moves the area in
		/// place. Otherwise, the area is deleted and reinserted over the new range with its old
		/// status, and it may then span several sections and receive new keys. Executed areas are
		/// never moved across sections; that case returns false.
		/// </summary>
		public bool MoveMacuArea(string areaId, double pos1, double pos2)
		{
			int ind = IndFromSevProtsKey(areaId);
			int ind1 = IndFromSevProtsPos(pos1);
			int ind2 = IndFromSevProtsPos(pos2);
			if (allSubProtDescriptions != null)
			{
				if (ind > -1 && ind < allSubProtDescriptions.Length)
				{
					if ((ind1 > -1) && (ind1 == ind) && (ind2 > - 1) && (ind2 == ind))
					{
						return allSubProtDescriptions[ind].MoveMacuArea(SeveralProtocolsKeyManagement.LocalFromSevProtsKey(allSubProtIdPres[ind], areaId),
							pos1, pos2);
					}
					else
					{
						string localObjKey = SeveralProtocolsKeyManagement.LocalFromSevProtsKey(allSubProtIdPres[ind], areaId);
						MaculatureAreaData.MacuStatus mStatus = allSubProtDescriptions[ind].MaculatureStatus(localObjKey);
						if (mStatus != MaculatureAreaData.MacuStatus.Executed)
						{
							DeleteMacuArea(areaId);
							return (InsertMacuArea(mStatus, pos1, pos2));
						}
					}
				}
			}
			return (false);
		}


		/// <summary>
		/// Rebuilds all state from the given reels and chains section positions. Every section is
		/// started even if some fail, and the last non-initialized result is returned. A
		/// NotLoadedFunctionError from a section constructor returns immediately and leaves the
		/// arrays only partly filled.
		/// </summary>
		internal ReelData.ReturnMode LoadProtocolAndInit(ReelData.ApplicationMode appMode, string operatorName, AllProdProtocolDataAccess prodProtocolAccess,
			ReelProtocolIdAccess[] prot, double offset, ReelProtocolData.ProtocolDirectionWay directionMode, bool turnIfDirFixed, bool addTurnIfDirFromData,
			UseDescriptionSet currUsesLanes, out ReelData.Status status)
		{
			status = ReelData.Status.NoData;

			if ((prodProtocolAccess != null) && (prot != null))
			{
				if (prot.Any())
				{
					// determine total number of sections
					int entries = 0;
					// The array sizes come from the declared NbSections counts, so each reel must
					// provide that many Sections.
					foreach (ReelProtocolIdAccess protId in prot)
					{
						entries += protId.NbSections;
					}

					// initialisations before adding sections
					allSubProtDescriptions = new IndividualProtocolReelData[entries];
					allSubProtIdPres = new string[entries];
					nbEntries = 0;
					reelIdsStartProtIndizes = new Dictionary<string, ReelProtIndexData>();
					ReelData.ReturnMode retVal = ReelData.ReturnMode.LoadedInitialized;
					ReelData.ReturnMode currRes;

					// add sections
					foreach (ReelProtocolIdAccess reel in prot)
					{
						bool local1ReelDirection = false;
						List<IndividualProtocolReelData> subProts = new List<IndividualProtocolReelData>();

						for (int i = 0; i < reel.NbSections; i++)
						{
							string protId = reel.Sections[i].ProtocolId;
							string subProtId = reel.Sections[i].SubProtocolId;
							string subProtIdPre = SeveralProtocolsKeyManagement.GetSevProtsKeyPre(protId + subProtId);
							IndividualProtocolReelData newReel = new IndividualProtocolReelData(appMode, protId, prodProtocolAccess[protId],
								subProtId, directionMode, turnIfDirFixed, addTurnIfDirFromData, currUsesLanes, out status, out currRes);
							if (currRes == ReelData.ReturnMode.NotLoadedFunctionError)
							{
								return currRes;
							}
							if (i == 0)
							{
								// The first section fixes the reel's direction, and any later
								// section that disagrees aborts loading with ReelDataException.
								local1ReelDirection = newReel.TurnDirection;
							}
							else if (local1ReelDirection != newReel.TurnDirection)
							{
								throw new ReelDataException(@"Turning direction outside a single reel does not seem to be consistent: "
									+ subProtId + @" and " + protId + @", stop evaluation.");
							}

							// SEVERAL PROTOCOLS: changing 'allSubProtDescriptions' and 'allSubProtIdPres' if the local1ReelDirection correspond
							// to the global one in the downstream else branch
							if (local1ReelDirection)
							{
								// A turned reel is stored back to front within its own block.
								// Example: nbEntries 2 and three sections put i = 0, 1, 2 at
								// indices 4, 3, 2.
								allSubProtDescriptions[nbEntries + (reel.NbSections - 1) - (i)] = newReel;		// instead of "allProtDescriptions.Add(newReel)"
								allSubProtIdPres[nbEntries + (reel.NbSections - 1) - (i)] = subProtIdPre;		// instead of "allProtIdPres.Add(newReel)"
							}
							else
							{
								allSubProtDescriptions[nbEntries + i] = newReel;		// instead of "allProtDescriptions.Add(newReel)"
								allSubProtIdPres[nbEntries + i] = subProtIdPre;			// instead of "allProtIdPres.Add(newReel)"
							}
						}
						// SEVERAL PROTOCOLS: all elements of 'allSubProtDescriptions' reference the entries of the IndividualReelData
						// only if the local1ReelDirection correspond to the global one: local1ReelDirection == false
						// otherwise, the elements of 'reelIdsStartProtIndizes[sevReelsKey].Turn == true' and must be taken in reverse order.
						reelIdsStartProtIndizes.Add(reel.Id, new ReelProtIndexData(nbEntries, nbEntries + reel.NbSections - 1, local1ReelDirection));
						// Dictionary.Add makes a repeated reel id throw ArgumentException.
						nbEntries += reel.NbSections;
					}

					// SEVERAL PROTOCOLS: start with offset and apply completions of position data of each reel IndividualProtocolReelData
					// SEVERAL PROTOCOLS: start session must be call AFTER setting arrival and start positions
					double startCalcPosHere = offset;
					foreach (ReelProtIndexData reelIIs in reelIdsStartProtIndizes.Values)
					{
						// all reelISecsA entries are in the same direction
						startCalcPosHere = offset;
						for (int j = reelIIs.FirstIndex; j <= reelIIs.LastIndex; j += 1)
						{
							// Positions must be completed before StartSession. Each section starts
							// where the previous section of the same reel ended, in array order.
							allSubProtDescriptions[j].CompletePositioning(allSubProtIdPres[j], startCalcPosHere, 0.0);
							currRes = allSubProtDescriptions[j].StartSession(operatorName, out status);
							if (currRes != ReelData.ReturnMode.LoadedInitialized)
							{
								// don't break loop: we want all sections to be initialised
								retVal = currRes;
							}
							startCalcPosHere = allSubProtDescriptions[j].LastReelPos;
						}
					}
					return retVal;
				}
			}

			return ReelData.ReturnMode.NotLoadedFunctionError;
		}


		/// <summary>
		/// Measured on section 0 only, as an absolute distance, so the order of its first and
		/// first-valid positions does not matter.
		/// </summary>
		public double GetDistToFirstValidPos()
		{
			double retVal = 0.0;
			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					retVal = Math.Abs(allSubProtDescriptions[0].FirstReelPos - allSubProtDescriptions[0].FirstValidReelPos);
				}
			}
			return (retVal);
		}


		/// <summary>
		/// Returns OK without output when nothing is loaded. The first section that fails returns
		/// its result at once, and the loaded state is then kept so the call can be repeated.
		/// </summary>
		public ReelData.ReturnMode Save(out AllProdProtocolDataAccess protData)
		{
			protData = null;

			if (allSubProtDescriptions != null)
			{
				protData = new AllProdProtocolDataAccess();
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					ProdProtocolData subProtData;
					ReelData.ReturnMode saveResult = allSubProtDescriptions[i].Save(out subProtData);
					if ((saveResult == ReelData.ReturnMode.OK) && (subProtData != null))
					{
						protData.Add(allSubProtDescriptions[i].ProtFileId, subProtData);
					}
					else
					{
						return saveResult;
					}
				}

				// clear data
				allSubProtDescriptions = null;
				allSubProtIdPres = null;
				nbEntries = 0;
				reelIdsStartProtIndizes = null;
			}
			return ReelData.ReturnMode.OK;
		}


		/// <summary>
		/// Collects each section's data under its ProtFileId. On the first failure it returns false
		/// and keeps the loaded state.
		/// </summary>
		public bool CloseWithoutSave(out AllProdProtocolDataAccess protData)
		{
			protData = null;

			if (allSubProtDescriptions != null)
			{
				protData = new AllProdProtocolDataAccess();
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					ProdProtocolData subProtData;
					bool closeResult = allSubProtDescriptions[i].CloseWithoutSave(out subProtData);
					if ( closeResult && (subProtData != null) )
					{
						protData.Add(allSubProtDescriptions[i].ProtFileId, subProtData);
					}
					else
					{
						return closeResult;
					}
				}

				// clear data
				allSubProtDescriptions = null;
				allSubProtIdPres = null;
				nbEntries = 0;
				reelIdsStartProtIndizes = null;
			}
			return (true);
		}


		/// <summary>
		/// Succeeds only if every section returns true together with both data and length
		/// statistics. Only then are the merged results kept and the state cleared.
		/// </summary>
		public bool Close(ReelData.Status status, out AllProdProtocolDataAccess protData, out ReelLanesLengthStats lanesLensStats)
		{
			protData = null;
			lanesLensStats = null;

			if (allSubProtDescriptions != null)
			{
				protData = new AllProdProtocolDataAccess();
				lanesLensStats = new ReelLanesLengthStats();
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					ProdProtocolData subProtData;
					ReelLanesLengthStats subProtLensStat;
					bool allSuccess = allSubProtDescriptions[i].Close(status, out subProtData, out subProtLensStat);
					if (allSuccess && (subProtData != null) && (subProtLensStat != null) )
					{
						protData.Add(allSubProtDescriptions[i].ProtFileId, subProtData);
						lanesLensStats.Add(subProtLensStat);
					}
					else
					{
						return allSuccess;
					}
				}

				// clear data
				allSubProtDescriptions = null;
				allSubProtIdPres = null;
				nbEntries = 0;
				reelIdsStartProtIndizes = null;
			}
			return true;
		}


		/// <summary>
		/// Stops at the first section that refuses. Sections already cancelled stay cancelled, and
		/// this object keeps its state.
		/// </summary>
		public bool CancelClose()
		{
			if (allSubProtDescriptions != null)
			{
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					bool allSuccess = allSubProtDescriptions[i].CancelClose();
					if (!allSuccess)
					{
						return allSuccess;
					}
				}

				// clear data
				allSubProtDescriptions = null;
				allSubProtIdPres = null;
				nbEntries = 0;
				reelIdsStartProtIndizes = null;
			}
			return (true);
		}


		/// <summary>
		/// The position must lie inside the outer reel range widened by LargeFailEpsVal. It must
		/// also lie strictly inside the valid range narrowed by the same tolerance. Either failure
		/// returns false before any section is touched.
		/// </summary>
		public bool CreateSubProtocolsAtPos(List<string[]> cutElemDefs, List<string> customerReelIds, double pos,
			out List<ReelProtocolAccessAndId> prots)
		{
			prots = null;

			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Any())
				{
					double reelProtFirstPos = allSubProtDescriptions[0].FirstReelPos;
					double reelProtLastPos = allSubProtDescriptions[allSubProtDescriptions.Length - 1].LastReelPos;
					if ((pos < reelProtFirstPos - ReadWriteCoords.LargeFailEpsVal) || (pos > reelProtLastPos + ReadWriteCoords.LargeFailEpsVal))
					{
						return (false);
					}

					// PATCH: 'walk' into section where change occurs
					double reelProtFirstValidPos = allSubProtDescriptions[0].FirstValidReelPos;
					double reelProtLastValidPos = allSubProtDescriptions[allSubProtDescriptions.Length - 1].LastValidReelPos;
					if ((pos < reelProtFirstValidPos + ReadWriteCoords.LargeFailEpsVal) || (pos > reelProtLastValidPos - ReadWriteCoords.LargeFailEpsVal))
					{
						return (false);
					}

					return CreateSubProtocolsPatternAndPos(cutElemDefs, customerReelIds, pos, out prots);
				}
			}
			return (false);
		}


		public bool CreateSubProtocolsPattern(List<string[]> cutElemDefs, List<string> customerReelIds,
			out List<ReelProtocolAccessAndId> prots)
		{
			// A position past the reel end means the pattern is applied without a cut position:
			// every section lies before it.
			return CreateSubProtocolsPatternAndPos(cutElemDefs, customerReelIds, double.MaxValue, out prots);
		}


		/// <summary>
		/// Sorts sections relative to pos. Sections whose valid start is at or past pos go whole
		/// into the remainder list. A section containing pos is split: its pattern parts go into
		/// one list per part index, and its right part goes to the remainder. Sections ending
		/// before pos are cut fully along the pattern.
		/// </summary>
		bool CreateSubProtocolsPatternAndPos(List<string[]> cutElemDefs, List<string> customerReelIds, double pos, out List<ReelProtocolAccessAndId> prots)
		{
			prots = null;

			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Any())
				{
					ProtocolSectionDef ProtSectDef = null;
					List<ProtocolSectionDef>[] protPatternContent = null;
					List<ProtocolSectionDef> currProtMacusContent = null;

					double reelProtFirstPos = allSubProtDescriptions[0].FirstReelPos;                               // can reels start outside the reel?
					double reelProtLastPos = allSubProtDescriptions[allSubProtDescriptions.Length - 1].LastReelPos;

					if (pos < reelProtFirstPos - ReadWriteCoords.LargeFailEpsVal)									// just a patch, parameters should be adapted
					{
						return (false);
					}

					double reelProtFirstValidPos = allSubProtDescriptions[0].FirstValidReelPos;
					double reelProtLastValidPos = allSubProtDescriptions[allSubProtDescriptions.Length - 1].LastValidReelPos;
					if (pos < reelProtFirstValidPos + ReadWriteCoords.LargeFailEpsVal)
					{
						return (false);
					}

					// reverse pattern if reel turns (CreateSubProtocolsAtPos writes section in reel direction)
					if (allSubProtDescriptions[0].TurnDirection)
					{
						if (cutElemDefs != null)
						{
							if (cutElemDefs.Count > 1)
							{
								// The reversal is done in place, so the caller's own lists are
								// left reversed afterwards.
								cutElemDefs.Reverse();
							}
						}
						if (customerReelIds != null)
						{
							if (customerReelIds.Count > 1)
							{
								customerReelIds.Reverse();
							}
						}
					}

					// CASE 1: start-up protocols: pos is in first sub-protocol, but not at the start of the reel (left and 1st pattern cut pos?)
					for (int i = 0; i < allSubProtDescriptions.Length; i++)
					{
						// Tells whether this section's parts may be added to the per-index pattern
						// lists. It turns false when a section yields a different number of parts
						// than the first cut section did, and those parts are then dropped.
						bool savedElemAnteceedePattStart = true;
						if (pos <= allSubProtDescriptions[i].FirstValidReelPos + ReadWriteCoords.LargeFailEpsVal)			// first sub-protocol may cover the start of relevant pattern segment
						{
							ReelLanesLengthStats lengthsInFirstProt = allSubProtDescriptions[i].GetLanesLengthStatistics();
							SubProtAccessData currProtInfoPre = new SubProtAccessData(allSubProtDescriptions[i].SubProtId, lengthsInFirstProt,
								allSubProtDescriptions[i].GetSubProtCoords());
							ProtSectDef = new ProtocolSectionDef(allSubProtDescriptions[i].ProtFileId, allSubProtDescriptions[i].SubProtId, lengthsInFirstProt);

							savedElemAnteceedePattStart = true;
							if (currProtMacusContent == null)
							{
								currProtMacusContent = new List<ProtocolSectionDef>();
							}
							currProtMacusContent.Add(ProtSectDef);
						}																			// parts of left start-up protocol started by ProtSectDef
						else
						{
							if (pos > allSubProtDescriptions[i].FirstValidReelPos + ReadWriteCoords.LargeFailEpsVal)		// whole pos is in sub-protocol i
							{
								if (pos <= allSubProtDescriptions[i].LastValidReelPos - ReadWriteCoords.LargeFailEpsVal)
								{
									SubProtAccessData[] currSubProtParts;
									SubProtAccessData rightSubProtPart;
									if (allSubProtDescriptions[i].CreateSubProtocolsAtPos(allSubProtDescriptions[i].SubProtId, cutElemDefs,
										pos, out currSubProtParts, out rightSubProtPart))
									{
										savedElemAnteceedePattStart = true;
										if (currSubProtParts != null)
										{
											if (protPatternContent == null)
											{
												// The first section that produces parts fixes the
												// number of output reels of the pattern.
												protPatternContent = new List<ProtocolSectionDef>[currSubProtParts.Length];
												for (int j = 0; j < protPatternContent.Length; j += 1)
												{
													protPatternContent[j] = new List<ProtocolSectionDef>();
												}
											}
											else if (currSubProtParts.Count() != protPatternContent.Length)
											{
												savedElemAnteceedePattStart = false;
											}

											if (savedElemAnteceedePattStart)
											{
												for (int j = 0; j < currSubProtParts.Length; j += 1)
												{
													ProtSectDef = new ProtocolSectionDef(allSubProtDescriptions[i].ProtFileId, currSubProtParts[j].Id,
														currSubProtParts[j].LenStats);
													protPatternContent[j].Add(ProtSectDef);
												}
											}
										}
										
										if (rightSubProtPart != null)
										{
											ProtSectDef = new ProtocolSectionDef(allSubProtDescriptions[i].ProtFileId, rightSubProtPart.Id,
												rightSubProtPart.LenStats);
											if (currProtMacusContent == null)
											{
												currProtMacusContent = new List<ProtocolSectionDef>();
											}
											currProtMacusContent.Add(ProtSectDef);
										}
									}
									else
									{
										// A failed split is only logged to a file. The loop goes
										// on with the next section, and the result can still be
										// true.
										string fileName = @"CreateSubProts.txt";
										string message = @"Creating angled start protocols in CreateSubProtocolsPatternAndPos failed for sub-protocol "
											+ allSubProtDescriptions[i].SubProtId + @" at " + pos + ".";
										WriteProtocolLogs.WriteExceptionMessage(fileName, message);
									}
								}
							}

							// CASE 2: end-up protocols: pos is in last sub-protocol where cut element of the pattern is cut
							if (pos > allSubProtDescriptions[i].LastValidReelPos - ReadWriteCoords.LargeFailEpsVal)				// near reel end
							{
								SubProtAccessData[] currSubProtParts;
								// With pos at double.MaxValue, as CreateSubProtocolsPattern
								// passes, every section after the first valid start takes this
								// branch.
								if (allSubProtDescriptions[i].CreateSubProtocolsAlongPattern(allSubProtDescriptions[i].SubProtId,
									cutElemDefs, out currSubProtParts))
								{
									savedElemAnteceedePattStart = true;
									if (currSubProtParts != null)
									{
										if (protPatternContent == null)
										{
											protPatternContent = new List<ProtocolSectionDef>[currSubProtParts.Count()];
											for (int j = 0; j < protPatternContent.Length; j += 1)
											{
												protPatternContent[j] = new List<ProtocolSectionDef>();
											}
										}
										else if (currSubProtParts.Count() != protPatternContent.Length)
										{
											savedElemAnteceedePattStart = false;
										}

										if (savedElemAnteceedePattStart)
										{
											for (int j = 0; j < currSubProtParts.Length; j += 1)
											{
												ProtSectDef = new ProtocolSectionDef(allSubProtDescriptions[i].ProtFileId, currSubProtParts[j].Id,
													currSubProtParts[j].LenStats);
												protPatternContent[j].Add(ProtSectDef);
											}
										}
									}
								}
								else
								{
									string fileName = @"CreateSubProts.txt";
									string message = @"Creating angled start protocols in CreateSubProtocolsPatternAndPos failed for sub-protocol "
										+ allSubProtDescriptions[i].SubProtId + @" at " + pos + ".";
									WriteProtocolLogs.WriteExceptionMessage(fileName, message);
								}
							}
						}
					}

					// Output order: one entry per pattern part index, then, if present, one
					// remainder entry. A true result with prots still null means no section
					// produced anything.
					int protPatteneOutputsLen = 0;
					if (protPatternContent != null)
					{
						protPatteneOutputsLen = protPatternContent.Count();
					}
					if (currProtMacusContent != null)
					{
						protPatteneOutputsLen = protPatteneOutputsLen + 1;
					}

					if (protPatteneOutputsLen > 0)
					{
						prots = new List<ReelProtocolAccessAndId>();
						if (protPatternContent != null)
						{
							for (int i = 0; i < protPatternContent.Length; i += 1)
							{
								string custReelId;
								// Customer ids are assigned by part index; missing ids become
								// null, and extra ids are ignored.
								if (customerReelIds == null || i >= customerReelIds.Count)
								{
									custReelId = null;
								}
								else
								{
									custReelId = customerReelIds[i];
								}
								prots.Add(new ReelProtocolAccessAndId(custReelId, protPatternContent[i]));
							}
						}
						if (currProtMacusContent != null)
						{
							prots.Add(new ReelProtocolAccessAndId(null, currProtMacusContent));
						}
					}
					return (true);
				}
			}
			return (false);
		}										// bool CreateSubProtocolsPatternAndPos(...)


		/// <summary>
		/// Cuts at the start of the last array entry. The same bounds checks as
		/// CreateSubProtocolsAtPos apply, so a single section normally fails them and returns
		/// false.
		/// </summary>
		public bool CutBeforeLastSubProt(List<string[]> cutElemDefs,out double cutPos, out List<ReelProtocolAccessAndId> protAccess)

		{
			protAccess = null;
			cutPos = 0.0;

			if (allSubProtDescriptions != null)
			{
				if (allSubProtDescriptions.Length > 0)
				{
					cutPos = allSubProtDescriptions[allSubProtDescriptions.Length - 1].FirstReelPos;
					return (CreateSubProtocolsAtPos(cutElemDefs, null, cutPos, out protAccess));
				}
			}

			return (false);
		}


		/// <summary>
		/// Adds every section's non-null statistics to a new total. Returns null only when nothing
		/// is loaded.
		/// </summary>
		public ReelStatistics GetStatistics()
		{
			if (allSubProtDescriptions != null)
			{
				ReelStatistics result = new ReelStatistics();
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					ProtStatistics currStat = allSubProtDescriptions[i].GetStatistics();
					if (currStat != null)
					{
						result.Add(currStat);
					}
				}
				return result;
			}
			return null;
		}


		/// <summary>
		/// Concatenates the parameter ranges of all sections into one new collection.
		/// </summary>
		public InspectionParamGeometriesRanges GetInspectionParams()
		{
			if (allSubProtDescriptions != null)
			{
				InspectionParamGeometriesRanges result = new InspectionParamGeometriesRanges();
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					InspectionParamGeometriesRanges currIPs = allSubProtDescriptions[i].GetInspectionParams();
					if (currIPs != null)
					{
						result.AddRange(currIPs);
					}
				}
				return result;
			}
			return null;
		}


		/// <param name="bcOrder">order bar code</param>
		protected ReelDataReport GetReport(string id, string user, OrderData order, string refImgName, string bcOrder, 
			Dictionary<string,string> idCid,
            Dictionary<string, ProcessStepOp> lastSteps)
		{
			// idCid must be non-null. A reel without a mapping reports its own id as the customer
			// id.
			ReelDataReport retVal = null;
			if (allSubProtDescriptions != null)
			{
				if (reelIdsStartProtIndizes != null)
				{
					retVal = new ReelDataReport(id, user, order, refImgName);
					foreach (KeyValuePair<string, ReelProtIndexData> reelIIs in reelIdsStartProtIndizes)
					{
						if (reelIIs.Value != null)
						{
							string barCode = BarcodeIdGenerator.CompleteBarcodeWithReelId(bcOrder, reelIIs.Key);
							string cReelId = idCid.ContainsKey(reelIIs.Key)?  idCid[reelIIs.Key]:reelIIs.Key;
							ProcessStepOp lStep = null;
                            if (lastSteps != null)
                            {
                                if (lastSteps.ContainsKey(reelIIs.Key))
                                {
                                    lStep = lastSteps[reelIIs.Key];
                                }
                            }
							ReelReport rRes = new ReelReport(barCode, cReelId, lStep);
							// Sub-reports follow array order within the reel's block. For a turned
							// reel, that is the reverse of loading order.
							for (int j = reelIIs.Value.FirstIndex; j <= reelIIs.Value.LastIndex; j += 1)
							{
								SubProtReport sPRes = allSubProtDescriptions[j].GetReport();
								if (sPRes != null)
								{
									rRes.Add(sPRes);
								}
							}
							retVal.Add(rRes);
						}
					}
				}
			}
			return (retVal);			// return null (finished in failure)
		}


		/// <summary>
		/// Adds every section's non-null sample data to one new result.
		/// </summary>
		public SampleInspectionData GetSampleInspectionInfo()
		{
			if (allSubProtDescriptions != null)
			{
				SampleInspectionData result = new SampleInspectionData();
				for (int i = 0; i < allSubProtDescriptions.Length; i++)
				{
					SampleInspectionData currSample = allSubProtDescriptions[i].GetSampleInspectionData();
					if (currSample != null)
					{
						result.Add(currSample);
					}
				}
				return result;
			}
			return null;
		}
	}		// public class SeveralProtocolsData
}
