/*
 * Converts between comma-separated coordinate strings and numbers or Rect values. The readers
 * split on commas, parse each part with ReadWriteVals.readDoubleValue, and throw ReelDataException
 * on a wrong count or bad edge order. The writers format with invariant culture to at most six
 * decimals. The rectangle writers round start edges up and end edges down through
 * coordsStringFromVal, so what they write does not extend beyond the input.
 */
using SyraTro.Logging;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;

namespace SyraTro.Reel
{
    [DataContract]
    internal class ReadWriteCoords
    {
        public static double epsVal => 0.000001;
        public static double FailEpsVal => 0.01;
        public static double LargeFailEpsVal => 0.5;
        public static double SmallFailEpsVal => 0.001;
        public const string IdAttributeName = "id";

        /// <summary>
        /// Reads "left,top,right,bottom" as two corner points, so "10,20,30,40" gives a rect at
        /// (10,20) with width and height 20. A part count other than four, or left above right or
        /// top above bottom, throws ReelDataException.
        /// </summary>
        public static Rect rectFromCoords(string coordsData)
        {
            var valArr = coordsData.Split(new char[1]
            {
              ','
            });
            if (valArr.Count() != 4)
                throw new ReelDataException("Four coordinates are expected!");
            Point point1;
            Point point2;
            try
            {

                point1 = new Point(ReadWriteVals.readDoubleValue(valArr[0], out var _), ReadWriteVals.readDoubleValue(valArr[1], out _));
                point2 = new Point(ReadWriteVals.readDoubleValue(valArr[2], out _), ReadWriteVals.readDoubleValue(valArr[3], out _));
            }
            catch (FormatException ex)
            {
                throw new ReelDataException("Invalid coordinate values!", ex);
            }
            if (point1.X > point2.X || point1.Y > point2.Y)
                throw new ReelDataException("Top and/or left variables cannot be greater than bottom and/or right ones");
            return new Rect(point1, point2);
        }

        /// <summary>
        /// Needs exactly two parts and throws ReelDataException otherwise.
        /// </summary>
        public static void readTwoDoubleCoords(string valueString, out double x1, out double x2)
        {
            var valArr = valueString.Split(new char[1] { ',' });
            if (valArr == null || valArr.Count() != 2)
                throw new ReelDataException("Two values are expected!");
            try
            {
                x1 = ReadWriteVals.readDoubleValue(valArr[0], out _);
                x2 = ReadWriteVals.readDoubleValue(valArr[1], out _);
            }
            catch (FormatException ex)
            {
                throw new ReelDataException("Invalid value!", ex);
            }
        }

        /// <summary>
        /// Accepts any count of at least minNb parts and returns every one of them, so "1,2,3" with
        /// minNb 2 yields three values. Fewer parts throw ReelDataException.
        /// </summary>
        public static double[] readDoubleCoords(string valueString, int minNb)
        {
            var valArr = valueString.Split(new char[1]
            {
              ','
            });
            if (valArr != null && valArr.Count() >= minNb)
            {
                try
                {
                    var result = new double[valArr.Count()];
                    var index = 0;
                    foreach (var doubleValue in valArr)
                        result[index++] = ReadWriteVals.readDoubleValue(doubleValue, out _);
                    return result;
                }
                catch (FormatException ex)
                {
                    throw new ReelDataException("Minimum " + valArr.Count() + " values are mandatory", ex);
                }
            }
            throw new ReelDataException("Minimum " + minNb + " values are mandatory");
        }

        public static string coordsStringFromVal(double val, bool startValCoordMode)
        {
            double num;
            // The value is scaled to millionths and rounded up in start mode, down otherwise. For
            // example, 1.2345674 becomes 1.234568 as a start value and 1.234567 as an end value.
            num = !startValCoordMode ? Math.Floor(val * 1000000.0) / 1000000.0 : Math.Ceiling(val * 1000000.0) / 1000000.0;
            // The format drops trailing zeros and always writes a dot as the decimal separator.
            var str = num.ToString("0.######", CultureInfo.InvariantCulture);
            return str;
        }

        public static string coordsStringFromValPair(double val1, double val2)
        {
            // The rounding mode is chosen once from the pair's order, so an ascending pair rounds
            // both values up and a descending pair rounds both down.
            var str = coordsStringFromVal(val1, val1 <= val2) + "," + coordsStringFromVal(val2, val1 <= val2);
            return str;
        }


        public static string coordsStringFromRect(Rect section)
        {
            // Left and top round up and right and bottom round down, so the written rectangle lies
            // inside the original.
            var str = coordsStringFromVal(section.Left, true) + "," + coordsStringFromVal(section.Top, true) + "," + coordsStringFromVal(section.Right, false) + "," + coordsStringFromVal(section.Bottom, false);
            return str;
        }

        public static void coordsPolyStringFromRect(Rect section, out string xCoords, out string yCoords)
        {
            // Emits the corners as parallel x and y lists in the order top-left, bottom-left,
            // bottom-right, top-right, with the same directional rounding as coordsStringFromRect.
            xCoords = coordsStringFromVal(section.Left, true) + "," + coordsStringFromVal(section.Left, true) + "," + coordsStringFromVal(section.Right, false) + "," + coordsStringFromVal(section.Right, false);
            yCoords = coordsStringFromVal(section.Top, true) + "," + coordsStringFromVal(section.Bottom, false) + "," + coordsStringFromVal(section.Bottom, false) + "," + coordsStringFromVal(section.Top, true);
        }


        public static string lenStringFromVal(double val)
        {
            // Unlike the coordinate writers, lengths round to the nearest millionth rather than in
            // a fixed direction.
            return ReadWriteVals.valStringFromVal(val);
        }

        public static string intStringFromVal(double val)
        {
            // Math.Round rounds halves to the even integer by default, so 2.5 writes "2" and 3.5
            // writes "4".
            var val2 = Math.Round(val);
            var result = val2.ToString("0", CultureInfo.InvariantCulture);
            return result;
        }
    }
}
