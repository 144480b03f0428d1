using System;

namespace SyraTro.Data.Distributor
{
    /// <summary>
    /// Klasse enthält die Pfad und Download Daten eines QMReel
    /// </summary>
    internal class ReelFetchInfo
    {
        private string _uri;
        /// <summary>
        /// Times are stored as passed in; their Kind is not changed, so callers comparing them must
        /// use the same time base.
        /// </summary>
        private DateTime _lastTryTime;
        private DateTime _lastUpdateTime;
        /// <summary>
        /// A download time before the update time can be used to tell that the file changed since
        /// it was last fetched.
        /// </summary>
        private DateTime _lastDownloadTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReelFetchInfo"/> class.
        /// </summary>
        /// <param name="uri">Pfad</param>
        /// <param name="lastTryTime">Zeitpunkt des letzten Verarbeitungsversuches</param>
        /// <param name="lastUpdateTime">Zeitpunkt, an dem die Datei am NAS aktualisiert wurde</param>
        /// <param name="lastDownloadTime">Zeitpunkt, zu dem das letzte Mal die Datei vom Distributor herunter geladen wurde</param>
        public ReelFetchInfo(string uri, DateTime lastTryTime, DateTime lastUpdateTime, DateTime lastDownloadTime)
        {
            // The path is taken as given; null is not rejected.
            _uri = uri;

            // MinValue marks an unknown time; the field keeps its default, which is also MinValue,
            // so the result is the same either way.
            if(lastTryTime != DateTime.MinValue)
                _lastTryTime = lastTryTime;

            if (lastUpdateTime != DateTime.MinValue)
                _lastUpdateTime = lastUpdateTime;

            if (lastDownloadTime != DateTime.MinValue)
                _lastDownloadTime = lastDownloadTime;
        }

        /// <summary>
        /// Ruft den Pfad ab oder legt ihn fest.
        /// </summary>
        public string Uri
        {
            get { return _uri; }
            // The setters overwrite the value directly, including with MinValue; nothing here is
            // guarded against concurrent access.
            set { _uri = value; }
        }

        /// <summary>
        /// Ruft den Zeitpunkt des letzten Verarbeitungsversuches ab oder legt ihn fest.
        /// </summary>
        public DateTime LastTryTime
        {
            get { return _lastTryTime; }
            set { _lastTryTime = value; }
        }

        /// <summary>
        /// Ruft den Zeitpunkt, an dem die Datei am NAS aktualisiert wurde ab oder legt ihn fest.
        /// </summary>
        public DateTime LastUpdateTime
        {
            get { return _lastUpdateTime; }
            set { _lastUpdateTime = value; }
        }

        /// <summary>
        /// Ruft den Zeitpunkt, zu dem das letzte Mal die Datei vom Distributor herunter geladen wurde ab oder legt ihn fest.
        /// </summary>
        public DateTime LastDownloadTime
        {
            get { return _lastDownloadTime; }
            set { _lastDownloadTime = value; }
        }
    }
}
