/*
 * Makes every WebClient request use a timeout in milliseconds, 20000 unless Timeout is changed.
 */
using System;
using System.Net;

namespace SyraTro.Data {

    public class TimedWebClient : WebClient {
        public TimedWebClient() {
            this.Timeout = 20000;
        }

        public int Timeout { 
            get; 
            set; 
        }

        protected override WebRequest GetWebRequest(Uri address) {
            WebRequest w = base.GetWebRequest(address);
            // Read per request, so a new Timeout affects later requests.
            w.Timeout = this.Timeout;
            return w;
        }
   }
}
