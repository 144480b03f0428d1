using System;
using System.Reflection;
using System.Threading;
using SyraTro.Data.Query;
using SyraTro.Logging;

namespace SyraTro.SrbDataAccess
{
    /// <summary>
    /// Class that provides the SRB client/server functionality
    /// </summary>
    public class LanladorApplication : lanlador.lanladorApp //The LANLADOR library is derived to provide client/server functionality
    {
        //The Amass data access object
        private QUABERIADataQuery dataAccess;
        //Server component shared by all the clients. This class listens to the client socket, interprets input and provides response.
        private SrbInterface server_comp;
        //The name of the application that used this connection
        private string appName;
        //The main thread syncronization context object. This class must be created in the main thread. In case if it was not, create a new one.
        private SynchronizationContext syncContext;

        /// <summary>
        /// The constructor of the class
        /// </summary>
        /// <param name="currAppName"></param>
        public LanladorApplication(string currAppName)
        {
            appName = currAppName;
            //Get the synchronization context and make sure it was created in the main thread and runs exclusively in this thread.
            syncContext = SynchronizationContext.Current; 
            // On a thread with no context a dispatcher-based one is installed, so later code on
            // this thread sees a non-null context.
            if (syncContext == null)
            {
                try
                {
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext());
                }
                // Mono's WindowsBase has no dispatcher context: the thread then keeps none, and
                // completions and events run on pool threads.
                catch (NotImplementedException) { }
                syncContext = SynchronizationContext.Current;
            }
            dataAccess = new QUABERIADataQuery();
            bool connected = false;
            // Each failed attempt sleeps 15 seconds before the elapsed check, so with a 30 second
            // limit two attempts are made (at about 0 and 15 seconds) and the loop can run
            // somewhat past the limit.
            double secIntervalAttempted = 30; //time that the component spends trying to create QUABERIADataQuery object
            DateTime dtStarted = DateTime.Now;
            //attempt to create an Amass connection and stay in the loop until get one or timeout has passed.
            do
            {
                // Only the connection at index 0 is tried.
                connected = dataAccess.ConnectByIndex(0);
                if (!connected)
                {
                    Log.Save(Log.LogType.CONSOLE, Log.LogLevel.WARN, this, "LanladorApplication", "HERE1");
                    System.Threading.Thread.Sleep(15000);
                }
                // A success breaks before any elapsed-time check, so a connection made after the
                // limit still counts.
                if (connected)
                {
                    break;
                }
                else
                {
                    double timePassed = (DateTime.Now - dtStarted).TotalSeconds;
                    if (timePassed >= secIntervalAttempted)
                    {
                        break;
                    }
                }
            } while (true);
            //Just report Amass db connection status
            if (!connected)
            {
                Log.Save(Log.LogType.CONSOLE, Log.LogLevel.ERROR, this, "LanladorApplication", "HERE2");
                // The placeholders are printed literally because no arguments are passed.
                Write2Console("{0} during {1} seconds was not able to create Amass object");
            }
            else
            {
                Log.Save(Log.LogType.CONSOLE, Log.LogLevel.DEBUG, this, "LanladorApplication", "HERE2");
                Write2Console("{0} connected to Amass successfully");
            }
            //Now initialize the LANLADOR and after that the server component can be started
            if (connected)
            {
                base.setprogname(appName); //sets the name of the application to appName
                // The lanlador instance name is the prefix joined with appName, e.g. "srbConnection" +
                // "X" gives "srbConnectionX".
                base.init("srbConnection" + appName, "", "", null, null, null); //LANLADOR initialization
                // OnStartup is launched from run(), so dataAccess and appName must be set before
                // this call.
                base.run(); //the run() function runs the LANLADOR listener thread that launches the OnStartup() function.
            }
        }

        /// <summary>
        /// This function is launched by LANLADOR. Now the server is started
        /// </summary>
        protected override void OnStartup()
        {
            Write2Console("srbConnection" + appName + " started on startup function");
            //Load the config file
            string fname = new System.Uri(new System.Uri(Assembly.GetEntryAssembly().Location), @"SrbDataAccessConfig.xml").LocalPath;
            SrbInterfaceConfig srbConfig = new SrbInterfaceConfig(System.IO.Path.GetDirectoryName(fname));
            if (srbConfig != null)
            {
                // If loading fails no server is created, so server_comp stays null and OnShutdown
                // skips it.
                if (srbConfig.LoadConfigFromFile())
                {
                    //Create the server component object and start it
                    server_comp = new SrbInterface("srbInterface" + appName, srbConfig.SrbPorts, dataAccess);
                    server_comp.start();
                    // Returning here keeps the failure message for the unconfigured case only.
                    return;
                }
            }
            Write2Console("srbConnection" + appName + " not configured successfully");
        }

        /// <summary>
        /// The function is called on confirming shutdown by LANLADOR.
        /// </summary>
        protected override void OnShutdown()
        {
            Write2Console("srbConnection" + appName + " started to shut down");
            // The server is stopped before the data access it was given is terminated, so it never
            // works on a terminated connection.
            if (server_comp != null)
            {
                server_comp.finish();
            }
            if (dataAccess != null)
            {
                dataAccess.Terminate();
            }
        }
        static void Write2Console(string text)
        {
            DateTime now = DateTime.Now;
            // Prints time of day with milliseconds, e.g. 14:05:09.007, without the date.
            Console.WriteLine(now.ToString("HH:mm:ss") + "." + now.Millisecond.ToString("000") + " " + text);
        }
    }
}
