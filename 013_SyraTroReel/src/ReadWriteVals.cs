/*
 * Parses and formats doubles and comma-separated double lists with invariant culture.
 * readDoubleValue is the shared parser behind the colour and coordinate readers. It maps infinity
 * words to the double extremes and reports bad input through an isValid flag instead of an
 * exception; the two-output overload logs instead of returning that flag. Formatting rounds to six
 * decimals, the same precision the coordinate writers use.
 */
using SyraTro.Logging;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    [DataContract]
    internal class ReadWriteVals
    {
        public static double SignEpsVal => 1E-7;
        public const string __INFINITY_STR = "INF";
        public const string strStepListSep = ";";

        public static double RoundDoubleVal(double val)
        {
            return Math.Round(val, 6);
        }

        public static string valStringFromVal(double val)
        {
            var val2 = RoundDoubleVal(val);
            // Rounding to six decimals first caps the digits shown, so 2.50000049 writes "2.5",
            // with trailing zeros dropped.
            var result = val2.ToString("0.######", CultureInfo.InvariantCulture);
            return result;
        }

        public static double readDoubleValue(string valStr, out bool isInf)
        {
            double result = SignEpsVal;
            isInf = false;
            bool isValid;
            // Invalid input is logged rather than flagged, and the caller still gets the inner
            // overload's result: 0 for an unparsable string, or SignEpsVal for null or empty.
            result = readDoubleValue(valStr, out isInf, out isValid);   
            if (!isValid)
                WriteProtocolLogs.WriteErrorMessage("Invalid number : " + valStr);
            return result;
        }
       
        public static double readDoubleValue(string valStr, out bool isInf, out bool isValid)
        {
            // Null or empty input returns this SignEpsVal start value with isValid false.
            double result = SignEpsVal;
            isInf = false;
            isValid = true;
            if (valStr != null && valStr != "")
            {
                // The words infinity and -infinity are matched after trimming and ignoring case.
                // They map to double.MaxValue and double.MinValue, not to the infinity values, and
                // set isInf.
                if (valStr.Trim().ToLowerInvariant() == "infinity")
                {
                    result = double.MaxValue;
                    isInf = true;
                }
                else if (valStr.Trim().ToLowerInvariant() == "-infinity")
                {
                    result = double.MinValue;
                    isInf = true;
                }
                else
                {
                    // NumberStyles.Any accepts surrounding whitespace, signs, thousands separators
                    // and exponents. On failure TryParse leaves result at 0.
                    if (!double.TryParse(valStr, NumberStyles.Any, CultureInfo.InvariantCulture, out result)) {
                        isValid = false;
                    }
                }
            }
            else
                isValid = false;
            return result;
        }

        /// <summary>
        /// Returns null for null or empty input, or when any element fails to parse. So "1,,3" and
        /// "1,x,3" give null, while "1.5,2" gives [1.5, 2]. Elements use the non-logging overload.
        /// </summary>
        public static double[] readDoubleArray(string valueString)
        {
            double[] result = null;
            if (valueString == null || valueString == "")
                return null;
            var doubleVal = valueString.Split(new char[1]
            {
              ','
            });
            if (doubleVal == null)
            {
                bool isInf;
                double value;
                value = readDoubleValue(doubleVal[0], out isInf, out bool isValid);
                if (isValid)
                    result = new double[1] { value };
                else
                    WriteProtocolLogs.WriteMessage(Log.LogLevel.Error, "Invalid number : " + valueString + "");
            }
            else if (doubleVal.Any())
            {
                try
                {
                    result = new double[doubleVal.Count()];
                    bool isInf;
                    bool isValid;
                    for (var index = 0; index < doubleVal.Count(); ++index)
                    {
                        result[index] = readDoubleValue(doubleVal[index], out isInf, out isValid);             
                        if (!isValid)
                        {
                            result = null;
                            break;
                        }                        
                    }

                }
                catch (FormatException ex)
                {
                    WriteProtocolLogs.WriteExceptionMessage("Value: " + valueString + "", ex.Message);
                    result = null;
                }
            }

            return result;
        }

        public static int readInt32Value(string valStr)
        {
            int result;
            // Uses the current culture and default integer style, so null, non-numeric or
            // out-of-range input yields 0.
            if (!int.TryParse(valStr, out result))
            {
                result = 0;              
            }
            return result;
        }


    }
}
