/*
 * Holds serializable defect data for reels. DefectLevelClassData keeps one threshold array per
 * defect class name, and DefectClassData.assignLevelClass uses those arrays to place a defect's
 * magnitude or single numeric value into a level class. DefectClassValData carries the raw string,
 * numeric and reference values. DefectEditData and DefectWinderData keep lists of entries derived
 * from DateTimeData, keyed by use area or use id, and resolve one status from them, falling back
 * to a default status when no entry matches. The thresholds have to be filled in before
 * assignLevelClass can give a level other than the "not classified" one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.Serialization;

namespace A
{
    class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// The string argument is accepted and nothing of it is stored.
        /// </summary>
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
namespace SyraTro.Reel
{
    /// <summary>
    /// Threshold table shared by all defect classes: every class name maps to an array of the same
    /// length n, which gives n + 1 level classes (0 to n), the last one also used for defects that
    /// can't be classified.
    /// </summary>
    [DataContract]
    public class DefectLevelClassData
    {
        /// <summary>
        /// Aliases share values with the members they name, so FIXED and MAGNITUDE are the same
        /// value as Magnitude; in assignLevelClass only this value reads the defect magnitude, and
        /// every other mode reads CurrentValue.
        /// </summary>
        public enum ThresholdMode
        {
            SensitivityValue,
            Magnitude,
            undef,
            DefValByFromAllThreshold, DefValByPerRModuleThreshold, Value,
            FIXED = Magnitude,
            SensitivityBased = SensitivityValue, MAGNITUDE = Magnitude
        }
        public enum ThresholdDataMode
        {
            DefectDataValues,
            DefectDataMagnitudes,
            Sensitivities,
            undef,
            FromDefectValuesByThresholdFromAll, FromDefectValuesByThresholdPerRecorder,
            /// <summary>
            /// Alias, so FromSensitivityValues and Sensitivities compare equal.
            /// </summary>
            FromSensitivityValues = Sensitivities
        };
        [DataMember]
        private UInt32 nbLevelClasses;
        [DataMember]
        private Dictionary<string, double[]> thresholds;
        [DataMember]
        private ThresholdMode thresMode;

        /// <summary>
        /// names[i] is paired with values[i]; both arrays must have the same count, or a
        /// ReelDataException is thrown. If either is null, nothing is set and the object stays
        /// empty.
        /// </summary>
        public DefectLevelClassData(string[] names, double[][] values, ThresholdMode tMode)
        {
            if (names != null)
            {
                if (values != null)
                {
                    // Count() on an array is the LINQ extension and returns its Length.
                    if (names.Count() == values.Count())
                    {
                        UInt16 arrIdx = 0;
                        UInt32 listLen = 0;
                        // first we calculate the required number of entries for the threshold values array the for
                        // each name create an array with this number of entries and
                        thresholds = new Dictionary<string, double[]>();
                        nbLevelClasses = 0;
                        double[] newVals;
                        foreach (string nm in names)
                        {
                            if (listLen == 0)
                            {
                                // The first array fixes the length that every later array must
                                // match.
                                listLen = (UInt16)values[arrIdx].Count();
                            }
                            else
                            {
                                if (listLen != (UInt16)values[arrIdx].Count())
                                {
                                    throw new ReelDataException("Error creating Level Class Data");
                                }
                            }
                            // The table keeps its own copy, so later changes to the caller's
                            // arrays don't reach it.
                            newVals = new double[listLen];
                            values[arrIdx++].CopyTo(newVals, 0);
                            // A duplicate name makes Dictionary.Add throw ArgumentException.
                            thresholds.Add(nm, newVals);
                        }
                        // For example three thresholds per class give four level classes: 0, 1 and
                        // 2 for the three bounds, and 3 for values past the last bound or defects
                        // without a threshold.
                        nbLevelClasses = listLen + 1;
                        thresMode = tMode;
                    }
                    else
                    {
                        throw new ReelDataException("Error creating Level Class Data");
                    }
                }
            }
        }
        /// <summary>
        /// Same rules as the array constructor, but names and arrays come as dictionary pairs; a
        /// null dictionary leaves the object empty.
        /// </summary>
        public DefectLevelClassData(Dictionary<string, double[]> values, ThresholdMode tMode)
        {
            if (values != null)
            {
                UInt32 listLen = 0;
                // first we calculate the required number of entries for the threshold values array the for
                // each name create an array with this number of entries and
                thresholds = new Dictionary<string, double[]>();
                nbLevelClasses = 0;
                double[] newVals;
                foreach (KeyValuePair<string, double[]> val in values)
                {
                    if (listLen == 0)
                    {
                        // values[val.Key] is the same array as val.Value; it is looked up again by
                        // key.
                        listLen = (UInt16)values[val.Key].Count();
                    }
                    else
                    {
                        if (listLen != (UInt16)values[val.Key].Count())
                        {
                            throw new ReelDataException("Error creating Level Class Data");
                        }
                    }
                    newVals = new double[listLen];
                    values[val.Key].CopyTo(newVals, 0);
                    thresholds.Add(val.Key, newVals);
                }
                // Takes the length checked in the loop, plus one for the level past the last
                // threshold.
                nbLevelClasses = listLen + 1;
                thresMode = tMode;
                
            }
        }
        /// <summary>
        /// DataContractSerializer needs a setter on a data member property; this one discards what
        /// it is given, so the state comes from the field.
        /// </summary>
        [DataMember]
        public ThresholdMode ThresMode { get {return thresMode;} private set {  }}
        [DataMember]
        public UInt32 NbLevelClasses { get { return nbLevelClasses; } private set {} }
        [DataMember]
        public string[] Keys 
        { 
            get 
            {
                if (thresholds != null)
                {
                    string[] ThresKeys = new string[thresholds.Count];
                    Int32 i = 0;
                    foreach (var key in thresholds.Keys)
                    {
                        ThresKeys[i++] = key;
                    }
                    return ThresKeys; 
                }
                return null;
            }
            private set{}
        }
        /// <summary>
        /// Merges another table's classes into this one. It returns false at the first name already
        /// present, and names merged before that one stay added. The arrays are stored without
        /// copying, so both tables share them. addValues and its table must not be null.
        /// </summary>
        public bool Add(DefectLevelClassData addValues)
        {
            double[] val;
            if (thresholds == null)
            {
                thresholds = new Dictionary<string, double[]>();
                // Only an empty table takes the level count from addValues; a filled table keeps
                // its own count and array lengths are not compared.
                nbLevelClasses = addValues.nbLevelClasses;
            }
            foreach (string key in addValues.thresholds.Keys)
            {
                if (thresholds.TryGetValue(key, out val))
                {
                    return false;
                }
                // val was set by the failed lookup above, so it is read again from addValues.
                addValues.thresholds.TryGetValue(key, out val);
                thresholds.Add(key, val); 
            }
            return true;
        }
        /// <summary>
        /// Adds one class and stores newValues as given, without copying it. Returns false if the
        /// name is already present.
        /// </summary>
        public bool Add(string newClass, double[] newValues)
        {
            if (thresholds == null)
            {
               thresholds = new Dictionary<string,double[]>();
               // The first class added to an empty table sets the level count; later classes are
               // not checked against it.
               nbLevelClasses = (UInt16)(newValues.Length + 1); // 1 has to be added, since computing not classified is not an addtional index level
            }
            else if (thresholds.ContainsKey(newClass))
            {
                return false;
            }
            thresholds.Add(newClass, newValues);
            return true;
        }
        /// <summary>
        /// Overwrites a class's thresholds in place. It returns false only when the table exists
        /// and the class is unknown; a null table or null values leave everything unchanged and
        /// still return true.
        /// </summary>
        public bool SetThresholds(string className, double[] values)
        {
            if (thresholds != null)
            {
                if (values != null)
                {
                    double[] thres;
                    if (thresholds.TryGetValue(className, out thres))
                    {
                        // CopyTo writes into the stored array, so values longer than it throw
                        // ArgumentException, and shorter values replace only the leading entries.
                        values.CopyTo(thresholds[className], 0);
                    }
                    else
                        return false;
                }
                
            }
            return true;
        }
        /// <summary>
        /// Returns a copy of the class's thresholds, or null when the class or the table is
        /// missing; assignLevelClass takes null as "not classified". A null className makes
        /// TryGetValue throw ArgumentNullException.
        /// </summary>
        public double[] Thresholds(string className)
        {
            double[] val = null;
            if (thresholds != null)
            {
                if (thresholds.TryGetValue(className, out val))
                {
                    double[] retVal = new double[val.Count()];
                    val.CopyTo(retVal, 0);
                    return retVal;
                }
            }
            return null; 
        }
    }

    /// <summary>
    /// Base value holder for a defect class: a string, a numeric array whose one-element form
    /// counts as the current value, and a reference value.
    /// </summary>
    [DataContract]
    public class DefectClassValData
    {
        [DataMember]
        protected string stringValue;
        [DataMember]
        protected double[] numericArrayValue;
        [DataMember]
        protected string referenceValue;
       
        public DefectClassValData()
        {
        }
        [DataMember]
        public bool NumericValueValid { get { if (numericArrayValue != null) return numericArrayValue.Length == 1;else return false; } private set { } }
        [DataMember]
        public double CurrentValue { get { if (numericArrayValue != null){if (numericArrayValue.Length == 1){ return numericArrayValue[0]; } }return double.MaxValue; } private set { } }
        [DataMember]
        public string StringValue { get { return stringValue; } private set { } }
        [DataMember]
        public bool NumericArrayValueValid { get { if (numericArrayValue != null) return (UInt16)numericArrayValue.Length > 0; else return false; } private set { } }
        [DataMember]
        public double[] NumericArrayValue { get { return numericArrayValue; } private set { } }
        [DataMember]
        public string ReferenceValue { get { return referenceValue; } private set { } }
        /// <summary>
        /// Fills this instance from src: the strings are taken over and the numeric array is copied
        /// element by element. A null or empty source array leaves this instance's array as it was.
        /// </summary>
        protected void copyTo(DefectClassValData src)
        {
            if (src != null)
            {
                stringValue = src.stringValue;
                if (src.numericArrayValue != null)
                {
                    if (src.numericArrayValue.Length > 0)
                    {
                        this.numericArrayValue = new double[src.numericArrayValue.Length];
                        for (int i = 0; i < src.numericArrayValue.Length; i++)
                        {
                            this.numericArrayValue[i] = src.numericArrayValue[i];
                        }
                    }
                }
                referenceValue = src.referenceValue;
            }
        }
    }
    /// <summary>
    /// One defect's class result: class name, magnitude, sensitivity set id, named feature values
    /// and the level class that assignLevelClass computes.
    /// </summary>
    [DataContract]
    public class DefectClassData : DefectClassValData
    {
        [DataMember]
        protected string className; 
        [DataMember]
        protected double magnitude;
        [DataMember]
        protected string sensitivitySetId;
        [DataMember]
        protected Dictionary<string, DefectClassValData> features;
        [DataMember]
        private string sensitivitySetName;
        [DataMember]
        private bool sensitivityNameToTranslate;
        [DataMember]
        private UInt16 levelClass;
        protected DefectClassData()
        {
            levelClass = 0;
        }
        [DataMember]
        public string ClassName { get { return className; } private set { } }
        [DataMember]
        public double Magnitude { get { return magnitude; } private set { } }
        [DataMember]
        public UInt16 LevelClass { get { return levelClass; } private set { } }
        [DataMember]
        public Dictionary<string, DefectClassValData> Features { get { return features; } private set { } }
        /// <summary>
        /// Returns the name resolved by assignSensitivitySet; both outputs keep their default
        /// values until that call has found a set.
        /// </summary>
        public string GetSensitivitySetName(out bool nameToTranslate)
        {
            nameToTranslate = sensitivityNameToTranslate;
            return sensitivitySetName;
        }
        /// <summary>
        /// The base version always throws ReelDataException, so report output is available only
        /// from types that override it.
        /// </summary>
        virtual internal ReportElement GetReportElem()
        {
            throw new ReelDataException("DefectClassData: invalid attempt to generate Report Element Data");
        }
        /// <summary>
        /// Resolves sensitivitySetId to a display name through the given sets; a null argument or
        /// an unknown id leaves the name and the translate flag unchanged.
        /// </summary>
        internal void assignSensitivitySet (InspectionSensitivitySets sensSets)
        {
            if (sensSets != null)
            {
                var sensSet = sensSets.GetSensSet(this.sensitivitySetId);
                if (sensSet != null)
                {
                    sensitivitySetName = sensSet.GetName(out sensitivityNameToTranslate);
                }
            }
        }
        /// <summary>
        /// Sets levelClass from the thresholds of this defect's class. It reads magnitude in
        /// Magnitude mode and CurrentValue in all other modes, then finds the first threshold the
        /// value meets. A null argument leaves levelClass unchanged.
        /// </summary>
        internal void assignLevelClass(DefectLevelClassData currLevelClassDef)
        {
            if (currLevelClassDef != null)
            {
                double[] thresholds = currLevelClassDef.Thresholds(this.ClassName);
                // first check if defect has an valid value to be classified
                if(thresholds == null)
                {
                    // Classes missing from the table get the extra last level, e.g. 4 when each
                    // class has three thresholds.
                    this.levelClass = (UInt16) currLevelClassDef.NbLevelClasses;
                    return;
                }
                // if the measured value is not within the expected levels, the loops end
                // at the maximum expected class
                this.levelClass = 0;
                double val;
                if (currLevelClassDef.ThresMode == DefectLevelClassData.ThresholdMode.Magnitude)
                {
                    val = this.magnitude;
                }
                else
                {
                    val = this.CurrentValue;
                }
                // If the first threshold is larger than the last, the thresholds are descending
                // and a level is reached when val >= bound; otherwise they are ascending and a
                // level is reached when val <= bound. An empty array skips both loops and gives
                // level 0.
                if (thresholds.Count() > 0 && thresholds[0] > thresholds[thresholds.Count() - 1])
                {
                    // Descending example {30, 20, 10}: val 25 fails 30 and meets 20, so the level
                    // is 1; val 5 meets no bound and ends at 3.
                    for (; this.levelClass < thresholds.Count(); this.levelClass++)
                    {
                        if (val >= thresholds[this.levelClass])
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // Ascending example {10, 20, 30}: val 15 fails 10 and meets 20, so the level
                    // is 1; val 35 passes all bounds and ends at 3.
                    for (; this.levelClass < thresholds.Count(); this.levelClass++)
                    {
                        if (val <= thresholds[this.levelClass])
                        {
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// One edit record of a defect: the status set for it and the use area it applies to; a null
    /// area id means the record is not bound to one area.
    /// </summary>
    [DataContract]
    public class DefectEditEntry : DateTimeData
    {
        [DataMember]
        protected DefectData.DefectStatusType defectStatus;
        [DataMember]
        protected string useAreaId;
        protected DefectEditEntry()
        {
            defectStatus = DefectData.DefectStatusType.creation;
            this.useAreaId = null;
        }
        /// <summary>
        /// Copy constructor; a null source gives status creation and no area id. The time data of
        /// the DateTimeData base is not copied here.
        /// </summary>
        internal DefectEditEntry(DefectEditEntry src)
        {
            defectStatus = DefectData.DefectStatusType.creation;
            this.useAreaId = null;
            if (src != null)
            {
                this.defectStatus = src.defectStatus;
                this.useAreaId = src.useAreaId;
            }
        }
        [DataMember]
        public DefectData.DefectStatusType DefectStatus { get { return this.defectStatus; } private set { } }
        [DataMember]
        public string UseAreaId { get { return this.useAreaId; } private set { } }
        /// <summary>
        /// Compares status and area id only (string equality by value); the time data of the base
        /// is ignored, and a null argument gives false.
        /// </summary>
        public bool IsEqualTo(DefectEditEntry cmp)
        {
            if (cmp != null)
            {
                if (this.defectStatus == cmp.defectStatus)
                {
                    if (this.useAreaId == cmp.useAreaId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Status assumed when no edit entry applies; GetStatus returns it as fallback.
        /// </summary>
        [DataMember]
        public static DefectData.DefectStatusType DefaultStatus { get { return DefectData.DefectStatusType.creation; } private set { } }
        /// <summary>
        /// The base version always throws ReelDataException.
        /// </summary>
        virtual internal ReportElement GetReportElem()
        {
            throw new ReelDataException("DefectClassData: invalid attempt to generate Report Element Data");
        }
    }
    /// <summary>
    /// Edit history of a defect, one or more entries that can each be bound to a use area.
    /// </summary>
    [DataContract]
    public class DefectEditData
    {
        [DataMember]
        protected List<DefectEditEntry> editInfo;

        protected DefectEditData()
        {
            editInfo = new List<DefectEditEntry>();
        }
        /// <summary>
        /// Builds a new entry for each source entry through the DefectEditEntry copy constructor;
        /// the source list must not be null when src is given.
        /// </summary>
        protected DefectEditData(DefectEditData src)
        {
            editInfo = new List<DefectEditEntry>();
            if (src != null)
            {
                foreach (DefectEditEntry entry in src.editInfo)
                {
                    this.editInfo.Add(new DefectEditEntry(entry));
                }
            }
        }
        /// <summary>
        /// With a null or empty area id and exactly one entry, that entry is returned whatever its
        /// own area. Otherwise the first entry with an equal area id is returned, so a null id
        /// matches only entries whose id is null. Gives null if nothing matches.
        /// </summary>
        public DefectEditEntry getDefectEditData(string useAreaId)
        {
            if (editInfo != null)
            {
                if (useAreaId == null || useAreaId == "")
                {
                    if (editInfo.Count == 1)
                    {
                        return editInfo.First();
                    }
                }
                foreach (DefectEditEntry entry in editInfo)
                {
                    if (entry.UseAreaId == useAreaId)
                    {
                        return entry;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Appends without checking for duplicates; only a null entry is refused, with false.
        /// </summary>
        internal bool Add(DefectEditEntry newEntry)
        {
            if (editInfo == null)
            {
                editInfo = new List<DefectEditEntry>();
            }
            if (newEntry != null)
            {
                editInfo.Add(newEntry);
                return true;
            }
            return false;
        }
        internal void Clear()
        {
            if (editInfo != null)
            {
                editInfo.Clear();
            }
        }
        /// <summary>
        /// True if an entry with the same status and area id exists, using
        /// DefectEditEntry.IsEqualTo.
        /// </summary>
        protected bool IsAlreadyIn(DefectEditEntry toTest)
        {
            if (editInfo != null)
            {
                foreach (DefectEditEntry entry in editInfo)
                {
                    if (entry.IsEqualTo(toTest))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// An entry applies when it has no area id (null or "") or when the request is null. The
        /// last applying entry in list order sets status, so a later entry overrides an earlier
        /// one. An empty string as request does not match every entry the way null does; it matches
        /// only entries without an area.
        /// </summary>
        public bool HasEditStatusEntry(string useAreaId, out DefectData.DefectStatusType status)
        {
            status = DefectData.DefectStatusType.creation;
            if (this.editInfo == null || this.editInfo.Count < 1)
            {
                return false;
            }
            DefectEditEntry localEntry = null;
            foreach (var entry in editInfo)
            {
                if (entry.UseAreaId == null || entry.UseAreaId == "" || useAreaId == null || entry.UseAreaId == useAreaId)
                {
                    status = entry.DefectStatus;
                    localEntry = entry;
                }
            }
            return (localEntry != null);
        }
        /// <summary>
        /// Falls back to creation when no entry applies.
        /// </summary>
        public DefectData.DefectStatusType GetStatus(string useAreaId)
        {
            DefectData.DefectStatusType status;
            var found = HasEditStatusEntry(useAreaId, out status);
            if (!found)
            {
                status = DefectEditEntry.DefaultStatus;
            }
            return status;
        }
        /// <summary>
        /// The base version always throws ReelDataException.
        /// </summary>
        virtual internal List<ReportElement> GetReportElems()
        {
            throw new ReelDataException("DefectClassData: invalid attempt to generate Report Element Data");
        }
    }
    /// <summary>
    /// One winder record of a defect: winder status, the use ids it applies to and an optional
    /// final position.
    /// </summary>
    [DataContract]
    public class DefectWinderEntry : DateTimeData
    {
        [DataMember]
        protected DefectData.DefectWinderStatusType defectWinderStatus;
        [DataMember]
        protected List<string> useIds;
        [DataMember]
        protected AbsPositionLengthUnit finalPos;
        protected DefectWinderEntry()
        {
            defectWinderStatus = DefectData.DefectWinderStatusType.retained;
            useIds = new List<string>();
            this.finalPos = null;
        }
        /// <summary>
        /// Copy constructor; the useIds list and the finalPos object are shared with src, not
        /// duplicated. A null source gives status retained and leaves both null.
        /// </summary>
        internal DefectWinderEntry(DefectWinderEntry src)
        {
            defectWinderStatus = DefectData.DefectWinderStatusType.retained;
            if (src != null)
            {
                this.defectWinderStatus = src.defectWinderStatus;
                this.useIds = src.useIds;
                this.finalPos = src.finalPos;
            }
        }
        [DataMember]
        public DefectData.DefectWinderStatusType DefectWinderStatus { get { return this.defectWinderStatus; } private set { } }
        [DataMember]
        public List<string> UseIds { get { return this.useIds; } private set { } }
        /// <summary>
        /// Absolute position of finalPos, or double.MinValue when no position is set.
        /// </summary>
        [DataMember]
        public double FinalPos { get { if (finalPos != null) return finalPos.AbsPos; return double.MinValue; } private set { } }
        /// <summary>
        /// Recomputes the final position against the given cut positions; without a position
        /// nothing happens.
        /// </summary>
        internal void UpdateAbsPosition(CutPositions cutPosList)
        {
            if (finalPos != null)
            {
                finalPos.ReCalcAbsPosCoordinates(cutPosList);
            }
        }
        internal void CompleteAbsPositions(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            if (finalPos != null)
            {
                finalPos.CompleteAbsPosCoordinates(posAccess, cutPosList);
            }
        }
        /// <summary>
        /// Equal when the statuses match, both id lists are non-null, their counts are equal and
        /// every id of this entry is in cmp, in any order.
        /// </summary>
        internal bool IsEqualTo(DefectWinderEntry cmp)
        {
            if (cmp != null)
            {
                if (this.defectWinderStatus == cmp.defectWinderStatus)
                {
                    if (useIds != null && cmp.useIds != null)
                    {
                        if (this.useIds.Count == cmp.useIds.Count)
                        {
                            foreach (var itm in useIds)
                            {
                                if (!cmp.useIds.Contains(itm))
                                {
                                    return false;
                                }
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Status assumed when no winder entry applies; GetStatus returns it as fallback.
        /// </summary>
        [DataMember]
        public static DefectData.DefectWinderStatusType DefaultStatus { get { return DefectData.DefectWinderStatusType.retained; } private set { } }
        /// <summary>
        /// The base version always throws ReelDataException.
        /// </summary>
        virtual internal ReportElement GetReportElem()
        {
            throw new ReelDataException("DefectClassData: invalid attempt to generate Report Element Data");
        }
    }
    /// <summary>
    /// Winder history of a defect; positions of all entries are kept up to date through
    /// UpdateAbsPositions and CompleteAbsPositions.
    /// </summary>
    [DataContract]
    public class DefectWinderData
    {
        [DataMember]
        protected List<DefectWinderEntry> winderInfo;
        protected DefectWinderData()
        {
            winderInfo = new List<DefectWinderEntry>();
        }
        /// <summary>
        /// Builds a new entry per source entry; because that copy constructor shares id lists and
        /// positions, the new history shares them with src.
        /// </summary>
        internal DefectWinderData(DefectWinderData src)
        {
            winderInfo = new List<DefectWinderEntry>();
            if (src != null)
            {
                foreach (DefectWinderEntry entry in src.winderInfo)
                {
                    this.winderInfo.Add(new DefectWinderEntry(entry));
                }
            }
        }
        /// <summary>
        /// Appends the entry as given, including null, and always returns true.
        /// </summary>
        internal bool Add (DefectWinderEntry newEntry)
        {
            if (winderInfo == null)
            {
                winderInfo = new List<DefectWinderEntry>();
            }
            this.winderInfo.Add(newEntry);
            return true;
        }
        internal void Clear()
        {
            if (winderInfo != null)
            {
                winderInfo.Clear();
            }
        }
        /// <summary>
        /// Passes the cut positions to each entry, which recalculates its final position if it has
        /// one.
        /// </summary>
        internal void UpdateAbsPositions(CutPositions cutPosList)
        {
            if (winderInfo != null)
            {
                if (winderInfo.Any())
                {
                    foreach (var entry in winderInfo)
                    {
                        entry.UpdateAbsPosition(cutPosList);
                    }
                }
            }
        }
        /// <summary>
        /// Lets each entry complete its final position from the position access data and the cut
        /// positions.
        /// </summary>
        internal void CompleteAbsPositions(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            if (winderInfo != null)
            {
                if (winderInfo.Any())
                {
                    foreach (var entry in winderInfo)
                    {
                        entry.CompleteAbsPositions(posAccess, cutPosList);
                    }
                }
            }
        }
        /// <summary>
        /// An entry applies when it has no use ids, when the request is null or "", or when its ids
        /// contain the request. Of the applying entries, a later one replaces the kept one when
        /// NewerOrAtTimeThan reports true, so list order alone doesn't decide as it does for edit
        /// entries.
        /// </summary>
        private bool HasWinderStatusEntry(string useId, out DefectData.DefectWinderStatusType status)
        {
            status = DefectData.DefectWinderStatusType.retained;
            if (this.winderInfo == null || this.winderInfo.Count < 1)
            {
                return false;
            }
            DefectWinderEntry localEntry = null;
            foreach (var entry in winderInfo)
            {
                if (entry.UseIds == null || !entry.UseIds.Any() || useId == null || useId == "" || entry.UseIds.Contains(useId))
                {
                    if (localEntry == null || entry.NewerOrAtTimeThan(localEntry))
                    {
                        status = entry.DefectWinderStatus;
                        localEntry = entry;
                    }
                }
            }
            return (localEntry != null);
        }
        /// <summary>
        /// Falls back to retained when no winder entry applies.
        /// </summary>
        internal DefectData.DefectWinderStatusType GetStatus(string useId)
        {
            DefectData.DefectWinderStatusType status;
            var found = HasWinderStatusEntry(useId, out status);
            if (!found)
            {
                status = DefectWinderEntry.DefaultStatus;
            }
            return status;
        }
        /// <summary>
        /// The base version always throws ReelDataException.
        /// </summary>
        virtual internal List<ReportElement> GetReportElems()
        {
            throw new ReelDataException("DefectClassData: invalid attempt to generate Report Element Data");
        }
    }
    /// <summary>
    /// Plain pair of an edit status and a winder status; public fields, serialized directly.
    /// </summary>
    [DataContract]
    public class PairOfDefectStatus
    {
        [DataMember]
        public DefectData.DefectStatusType status;
        [DataMember]
        public DefectData.DefectWinderStatusType winderStatus;

        /// <summary>
        /// Default pair: creation for the status, undef for the winder status. This differs from
        /// DefectWinderEntry.DefaultStatus, which is retained.
        /// </summary>
        public PairOfDefectStatus()
        {
            status = DefectData.DefectStatusType.creation;
            winderStatus = DefectData.DefectWinderStatusType.undef;
        }
        public PairOfDefectStatus(DefectData.DefectStatusType newStatus, DefectData.DefectWinderStatusType newWinderStatus)
        {
            status = newStatus;
            winderStatus = newWinderStatus;
        }
    }
}
