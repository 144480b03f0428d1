using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace SyraTro.SrbDataAccess
{
    /// <summary>
    /// This class hosts the LANLADOR application that provides the client/server support functions
    /// </summary>
    public class LanladorInterface
    {
        /// <summary>
        /// This string contains the name of the application that uses this LANLADOR connection
        /// </summary>
        private static string appName;
        /// <summary>
        /// The constructor of the class. Runs a new thread that loads the LANLADOR library.
        /// </summary>
        /// <param name="currAppName"></param>
        public LanladorInterface(string currAppName)
        {
            //This is to resolve the path to load this assembly properly. The LANLADOR uses the root directory of the application. The application has its root in the "Server" directory.
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // The handler is attached before the listener thread starts, so lanlador assemblies that
            // fail normal probing are found when that thread first touches lanlador types.
            currentDomain.AssemblyResolve += new ResolveEventHandler(ResolveMyAssemblyEventHandler);
            // The static field carries the name to the thread; a later instance overwrites it for
            // any thread not yet read.
            appName = currAppName;
            Thread lanladorListenerThread = new Thread(SrbInterfaceThread);
            lanladorListenerThread.Start();
        }
        /// <summary>
        /// This function provides the SRB client/server functionality
        /// </summary>
        private static void SrbInterfaceThread()
        {
            //Main LANLADOR application
            if (appName != null)
            {
                new LanladorApplication(appName);
            }
        }

        /// <summary>
        /// This function resolves the path of the requested assembly. Required by LANLADOR library
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        static Assembly ResolveMyAssemblyEventHandler(object sender, ResolveEventArgs args)
        {
            // The first comma-separated part of the full assembly name is the simple name, used as
            // the file name without ".dll".
            string[] searchedAssemblyParts = args.Name.Split(','); //lanlador parts
            // If PATH is unset this is null and the following Split throws inside the resolve
            // handler.
            string amassAdditionalLoadPath = System.Environment.GetEnvironmentVariable("PATH"); //The option for LANLADOR to use. Alternative to writing a [appName].dll.config
            string[] amassPaths = amassAdditionalLoadPath.Split(new char[] { ';' });

            if (searchedAssemblyParts != null && searchedAssemblyParts.Length != 0)
            {
                if (amassPaths != null)
                {
                    // Directories are tried in PATH order and the first one holding a matching DLL
                    // wins; nonexistent entries are skipped.
                    foreach (string path in amassPaths)
                    {
                        if (Directory.Exists(path))
                        {
                            if (File.Exists(Path.Combine(path, searchedAssemblyParts[0] + ".dll")))
                            {
                                Assembly lanladorAssembly = Assembly.LoadFile(Path.Combine(path, searchedAssemblyParts[0] + ".dll"));
                                return lanladorAssembly;
                            }
                        }
                    }
                }
            }
            // Returning null lets the runtime report the load failure as usual.
            return null;
        }
    } // end of class LanladorInterface
} // end of namespace SyraTro.SrbDataAccess
