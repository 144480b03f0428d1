/*
 * Holds a fixed, name-keyed table of A and B paper sizes, built once by the static constructor,
 * and offers lookup by name or by width and height. Size lookup walks the table, adjusts each
 * stored size by its FormatType, rounds both sides to whole numbers and returns the first exact
 * match. Both lookups hand back the shared PaperFormat instances from the table, so changes made
 * through them are seen by every later caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyraTro.Misc
{
    public static class PrintPaperFormats
    {
        private static Dictionary<string, PaperFormat> _paperFormatDict;

        /// <summary>
        /// Runs once before first use; a repeated key in these Add calls would throw and leave the
        /// whole class unusable.
        /// </summary>
        static PrintPaperFormats()
        {
            _paperFormatDict = new Dictionary<string, PaperFormat>();

            _paperFormatDict.Add("A0", new PaperFormat("A0", 841, 1189));
            _paperFormatDict.Add("A1", new PaperFormat("A1", 594, 841));
            _paperFormatDict.Add("A2", new PaperFormat("A2", 420, 594));
            _paperFormatDict.Add("A3", new PaperFormat("A3", 297, 420));
            _paperFormatDict.Add("A4", new PaperFormat("A4", 210, 297));
            _paperFormatDict.Add("A5", new PaperFormat("A5", 148, 210));
            _paperFormatDict.Add("A6", new PaperFormat("A6", 105, 148));
            _paperFormatDict.Add("A7", new PaperFormat("A7", 74, 105));
            _paperFormatDict.Add("A8", new PaperFormat("A8", 52, 74));
            _paperFormatDict.Add("A9", new PaperFormat("A9", 37, 52));
            _paperFormatDict.Add("A10", new PaperFormat("A10", 26, 37));
            _paperFormatDict.Add("B1", new PaperFormat("B1", 707, 1000));
            _paperFormatDict.Add("B2", new PaperFormat("B2", 500, 707));
            _paperFormatDict.Add("B3", new PaperFormat("B3", 353, 500));
            _paperFormatDict.Add("B4", new PaperFormat("B4", 250, 353));
            _paperFormatDict.Add("B5", new PaperFormat("B5", 176, 250));
            _paperFormatDict.Add("B6", new PaperFormat("B6", 125, 176));
            _paperFormatDict.Add("B7", new PaperFormat("B7", 88, 125));
        }

        /// <summary>
        /// Copies the keys into a new array on each read, so changing the returned array leaves the
        /// table untouched.
        /// </summary>
        public static string[] FormatIds
        {
            get { return _paperFormatDict.Keys.ToArray(); }
        }

        /// <summary>
        /// Returns the first format whose width and height for its type (ISO216 enlarged by one
        /// percent) both equal the given values after rounding to whole numbers. Only portrait order matches, so 297 by 210 does not find A4.
        /// Returns null when nothing matches.
        /// </summary>
        public static PaperFormat GetPaperFormatFromSize(double width, double height)
        {
            foreach (var id in _paperFormatDict.Keys)
            {
                double formatWidth = _paperFormatDict[id].Width, formatHeight = _paperFormatDict[id].Height;

                // PaperFormat's constructor never sets Type, so entries from this table hold the
                // default LEGACY and keep their stored size unless a caller assigns Type; an
                // ISO216 A4 would instead compare as 212 by 300, from 212.1 and 299.97.
                switch (_paperFormatDict[id].Type)
                {
                    case FormatType.LEGACY:
                        formatWidth = _paperFormatDict[id].Width;
                        formatHeight = _paperFormatDict[id].Height;
                        break;
                    case FormatType.ISO216:
                        formatWidth = Math.Round((_paperFormatDict[id].Width * 1.01), 0);
                        formatHeight = Math.Round((_paperFormatDict[id].Height * 1.01), 0);
                        break;
                }

                // Math.Round uses round-half-to-even here, so an input width of 210.5 rounds to
                // 210 and still matches A4, while 211.5 rounds to 212.
                if (Math.Round(formatWidth,0) == Math.Round(width,0) )
                {
                    if(Math.Round(formatHeight,0) == Math.Round(height,0) )
                    {
                        return _paperFormatDict[id];
                    }
                }           
            } 
            return null;
        }

        public static PaperFormat GetPaperFormatFromId(string id)
        {
            // Keys compare with the default case-sensitive comparer, so "a4" is not found, and a
            // null id makes ContainsKey throw.
            if (_paperFormatDict.ContainsKey(id))
            {
                return _paperFormatDict[id];
            }

            return null;
        }

    }

    /// <summary>
    /// How a paper format's size is matched: LEGACY by its nominal size, ISO216 by its size
    /// enlarged by one percent.
    /// </summary>
    public enum FormatType
    {
        LEGACY,
        ISO216
    }

    public class PaperFormat
    {
        /// <summary>
        /// Type is left unset, so it stays LEGACY until a caller assigns it.
        /// </summary>
        public PaperFormat(string id, double width, double height)
        {
            Id = id;
            Width = width;
            Height = height;
        }

        public string Id
        {
            get;
            set;
        }

        public FormatType Type
        {
            get;
            set;
        }

        public double Width
        {
            get;
            set;
        }

        public double Height
        {
            get;
            set;
        }
    }
}
