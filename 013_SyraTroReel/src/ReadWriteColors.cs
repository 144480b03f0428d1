/*
 * Parses comma-separated colour strings into numeric arrays. Bad input is logged through the
 * protocol log and returns null rather than throwing. readColor hands each component to
 * ReadWriteVals.readDoubleValue, while read3ColorValue parses unsigned integer components itself.
 */
using SyraTro.Logging;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Reel
{
    [DataContract]
    internal class ReadWriteColors
    {
        /// <summary>
        /// Expects exactly four comma-separated parts. Only the first three are parsed, so the
        /// fourth just has to be present to pass the count check. Null or empty input returns null
        /// without logging, and a wrong part count logs an error and returns null.
        /// </summary>
        public static double[] readColor(string valueString)
        {
            double[] result = null;
            if (valueString == null || valueString == "")
                return null;
            var valArr = valueString.Split(new char[1] { ',' });
            if (valArr == null || valArr.Count() != 4)
            {
                WriteProtocolLogs.WriteMessage(Log.LogLevel.Error, "Color expected: " + valueString + "");       
                return null;
            }
            try
            {
                result = new double[3];
                // An empty part or the placeholder "x" is skipped and its slot stays 0, so
                // "0.5,x,1,0" gives [0.5, 0, 1]. An unparsable part is not rejected here:
                // readDoubleValue logs it and yields 0.
                if (valArr[0] != null && valArr[0] != "" && valArr[0] != "x")
                    result[0] = ReadWriteVals.readDoubleValue(valArr[0], out var _);
                if (valArr[1] != null && valArr[1] != "" && valArr[1] != "x")
                    result[1] = ReadWriteVals.readDoubleValue(valArr[1], out _);
                if (valArr[2] != null && valArr[2] != "" && valArr[2] != "x")
                    result[2] = ReadWriteVals.readDoubleValue(valArr[2], out _);
            }
            catch (FormatException ex)
            {
                WriteProtocolLogs.WriteExceptionMessage("Value: " + valueString + "", ex.Message);
                result = null;
            }
            return result;
        }


        /// <summary>
        /// Returns null without logging when there is no comma or the split does not give exactly
        /// three parts. It returns null and logs when any part fails to parse. For example,
        /// "255,128,0" gives [255, 128, 0].
        /// </summary>
        public static ushort[] read3ColorValue(string valStr)
        {
            ushort[] result = null;
            if (valStr.Contains(','))
            {
                var valArr = valStr.Split(new char[1]
                {
          ','
                });
                if (valArr.Count() == 3)
                {
                    result = new ushort[3];
                    try
                    {
                        // ushort.Parse uses the current culture; a value above 65535 throws
                        // OverflowException, which is caught below.
                        result[0] = ushort.Parse(valArr[0]);
                        result[1] = ushort.Parse(valArr[1]);
                        result[2] = ushort.Parse(valArr[2]);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                    {
                        result = null;
                        WriteProtocolLogs.WriteExceptionMessage("Color value: " + valStr + "", ex.Message);
                    }
                }
            }
            return result;
        }
    }
}
