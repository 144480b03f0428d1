/*
 * Supplies AvailableReel items to a paging consumer through IItemsProvider. The constructor takes
 * the caller's list and sorts it in place, newest end time first. FetchCount and FetchRange then
 * read counts and index windows from that order. A demo flag switches both to a mode that returns
 * only reels of one hard-coded customer and makes up the count. The SortBy methods reorder the
 * same shared list in place, so any index passed to a fetch afterwards refers to the new order.
 * The comparer classes below supply each ascending and descending ordering.
 */
using System;
using System.Collections.Generic;
using SyraTro.Data;

namespace SyraTro.HMI.Utilities
{
    public class AvailableReelProvider : IItemsProvider<AvailableReel>
    {
        /// <summary>
        /// The list is stored by reference, so the Sort here also reorders the caller's own list,
        /// and later SortBy calls are visible to the caller too.
        /// </summary>
        public AvailableReelProvider(List<AvailableReel> availableReels, bool isDemo)
        {
            AvailableReelList = availableReels;
            AvailableReelList.Sort(new AvailableReel_SortByEndtimeAndCustReelIdDesc());
            IsDemoMode = isDemo;
        }

        /// <summary>
        /// Shared state read by every fetch and changed by every sort; assigning a new list through
        /// the setter skips the end-time sort the constructor applies.
        /// </summary>
        public List<AvailableReel> AvailableReelList { get; set; }
        public bool IsDemoMode { get; set; }

