/*
 * Orders reels newest first by Endtime. A later end time compares as smaller, so sorting places it
 * ahead, and equal times compare as equal.
 */
using System.Collections.Generic;

namespace SyraTro.Data
{
    public class AvailableReelsDescTimeSortComparer : IComparer<AvailableReel>
    {
        public AvailableReelsDescTimeSortComparer()
        { }

        public int Compare(AvailableReel reel1, AvailableReel reel2)
        {
            if (reel1.Endtime > reel2.Endtime)
                return -1;

            if (reel1.Endtime < reel2.Endtime)
                return 1;

            return 0;
        }
    }
}
