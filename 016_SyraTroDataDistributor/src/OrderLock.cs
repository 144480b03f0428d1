namespace SyraTro.Data.Distributor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SyraTro.Logging;

    /// <summary>
    /// Klasse zur Sperrung von Orders für das Updaten der Order-Datei
    /// </summary>
    internal class OrderLock
    {
        #region Konstruktoren
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="OrderLock"/>-Klasse
        /// </summary>
        public OrderLock()
        {
        }
        #endregion

        #region Private Daten
        /// <summary>
        /// Both fields are null and zero together when nothing is held; lockCnt counts nested locks
        /// by this instance on lockId.
        /// </summary>
        private string lockId;
        private uint lockCnt;

        /// <summary>
        /// Shared by all instances, so two instances can never hold the same order file at once;
        /// every read or change of the list must happen under this lock.
        /// </summary>
        private static object _lockAccessToOrderFile = new object();
        private static List<string> _lockedOrderFiles = new List<string>();
        #endregion

        #region Öffentliche Methoden
        /// <summary>
        /// Sperrt die Order zur nächsten Bearbeitung
        /// 
        /// Anmerkung:
        /// Alle Order-Dateien werden nur nacheinander geschrieben zu keiner Zeit können 2 oder mehr
        /// Dateien gleichzeitig geschrieben werden. Wenn eine Datei schon in der Verteilung ist und noch nicht
        /// zurück-bestätigt wurde, kann keine weitere geschrieben werden.
        /// </summary>
        /// <param name="file">order-Datei</param>
        /// <returns>true = die Order wurde gefunden und wes Order kann bearbeitet werden, false = nein</returns>
        internal bool LockForFile(string file)
        {
            bool ret = false;

            // A null file, e.g. an unknown id from LockForId, returns false without waiting.
            if (file != null) // Parameter prüfen,
            {
                // A fresh lock is only taken when this instance holds nothing; holding another
                // file returns false without waiting.
                if (this.lockId == null && this.lockCnt == 0)
                {
                    // Spins in 100 ms steps until the other holder releases the file; the sleep
                    // happens outside the monitor, so other instances can lock and unlock meanwhile.
                    // There is no timeout.
                    do
                    {
                        lock (_lockAccessToOrderFile)
                        {
                            if (!_lockedOrderFiles.Contains(file))
                            {
                                _lockedOrderFiles.Add(file);
                                this.lockId = file;
                                this.lockCnt = 1;
                                ret = true;
                            }
                            else
                            {
                                // andere Lock'ung wird noch ausgeführt
                            }
                        }

                        if (this.lockId == null)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                    while (this.lockId == null);
                }
                else if (this.lockId == file)
                {
                    // gleiche Order wird 2 oder mehrmals hintereinander lock'ed, z. B. Adapterflag wird weiter-geschaltet,
                    // das ist aber auch ok!
                    this.lockCnt++;
                    // A second lock on the same file only raises the count; Unlock must be called
                    // once per successful lock before the file is freed.
                    ret = true;
                }
                else
                {
                    // andere Orderdatei z. Zt über andere Instanz in Bearbeitung
                    // Rückmeldung 'ret = false' 
                }
            }

            return ret;
        }

        /// <summary>
        /// Lockt die Order anhand ihrer ID
        /// </summary>
        /// <param name="id">ID der Order</param>
        /// <returns>true = die Order wurde gefunden und wes Order kann bearbeitet werden, false = nein</returns>
        internal bool LockForId(string id)
        {
            bool ret = false;

            // Holding the list monitor keeps the id-to-file lookup and the lock step together, but
            // a wait inside LockForFile also blocks other users of that list.
            lock (DataDistributor.AvailableDataList)
            {
                string file = DataDistributor.GetOrderFileFromId(id);
                ret = this.LockForFile(file);
            }

            return ret;
        }
        
        /// <summary>
        /// Entsperrt die Order
        /// </summary>
        internal bool Unlock()
        {
            bool ret = false;

            if (this.lockId != null)  // hält diese Instanz ein Lock?
            {
                if (this.lockCnt > 0)
                {
                    // Only the last matching Unlock removes the file from the shared list; earlier
                    // calls just count down.
                    if (this.lockCnt == 1)
                    {
                        lock (_lockAccessToOrderFile)
                        {
                            if (_lockedOrderFiles.Contains(this.lockId))
                            {
                                _lockedOrderFiles.Remove(lockId);
                            }
                            else
                            {
                                // The file was already gone from the shared list; the instance
                                // state is still reset below so it can lock again.
                                DataDistributor.WriteMessage(Log.LogLevel.ERROR, string.Format("Distributor => Unlocked order '{0}' already unlocked ! Opps ?", this.lockId));
                            }
                        }

                        this.lockCnt = 0;
                        this.lockId = null;
                    }
                    else
                    {
                        this.lockCnt--;
                    }
                }
            }

            // Always false, whatever happened; callers cannot use the result.
            return ret;
        }
        #endregion
    }
}
