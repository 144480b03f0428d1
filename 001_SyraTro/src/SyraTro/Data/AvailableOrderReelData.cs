/*
 * Extends the order header with a dictionary of reels keyed by reel id and answers queries over
 * that order. Constructors and Update store the dictionaries they are given by reference rather
 * than copying them, and Update also sets each incoming reel's lock state. The Contains methods
 * are case-insensitive substring searches, used as filters: header searches check one field, and
 * reel searches succeed as soon as any reel matches. LengthDataValid folds every reel's own flag
 * into one result for the whole order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SyraTro.Data
{
    /// <summary>
    /// Copy of AvailableOrderReelData - for transfer of a set of reels (for saves, as well as queries and results)
    /// Including order data and path
    /// </summary>
    [DataContract]
    public class AvailableOrderReelData : AvailableOrderData
    {
        /// <summary>
        /// Keyed by reel id; every constructor leaves it non-null, though the methods still guard
        /// against null.
        /// </summary>
        [DataMember]
        private Dictionary<string, AvailableReelData> _reels;

        public AvailableOrderReelData(string number, string name, string comment, string customer, string lengthUnit, string refImage, Dictionary<string, AvailableReelData> allReels)
            : base(number, name, comment, customer, lengthUnit, refImage)
        {
            if (allReels != null)
            {
                // The caller's dictionary is kept as is, so later changes made through either
                // reference are seen by both.
                _reels = allReels;
            }
            else
            {
                _reels = new Dictionary<string, AvailableReelData>();
            }
        }

        public AvailableOrderReelData(AvailableOrderData src, Dictionary<string, AvailableReelData> selectedReels)
            : base(src)
        {
            if (selectedReels != null)
            {
                _reels = selectedReels;
            }
            else
            {
                _reels = new Dictionary<string, AvailableReelData>();
            }
        }

        public AvailableOrderReelData(AvailableOrderReelData src) : base(src)
        {
            if (src != null)
            {
                // Shares the source's dictionary instance, so adding or removing reels here also
                // changes the source.
                _reels = src._reels;
            }
            else
            {
                _reels = new Dictionary<string, AvailableReelData>();
            }
        }

        public AvailableOrderReelData() : base()
        {
            _reels = new Dictionary<string, AvailableReelData>();
        }

        /// <summary>
        /// Merges the source's reels into this order. Reels that exist only here are kept. A reel
        /// already present keeps its previous lock state, and a new reel gets lockNewReels. For
        /// example, with an existing locked "A", a source holding "A" and "B", and lockNewReels
        /// false, "A" becomes the source's object and is locked, while "B" is added unlocked.
        /// </summary>
        public void Update(AvailableOrderReelData src, bool lockNewReels)
        {
            Update(src);
            // A null source or a source without reels empties this order's reels, even though the
            // header was left as it was.
            if ((src != null) && (src._reels != null))
            {
                if (_reels == null)
                {
                    _reels = new Dictionary<string, AvailableReelData>();
                }
                bool lockL = false;
                foreach (KeyValuePair<string, AvailableReelData> reel in src._reels)
                {
                    lockL = lockNewReels;
                    if (_reels.ContainsKey(reel.Key))
                    {
                        // retain old locked state by default
                        lockL = _reels[reel.Key].Locked;
                        // The old entry is removed so that the source's reel object replaces it;
                        // the lock state read above is then applied to that new object.
                        _reels.Remove(reel.Key);
                    }
                    if (!_reels.ContainsKey(reel.Key))
                    {
                        _reels.Add(reel.Key, reel.Value);
                        if (lockL == true)
                        {
                            // Lock and Unlock act on the object shared with the source dictionary,
                            // so the source sees the change too.
                            _reels[reel.Key].Lock();
                        }
                        else
                        {
                            _reels[reel.Key].Unlock();
                        }
                    }
                }
            }
            else
            {
                _reels = new Dictionary<string, AvailableReelData>();
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers can change the order's reels
        /// directly.
        /// </summary>
        public Dictionary<string, AvailableReelData> GetReels()
        {
            return _reels;
        }

        public bool ContainsReelWithId(string reelId)
        {
            if (_reels != null)
            {
                return _reels.ContainsKey(reelId);
            }
            return false;
        }

        /// <summary>
        /// Add a new reel to this order
        /// If the reel already exists, it is not overwritten
        /// </summary>
        /// <param name="newReel">New reel to be added to the order</param>
        /// <returns>Whether the reel was added</returns>
        public bool AddReel(string reelId, AvailableReelData newReel)
        {
            // Created lazily, so adding also works on an instance whose dictionary was never set.
            if (_reels == null)
            {
                _reels = new Dictionary<string, AvailableReelData>();
            }
            if (!_reels.ContainsKey(reelId))
            {
                _reels.Add(reelId, newReel);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false both when the id is absent and when there is no dictionary.
        /// </summary>
        public bool RemoveReel(string reelId)
        {
            if (_reels != null)
            {
                if (_reels.ContainsKey(reelId))
                {
                    _reels.Remove(reelId);
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Flag denoting this data is valid (all reels LengthDataValid, and there is at least one reel)
        /// </summary>
        [DataMember]
        public bool LengthDataValid
        {
            get
            {
                // With no reels, or an empty set, the result is false, so an empty order never
                // counts as valid.
                if (_reels != null)
                {
                    if (_reels.Count > 0)
                    {
                        foreach (AvailableReelData reel in _reels.Values)
                        {
                            if (!reel.LengthDataValid)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }

                return false;
            }
            // The getter computes the value, so assignments here are discarded.
            private set
            {
            }
        }

        public bool ContainsOrderNumber(string orderNumber)
        {
            if ((Ordernumber != null) && (orderNumber != null))
            {
                // ToLower on both sides makes this a case-insensitive substring match; an empty
                // search string matches any non-null order number.
                return Ordernumber.ToLower().Contains(orderNumber.ToLower());
            }
            return false;
        }

        public bool ContainsOrderName(string orderName)
        {
            if ((Ordername != null) && (orderName != null))
            {
                return Ordername.ToLower().Contains(orderName.ToLower());
            }
            return false;
        }

        public bool ContainsCustomer(string customer)
        {
            if ((Customer != null) && (customer != null))
            {
                return Customer.ToLower().Contains(customer.ToLower());
            }
            return false;
        }

        /// <summary>
        /// True if any reel's Machine contains the text; reels with a null Machine are skipped.
        /// </summary>
        public bool ContainsMachine(string machine)
        {
            if ((_reels != null) && (machine != null))
            {
                foreach (string key in _reels.Keys)
                {
                    if (_reels[key].Machine != null)
                    {
                        if (_reels[key].Machine.ToLower().Contains(machine.ToLower()))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool ContainsReel(string reel)
        {
            if ((_reels != null) && (reel != null))
            {
                foreach (string key in _reels.Keys)
                {
                    if (_reels[key].CustomerReelId != null)
                    {
                        if (_reels[key].CustomerReelId.ToLower().Contains(reel.ToLower()))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool ContainsOperator(string user)
        {
            if ((_reels != null)&&(user != null))
            {
                foreach (string key in _reels.Keys)
                {
                    if (_reels[key].Operator != null)
                    {
                        if (_reels[key].Operator.ToLower().Contains(user.ToLower()))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool ContainsLastStepId(string lastStepId)
        {
            if ((_reels != null) && (lastStepId != null))
            {
                foreach (string key in _reels.Keys)
                {
                    if (_reels[key].ProcessSteps != null)
                    {
                        // Only the last process step of each reel is tested, and reels with no
                        // steps are skipped.
                        if (_reels[key].ProcessSteps.LastOrDefault() != null)
                        {
                            if (_reels[key].ProcessSteps.Last().StepId.ToLower().Contains(lastStepId.ToLower()))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Both bounds are inclusive and compare full DateTime values, so an endDate at midnight
        /// excludes later times on that day. A single reel inside the range is enough for true.
        /// </summary>
        public bool ContainsDate(DateTime startDate, DateTime endDate)
        {
            if (_reels != null)
            {
                foreach (string key in _reels.Keys)
                {
                    if (_reels[key].Endtime >= startDate)
                    {
                        if (_reels[key].Endtime <= endDate)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
