using System;

namespace SyraTro.Placement
{
    /// <summary>
    /// Returns Id for internal visualisation purposes.
    /// 
    /// Note: Only call Next() if you need a new id.
    /// </summary>
    public class DefVisInfoIdGenerator
    {
        private static String basename = "Defect-";
        /// <summary>
        /// The counter is static and unsynchronised, so ids are unique only within one process and
        /// only if Next is not called from several threads at once.
        /// </summary>
        private static UInt32 counter = 1;

        public static String Next()
        {
            // The separator is added on top of a base name that already ends in '-', so ids look
            // like "Defect--1", "Defect--2".
            String ret = basename + "-" + counter.ToString();
            counter++;

            return ret;
        }

        public static String FullHMIVisId(String defId, String addId)
        {
            return defId + "-" + addId;
        }

        public static String InternalFromFullHMIVisId(String fullId)
        {
            if (fullId != null)
            {
                // Returns null when the last character is '-' (or the string is null); a string
                // without any '-' gives index -1, which passes the check and makes Substring
                // throw.
                if (fullId.LastIndexOf('-') < (fullId.Length - 1))
                {
                    // Strips everything from the last '-' on, undoing FullHMIVisId: "A-7" becomes
                    // "A".
                    return fullId.Substring(0, fullId.LastIndexOf('-'));
                }
            }
            return null;
        }
    }
}
