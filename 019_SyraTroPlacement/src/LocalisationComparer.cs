/*
 * Orders Localisation objects by ascending Pos alone, ignoring FormatNb, so equal positions
 * compare as ties.
 */
using System.Collections.Generic;

namespace SyraTro.Placement
{
    public class LocalisationComparer : IComparer<Localisation>
    {
        public LocalisationComparer()
        {
        }

        public int Compare(Localisation pos1, Localisation pos2)
        {
            if (pos1.Pos < pos2.Pos)
                return -1;

            else if (pos1.Pos > pos2.Pos)
                return 1;

            else
                return 0;
        }
    }
}
