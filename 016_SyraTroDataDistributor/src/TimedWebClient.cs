using System;
using System.Net;

namespace SyraTro.Data.Distributor
{
    /// <summary>
    /// Extension of WebClient to extend the Timeout variable
    /// </summary>
    public class TimedWebClient : WebClient
    {
        /// <summary>
        /// No args Constructor, sets the timeout for an up/down-load to 10 minutes.
        /// </summary>
        public TimedWebClient()
        {
            // The value is in milliseconds: 600000 ms = 10 minutes.
            this.Timeout = 600000;
        }

        /// <summary>
        /// Exposed Timeout value.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Overrides the WebClient GetWebRequest and sets the timeout value.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            var objWebRequest = base.GetWebRequest(address);
            // Applied to every request created, so changing Timeout after construction affects
            // later requests.
            objWebRequest.Timeout = this.Timeout;
            return objWebRequest;
        }
    }
}
