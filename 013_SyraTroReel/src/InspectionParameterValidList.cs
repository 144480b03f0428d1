/*
 * Keeps ranges over which a set of inspection parameter values is valid, and derives clipped and
 * summarised views of them. InspectionSensitivityValidRange stores, over a RangeFormatDateTimePos,
 * per-class InspectionParamValues built through its copy constructor, plus a comma-joined list of
 * changed class names. InspectionSensitivityValidList holds these ranges in order, assigns change
 * lists to them, completes each from its follower and finds extreme thresholds.
 * InspectionParameterValidList clips such a list to one range and tags each piece with geometry
 * changes, and InspectionSensitivityValueEntry holds one named parameter's values, ordered by
 * occurrence through FormatDateTimeData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SyraTro.Logging;



namespace SyraTro.Reel
{
    [DataContract]
    public class InspectionParameterValidRange : InspectionSensitivityValidRange
    {
        [DataMember]
        private InspectionParamGeometryChanges change;

        #region constructors
        /// <summary>
        /// paramChanges is passed to the base as the comma-joined changed class names; changing is
        /// kept as given, not copied.
        /// </summary>
        internal InspectionParameterValidRange(Dictionary<string, InspectionParamValues> values, string paramChanges, RangeFormatDateTimePos newRange, InspectionParamGeometryChanges changing)
            :base(values, paramChanges, newRange)
        {
            change = changing;
        }
        #endregion constructors

        #region internal

        [DataMember]
        internal InspectionParamGeometryChanges Change { get { return change; } private set { } }
        #endregion internal
    }

    [DataContract]
    public class InspectionSensitivityValidRange : RangeFormatDateTimePos
    {
        [DataMember]
        private Dictionary<string, InspectionParamValues> values;

        [DataMember]
        private string changedValClass;

        #region constructors
        protected InspectionSensitivityValidRange()
            : base()
        {
            changedValClass = "";
        }

        /// <summary>
        /// values stays null when newValues is null; otherwise each entry is stored as a new
        /// InspectionParamValues built from the given one.
        /// </summary>
        internal InspectionSensitivityValidRange(Dictionary<string, InspectionParamValues> newValues, RangeFormatDateTimePos range)
            : base(range)
        {
            if (newValues != null)
            {
                values = new Dictionary<string, InspectionParamValues>();
                foreach (var kvp in newValues)
                {
                    values.Add(kvp.Key, new InspectionParamValues(kvp.Value));
                }
            }
            changedValClass = "";
        }


        internal InspectionSensitivityValidRange(Dictionary<string, InspectionParamValues> newValues, string changingClasses, RangeFormatDateTimePos range)
            : base(range)
        {
            if (newValues != null)
            {
                values = new Dictionary<string, InspectionParamValues>();
                foreach (var kvp in newValues)
                {
                    values.Add(kvp.Key, new InspectionParamValues(kvp.Value));
                }
            }
            changedValClass = changingClasses;
        }
        #endregion constructors
        #region internal
        /// <summary>
        /// Stores a new InspectionParamValues built from newValues under classKey, replacing any
        /// existing entry instead of keeping the caller's object.
        /// </summary>
        internal void UpdateValues(string classKey, InspectionParamValues newValues)
        {
            if (values.ContainsKey(classKey))
            {
                values[classKey] = new InspectionParamValues(newValues);
            }
            else
            {
                values.Add(classKey, new InspectionParamValues(newValues));
            }
        }

        /// <summary>
        /// Joins the names with commas, e.g. ["A","B","C"] gives "A,B,C". A null or empty list sets
        /// an empty string, overwriting any earlier value.
        /// </summary>
        internal void InsertChangingClassData(List<string> changesList)
        {
            string changes ="";
            if (changesList != null)
            {
                if (changesList.Any())
                {
                    changes = changesList[0];
                    for (int i = 1; i < changesList.Count; i++)
                    {
                        changes = changes + "," + changesList[i];
                    }
                }
            }
            changedValClass = changes;
        }
        #endregion internal

        #region properties

        [DataMember]
        public Dictionary<string, InspectionParamValues> Values { get { return values; } private set { } }

        [DataMember]
        public string ChangingValClass { get { return changedValClass; } private set { } }

        #endregion properties


        #region internal
        internal virtual List<ReportElement> GetReportElems()
        {
            throw new ReelDataException("no data available");
        }
        #endregion internal

    }

    [DataContract]
    class InspectionParameterValidList
    {
        #region attributes
        [DataMember]
        private List<InspectionParameterValidRange> paramValidList;
        #endregion attributes

        #region constructors
        internal InspectionParameterValidList()
        {
            paramValidList = new List<InspectionParameterValidRange>();
        }

        /// <summary>
        /// Clips each source range to range, keeping only the pieces that overlap it. isStart is
        /// true only for the first source range, whether or not that range overlaps. A piece that
        /// begins where its source range begins gets reset for the first source range and start for
        /// later ones, and a piece that begins where range begins also receives rangeChange. The
        /// changed class names are kept only when the collected changes contain a parameter change;
        /// otherwise null is passed.
        /// </summary>
        internal InspectionParameterValidList(RangeFormatDateTimePos range, InspectionParamGeometryChanges rangeChange, InspectionSensitivityValidList src) : this()
        {
            if (src != null)
            {
                if (src.ParamValidList != null)
                {
                    if (src.ParamValidList.Count > 0)
                    {
                        bool hyphen;
                        bool isAfter;

                        bool isStart = true;
                        InspectionParamGeometryChanges newChange = null;
                        foreach (var srcRange in src.ParamValidList)
                        {
                            RangeFormatDateTimePos intersection = range.Intersect(srcRange, out hyphen, out isAfter);

                            if (intersection != null)
                            {
                                newChange = new InspectionParamGeometryChanges();
                                if (intersection.StartsWith(srcRange))
                                {
                                    newChange.Add(isStart ? InspectionParams.ParamGeometryChange.reset : InspectionParams.ParamGeometryChange.start);
                                }
                                if (intersection.StartsWith(range))
                                {
                                    newChange.AddRange(rangeChange);
                                }

                                if (newChange.ContainsParameterChange())
                                {
                                    paramValidList.Add(new InspectionParameterValidRange(srcRange.Values, srcRange.ChangingValClass, intersection, newChange));
                                }
                                else
                                {
                                    paramValidList.Add(new InspectionParameterValidRange(srcRange.Values, null, intersection, newChange));
                                }

                            }
                            isStart = false;
                        }
                    }
                }


            }
        }





        #endregion constructors

        #region properties
        [DataMember]
        internal List<InspectionParameterValidRange> ParamValidList { get { return paramValidList; } private set { } }
        #endregion properties
    }

    [DataContract]
    public class InspectionSensitivityValueEntry : FormatDateTimeData
    {
        [DataMember]
        protected InspectionParamJustValues values;

        [DataMember]
        protected string paramName;


        #region constructors
        public InspectionSensitivityValueEntry()
            : base()
        {
        }


        #endregion constructors
        #region internal

        /// <summary>
        /// Delegates to the base occurrence comparison, so value entries sort like any
        /// FormatDateTimeData.
        /// </summary>
        internal static int CompareValueEntriesByOccurence(InspectionSensitivityValueEntry x, InspectionSensitivityValueEntry y)
        {
            return FormatDateTimeData.CompareByOccurence(x, y);
        }
        #endregion internal
        #region properties
        [DataMember]
        internal InspectionParamJustValues Values { get { return values; } private set { } }

        [DataMember]
        internal string ParamName { get { return paramName; } private set { } }
        #endregion properties
    }

    [DataContract]
    public class InspectionSensitivityValidList
    {
        #region attributes
        [DataMember]
        protected List<InspectionSensitivityValidRange> paramValidList;

        [DataMember]
        protected List<List<string>> changesList;

        #endregion attributes


        #region constructors
        protected InspectionSensitivityValidList()
            : base()
        {
            paramValidList = new List<InspectionSensitivityValidRange>();
        }

         #endregion constructors

        #region properties
        [DataMember]
        internal List<InspectionSensitivityValidRange> ParamValidList { get { return paramValidList; } private set { } }
        #endregion properties



        #region internal

        /// <summary>
        /// Forwards the cut positions to every range; a null list does nothing.
        /// </summary>
        internal void UpdateAbsPositions(CutPositions cutPosList)
        {
            if (paramValidList != null)
            {
                foreach (var range in paramValidList)
                {
                    range.UpdateAbsPositions(cutPosList);
                }
            }
        }

        /// <summary>
        /// Runs only with a non-null posAccess and a positive reel length; otherwise an existing
        /// list is cleared. Each range is first given its change list, then the previous range is
        /// completed from it, and the last range is completed with null. In turn direction mode the
        /// lookup starts one entry later and wraps once to entry 0. Example: three change lists and
        /// four ranges give lists 1, 2, 0 and then none. Ranges that get no list keep their current
        /// ChangingValClass.
        /// </summary>
        public void CompleteAndCalcAbsPosition(ReelProtocolPositionAccessData posAccess, CutPositions cutPosList)
        {
            if (paramValidList != null && posAccess != null && posAccess.ReelLengthAllFormats > 0.0)
            {
                InspectionSensitivityValidRange prev = null;

                int ind;
                if (!posAccess.TurnDirectionMode)
                    ind = 0;
                else
                    ind = 1;
                foreach (var current in paramValidList)
                {
                    if (changesList != null)
                    {
                        List<string> changes = null;
                        if (ind < changesList.Count)
                        {
                            changes = changesList[ind];
                        }
                        else if (posAccess.TurnDirectionMode)
                        {
                            if (changesList.Any())
                            {
                                if (ind == changesList.Count)
                                {
                                    changes = changesList[0];
                                }
                            }
                        }
                        ind++;

                        if (changes != null)
                        {
                            current.InsertChangingClassData(changes);
                        }
                    }
                    if (prev != null)
                    {
                        prev.CompleteFromFollowerCalcAbsPositions(current, posAccess, cutPosList);
                    }
                    prev = current;
                }
                if (prev != null)
                {
                    prev.CompleteFromFollowerCalcAbsPositions(null, posAccess, cutPosList);
                }
            }
            else if (paramValidList != null)
            {
                paramValidList.Clear();
            }
        }

        /// <summary>
        /// Scans every range that has a value under id and tracks the minimum and maximum of
        /// ErrorVal and of WarnVal separately, so an error and a warning threshold may come from
        /// different ranges. Example: ErrorVal 2 and 6, WarnVal 1 and 4 give most sensitive 2/1 and
        /// least 6/4 for non-negative orientation, and the reverse for negative. With no match it
        /// returns false and all outputs stay NaN.
        /// </summary>
        public bool getMinMaxVal(string id, InspectionValueDefClass.ValueOrientation orient, out double mostSensVal, out double mostSensWarnThres, out double leastSensVal, out double leastSensWarnThres)
        {
            mostSensVal = mostSensWarnThres = leastSensVal = leastSensWarnThres = double.NaN;
            bool success = false;

            if (paramValidList != null)
            {
                // The extreme start values make the first matching range set all four trackers.
                double worstVal = double.MaxValue, worstWarn = double.MaxValue;
                double bestVal = double.MinValue, bestWarn = double.MinValue;

                foreach (var range in paramValidList)
                {
                    if (range.Values != null)
                    {
                        InspectionParamValues val;
                        if (range.Values.TryGetValue(id, out val))
                        {
                            worstVal = Math.Min(worstVal, val.ErrorVal);
                            worstWarn = Math.Min(worstWarn, val.WarnVal);
                            bestVal = Math.Max(bestVal, val.ErrorVal);
                            bestWarn = Math.Max(bestWarn, val.WarnVal);

                            success = true;
                        }
                    }
                }

                if (success)
                {
                    if (orient != InspectionValueDefClass.ValueOrientation.negative)
                    {
                        mostSensVal = worstVal;
                        mostSensWarnThres= worstWarn;
                        leastSensVal = bestVal;
                        leastSensWarnThres = bestWarn;
                    }
                    else
                    {
                        // For negative orientation the minima and maxima trade places, so the
                        // larger values count as most sensitive.
                        double e = worstVal;
                        worstVal = bestVal;
                        bestVal = e;
                        e = worstWarn;
                        worstWarn = bestWarn;
                        bestWarn = e;
                        mostSensVal = worstVal;
                        mostSensWarnThres = worstWarn;
                        leastSensVal = bestVal;
                        leastSensWarnThres = bestWarn;
                    }
                }
            }

            return success;
        }

        #endregion internal

        #region internal
        /// <summary>
        /// The base implementation always throws ReelDataException; report elements exist only
        /// through an override.
        /// </summary>
        internal virtual List<ReportElement> GetReportElems()
        {
            throw new ReelDataException("no data available");
        }
        #endregion internal

    }

}