        /// <summary>
        /// Returns 0 when the list is null; outside demo mode, returns the plain list size.
        /// </summary>
        public int FetchCount()
        {
            if (AvailableReelList != null)
            {
                if (!IsDemoMode)
                {
                    return AvailableReelList.Count;
                }
                else
                {
                    // Countup for number of reels
                    int totalCnt = 400;
                    // In demo mode the count is not the list size: it starts at 400 and adds 4 for
                    // each reel whose upper-cased customer matches the literal, so three matching
                    // reels give 412.
                    foreach (AvailableReel availableReel in AvailableReelList)
                    {
                        if (availableReel.Customer.ToUpper() == "JALBEMEX")
                        {
                            totalCnt += 4;
                        }
                    }
                    return totalCnt;
                }
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns a window of at most count reels; a null list yields an empty list rather than an
        /// exception.
        /// </summary>
        public IList<AvailableReel> FetchRange(int startIndex, int count)
        {
            List<AvailableReel> availableReelList = new List<AvailableReel>();
            if (AvailableReelList != null)
            {
                int actualStartIndex;
                // When fewer than count reels remain after startIndex, the window is pulled back
                // so it ends at the last reel. For example, with 10 reels, startIndex 8 and count
                // 5, only 2 remain, so it starts at 5 and returns indices 5 to 9.
                if ((AvailableReelList.Count - startIndex) < count)
                {
                    actualStartIndex = Math.Max(0, AvailableReelList.Count - count);
                }
                else
                {
                    // A negative startIndex is clamped to 0.
                    actualStartIndex = Math.Max(0, startIndex);
                }

                // The upper bound is capped at the list size, so a count larger than the list
                // returns the whole list.
                for (int index = actualStartIndex; index < Math.Min(actualStartIndex + count, AvailableReelList.Count); index++)
                {
                    // In demo mode, reels of other customers inside the window are skipped, so the
                    // result can be shorter than count.
                    if ((IsDemoMode && AvailableReelList[index].Customer.ToUpper() == "JALBEMEX") || !IsDemoMode)
                    {
                        availableReelList.Add(AvailableReelList[index]);
                    }
                }
            }
            return availableReelList;
        }

        /// <summary>
        /// Fills a page by estimated display rows instead of by item count, starting at startIndex
        /// and scanning to the end of the list.
        /// </summary>
        public IList<AvailableReel> FetchRange2(int startIndex, int maxRowCount)
        {
            List<AvailableReel> availableReelList = new List<AvailableReel>();
            // Maps each distinct OrderHeaderInfo to the number of reels taken so far under it.
            Dictionary<string, int> availableReelOrderHeaderInfo = new Dictionary<string, int>();
            for (int index = startIndex; index < AvailableReelList.Count; index++)
            {
                int rowsOnList = 0;
                foreach (string key in availableReelOrderHeaderInfo.Keys)
                {
                    rowsOnList = rowsOnList + availableReelOrderHeaderInfo[key];
                }
                // The estimate is the total reels counted plus 1.2 rows per distinct header,
                // truncated. With two headers holding 3 and 2 reels, that is 5 + (int)2.4 = 7.
                rowsOnList = rowsOnList + (int)((double)availableReelOrderHeaderInfo.Count * 1.2);

                // The estimate never decreases, so once it reaches maxRowCount no further reel is
                // added, although the loop still runs to the end of the list.
                if (rowsOnList < maxRowCount)
                {
                    if ((IsDemoMode && AvailableReelList[index].Customer.ToUpper() == "JALBEMEX") || !IsDemoMode)
                    {
                        availableReelList.Add(AvailableReelList[index]);
                        // Reels with a null OrderHeaderInfo are added to the page but add nothing
                        // to the row estimate.
                        if (AvailableReelList[index].OrderHeaderInfo != null)
                        {
                            if (!availableReelOrderHeaderInfo.ContainsKey(AvailableReelList[index].OrderHeaderInfo))
                            {
                                availableReelOrderHeaderInfo.Add(AvailableReelList[index].OrderHeaderInfo, 1);
                            }
                            else
                            {
                                availableReelOrderHeaderInfo[AvailableReelList[index].OrderHeaderInfo] = availableReelOrderHeaderInfo[AvailableReelList[index].OrderHeaderInfo] + 1;
                            }
                        }
                    }
                }
            }
            return availableReelList;
        }

        // Sort Functions
        public void SortByReelId(Boolean isAscending)
        {
            // Each SortBy method sorts AvailableReelList in place with the matching comparer.
            // List.Sort is not stable, so reels with equal keys may change relative order between
            // calls.
            if (isAscending)
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByReelIdAsc());
            }
            else
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByReelIdDesc());
            }
        }

        public void SortByReelLength(Boolean isAscending)
        {
            if (isAscending)
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByReelLengthAsc());
            }
            else
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByReelLengthDesc());
            }
        }

        public void SortByCustomer(Boolean isAscending)
        {
            if (isAscending)
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByCustomerAsc());
            }
            else
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByCustomerDesc());
            }
        }

        public void SortByMachine(Boolean isAscending)
        {
            if (isAscending)
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByMachineAsc());
            }
            else
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByMachineDesc());
            }
        }

        public void SortByOperator(Boolean isAscending)
        {
            if (isAscending)
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByOperatorAsc());
            }
            else
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByOperatorDesc());
            }
        }

        public void SortByEndtime(Boolean isAscending)
        {
            if (isAscending)
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByEndtimeAsc());
            }
            else
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByEndtimeDesc());
            }
        }

        public void SortByLastProcessStepId(Boolean isAscending)
        {
            if (isAscending)
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByLastProcessStepIdAsc());
            }
            else
            {
                this.AvailableReelList.Sort(new AvailableReel_SortByLastProcessStepIdDesc());
            }
        }
    }

    internal class AvailableReel_SortByReelIdAsc : IComparer<AvailableReel>
    {
        //Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // String.Compare is culture-sensitive and treats null as less than any string, so
            // reels without an id sort first.
            return String.Compare(a.CustomerReelId, b.CustomerReelId);
        }
    }

    internal class AvailableReel_SortByReelIdDesc : IComparer<AvailableReel>
    {
        //Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // The arguments are swapped to reverse the ascending order, which also moves null ids
            // to the end.
            return String.Compare(b.CustomerReelId, a.CustomerReelId);
        }
    }

    internal class AvailableReel_SortByReelLengthAsc : IComparer<AvailableReel>
    {
        //Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // Explicit three-way comparison of AllLen, giving shorter reels first.
            if (a.AllLen == b.AllLen)
            {
                return 0;
            }
            else if (a.AllLen > b.AllLen)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }

    internal class AvailableReel_SortByReelLengthDesc : IComparer<AvailableReel>
    {
        //Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            if (a.AllLen == b.AllLen)
            {
                return 0;
            }
            else if (b.AllLen > a.AllLen)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
    }

    internal class AvailableReel_SortByCustomerAsc : IComparer<AvailableReel>
    {
        //Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // Culture-sensitive customer order, with null customers first.
            return String.Compare(a.Customer, b.Customer);
        }
    }

    internal class AvailableReel_SortByCustomerDesc : IComparer<AvailableReel>
    {
        //Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // Reversed by swapping arguments.
            return String.Compare(b.Customer, a.Customer);
        }
    }

    internal class AvailableReel_SortByMachineAsc : IComparer<AvailableReel>
    {
        //Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // Culture-sensitive machine order, with null machines first.
            return String.Compare(a.Machine, b.Machine);
        }
    }

    internal class AvailableReel_SortByMachineDesc : IComparer<AvailableReel>
    {
        //Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // Reversed by swapping arguments.
            return String.Compare(b.Machine, a.Machine);
        }
    }

    internal class AvailableReel_SortByOperatorAsc : IComparer<AvailableReel>
    {
        //Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // Culture-sensitive operator order, with null operators first.
            return String.Compare(a.Operator, b.Operator);
        }
    }

    internal class AvailableReel_SortByOperatorDesc : IComparer<AvailableReel>
    {
        //Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // Reversed by swapping arguments.
            return String.Compare(b.Operator, a.Operator);
        }
    }

    internal class AvailableReel_SortByEndtimeAsc : IComparer<AvailableReel>
    {
        //Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // Earlier end times first.
            int result = DateTime.Compare(a.Endtime, b.Endtime);
            return result;
        }
    }

    internal class AvailableReel_SortByEndtimeDesc : IComparer<AvailableReel>
    {
        //Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // Later end times first.
            int result = DateTime.Compare(b.Endtime, a.Endtime);
            return result;
        }
    }

    internal class AvailableReel_SortByEndtimeAndCustReelIdDesc : IComparer<AvailableReel>
    {
        //Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // This is the constructor's default order: latest end time first.
            int result = DateTime.Compare(b.Endtime, a.Endtime);
            if (result == 0)
            {
                // Equal end times fall back to descending customer reel id, so reels that share an
                // end time but differ in id get a repeatable order.
                result = String.Compare(b.CustomerReelId, a.CustomerReelId);
            }
            return result;
        }
    }

    internal class AvailableReel_SortByLastProcessStepIdAsc : IComparer<AvailableReel>
    {
        //  Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // Culture-sensitive order of the last process step id, with nulls first.
            return String.Compare(a.LastProcessStepId, b.LastProcessStepId);
        }
    }

    internal class AvailableReel_SortByLastProcessStepIdDesc : IComparer<AvailableReel>
    {
        //  Compare AvailableReel Object
        public int Compare(AvailableReel a, AvailableReel b)
        {
            // Reversed by swapping arguments.
            return String.Compare(b.LastProcessStepId, a.LastProcessStepId);
        }
    }
}
