/*
 * Describes defect classes and the values measured for them, and derives thresholds from those
 * descriptions. InspectionValueDefClass holds a value type, an orientation and tokens;
 * InspectionDefClass adds a colour array and named feature definitions;
 * InspectionDefectClassDefinition maps class names to InspectionDefClass objects. The orientation
 * of a class decides which of two values counts as more sensitive and how further level thresholds
 * are spread: negative means larger values are more sensitive, while every other orientation,
 * undef included, is handled as smaller-is-more-sensitive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    [DataContract]
    public class InspectionValueDefClass
    {
        #region enumerator
        /// <summary>
        /// percentage is an alias with the same numeric value as continuouspercent, so the two
        /// names compare equal.
        /// </summary>
        public enum ValueType {  
            enumerate,                 //!< one of the strings in 'valToken'[enumerate]
            continuous,                 //!< continuous value, no unit; [realnumber]
            continuousunit,             //!< continuous value, unit valToken[1][unit]; [realnumber]
            continuousunitsquare,       //!< continuous value, unit valToken[1][unit^2]; [realnumber]
            continuouspercent,          //!< continuous value, in percent of something [0.0 ... 100.0]
            valstring,                  //!< defect contain a string
            enumeratestringlang,        //!< one of the strings in 'valToken'[enumerate], multilanguage
            none,                       //!< value has no meaning and must not be present
            undef,                      //!< class definition undefined 
            integer, flaw, velocity, NOMINAL, ORDINAL, QUANTITATIVE, CROSSWISE,
            percentage = continuouspercent
        }

        public enum ValueOrientation { positive, negative, none, undef, xmax, xmin, ML, NORMAL_ORIENTATION }
        #endregion enumerator

        #region attributes
        [DataMember]
        protected ValueType valType;
        [DataMember]
        protected ValueOrientation valOrientation;
        [DataMember]
        protected string[] valToken;

        #endregion attributes

        #region properties
        /// <summary>
        /// The empty private setter discards any assigned value; state lives only in the backing
        /// field, and the getter just exposes it.
        /// </summary>
        [DataMember]
        public ValueType ValType { get { return valType; } private set { } }
        [DataMember]
        public string[] ValToken { get { return valToken; } private set { } }
        [DataMember]
        public ValueOrientation ValOrientation { get { return valOrientation; } private set { } }
        #endregion properties

        /// <summary>
        /// Starts as undef type and orientation with no tokens until a derived class or copyFrom
        /// fills them.
        /// </summary>
        protected InspectionValueDefClass()
            : base()
        {
            valType = ValueType.undef;
            valOrientation = ValueOrientation.undef;
            valToken = null;
        }

      
        /// <summary>
        /// A null src leaves this object unchanged. Tokens are copied into a new array, so the two
        /// objects do not share it; a null or empty source array leaves this object's current
        /// tokens in place rather than clearing them.
        /// </summary>
        protected void copyFrom(InspectionValueDefClass src)
        {
            if (src != null)
            {
                this.valType = src.valType;
                this.valOrientation = src.valOrientation;
                if ((src.valToken != null) && (src.valToken.Length != 0))
                {
                    this.valToken = new string[src.valToken.Length];
                    for (int i = 0; i < src.valToken.Length; i++)
                    {
                        this.valToken[i] = src.valToken[i];
                    }
                }
            }
        }
    }


    [DataContract]
    public class InspectionDefClass : InspectionValueDefClass
    {
        #region attributes
        [DataMember]
        protected ushort[] visColor;
        [DataMember]
        protected Dictionary<string, InspectionValueDefClass> features;
        #endregion attributes

        protected InspectionDefClass()
            : base()
        {
            visColor = null;
            features = null;
        }

        [DataMember]
        public ushort[] VisColor { get { return visColor; } private set { } }
        [DataMember]
        public Dictionary<string, InspectionValueDefClass> Features { get { return features; } private set { } }
    }

    [DataContract]
    public class InspectionDefectClassDefinition
    {
        #region attributes
        [DataMember]
        protected Dictionary<string, InspectionDefClass> allDefClasses;
        #endregion attributes

        #region properties
        [DataMember]
        public Dictionary<string, InspectionDefClass> AllDefClasses { get { return allDefClasses; } private set { } }
        /// <summary>
        /// Returns null when the dictionary is null, otherwise the keys in the dictionary's
        /// enumeration order.
        /// </summary>
        [DataMember]
        public string[] ClassNames
        {
            get
            {
                string[] names = null;

                if (allDefClasses != null)
                {
                    uint j = 0;
                    names = new string[allDefClasses.Count];
                    foreach (var name in allDefClasses.Keys)
                    {
                        names[j++] = name;
                    }
                }

                return names;

            }
            private set { }
        }

        #endregion properties
        #region constructors
        protected InspectionDefectClassDefinition()
            : base()
        {
            allDefClasses = new Dictionary<string, InspectionDefClass>();
        }

        /// <summary>
        /// The new dictionary holds the same InspectionDefClass objects as src; a null src or
        /// dictionary leaves it empty.
        /// </summary>
        protected InspectionDefectClassDefinition(InspectionDefectClassDefinition src)
            : this()
        {
            if (src != null)
            {
                if (src.allDefClasses != null)
                {
                    foreach (var kvp in src.allDefClasses)
                    {
                        allDefClasses.Add(kvp.Key, kvp.Value);
                    }
                }
            }
        }
        #endregion constructors

        #region public
        /// <summary>
        /// Returns null for an unknown name or a null dictionary; a null className makes
        /// TryGetValue throw ArgumentNullException.
        /// </summary>
        public InspectionDefClass GetClassDefinition(string className)
        {
            if (allDefClasses != null)
            {
                InspectionDefClass classDef;

                if (allDefClasses.TryGetValue(className, out classDef))
                    return classDef;
            }

            return null;
        }

        #endregion public

        #region internal
        /// <summary>
        /// Example: for 3 and 5, a class with positive orientation gives 3 and one with negative
        /// orientation gives 5; an unknown class gives NaN.
        /// </summary>
        internal double DetermineMostSensVal(string className, double val1, double val2)
        {
            InspectionDefClass def = GetClassDefinition(className);
            if (def != null)
            {
                if (def.ValOrientation != InspectionValueDefClass.ValueOrientation.negative)
                {
                    return Math.Min(val1, val2);
                }
                else
                {
                    return Math.Max(val1, val2);
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Existing keys win: only names not yet present are added, and the added definitions are
        /// the same objects as in addDefs.
        /// </summary>
        internal void ExtendWith(InspectionDefectClassDefinition addDefs)
        {
            if (addDefs != null)
            {
                Dictionary<string, InspectionDefClass>  src = addDefs.AllDefClasses;
                if (src != null)
                {
                    foreach (var kvp in src)
                    {
                        if (!allDefClasses.ContainsKey(kvp.Key))
                        {
                            allDefClasses.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields nbLevels-1 thresholds as multiples or fractions of baseVal. Example: baseVal 10,
        /// nbLevels 4 gives 20, 30, 40 for non-negative orientation and 5, 3.33, 2.5 for negative.
        /// Returns null for an unknown class or nbLevels of 1 or less.
        /// </summary>
        internal double[] DetermineLevels(string className, double baseVal, int nbLevels)
        {
            double[] levels = null;

            InspectionDefClass def = GetClassDefinition(className);

            if (def != null)
            {
                if (nbLevels > 1)
                {
                    levels = new double[nbLevels-1];
                    if (def.ValOrientation != InspectionValueDefClass.ValueOrientation.negative)
                    {

                        for (int i = 0; i < nbLevels-1; i++)
                        {
                            levels[i] = baseVal * (i + 2);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < nbLevels - 1; i++)
                        {
                            levels[i] = baseVal / (i+2);
                        }
                    }
                }
            }

            return levels;
        }

        /// <summary>
        /// Picks nbLevels-1 thresholds from the sorted sample values at steps of mult. The caller's
        /// list is sorted, and reversed for negative orientation, in place, so the caller sees the
        /// new order afterwards. Returns null for an unknown class, nbLevels of 1 or less, or an
        /// empty list.
        /// </summary>
        internal double[] DetermineLevels(string className, List<double> baseVals, int nbLevels)
        {
            double[] levels = null;

            InspectionDefClass def = GetClassDefinition(className);

            if (def != null)
            {
                if ((nbLevels > 1) && (baseVals.Count > 0))
                {
                    levels = new double[nbLevels - 1];
                    baseVals.Sort();

                    if (def.ValOrientation == InspectionValueDefClass.ValueOrientation.negative)
                    {
                        baseVals.Reverse();
                    }
                    // Example: values 1..10 and nbLevels 3 give mult 3, so indices 3 and 6 yield 4
                    // and 7, or 7 and 4 once reversed. When there are fewer values than levels,
                    // mult is 0 and every level is baseVals[0]; otherwise the largest index
                    // (nbLevels-1)*mult stays below the count.
                    int mult = (int)Math.Floor((double)baseVals.Count / (double)nbLevels);
                    for (int i = 0; i < nbLevels-1; i++)
                    {
                        levels[i] = baseVals[(i + 1) * mult];
                    }
                }
            }

            return levels;
        }

        /// <summary>
        /// The base implementation always throws ReelDataException; a report element exists only
        /// through an override.
        /// </summary>
        internal virtual ReportElement GetReportElem()
        {
            throw new ReelDataException("no data available");
        }
        #endregion internal
    }

}
