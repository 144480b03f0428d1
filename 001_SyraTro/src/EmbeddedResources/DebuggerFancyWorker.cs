using System;
using System.Runtime.InteropServices;
using System.Text;

namespace EmbeddedResources
{
    class NativeMethods
    {

        internal delegate int QueryProcessInfoDelegate(IntPtr ProcessHandle,
            int ProcessInformationClass, ProcessBasicInformation ProcessInformation, uint ProcessInformationLength, out uint ReturnLength);


        [StructLayout(LayoutKind.Sequential)]
        internal class ProcessBasicInformation {

            internal IntPtr ExitStatus;           // reserved (i.e. ExitStatus)
            internal IntPtr PebBaseAddress;           // PPEB PebBaseAddress;
            internal IntPtr AffinityMask;           // ULONG_PTR AffinityMask;
            internal IntPtr BasePriority;           // reserved, KPRIORITY BasePriority;
            internal IntPtr UniqueProcessId;           // reserved (also, PID)
            internal IntPtr InheritedFromUniqueProcessId;           // ULONG_PTR ParentProcessId

        };


        internal delegate int QueryDebugPortDelegate(IntPtr ProcessHandle,

            int ProcessInformationClass, out uint debugPort, uint ProcessInformationLength,
                out uint ReturnLength);

        internal delegate int RemoteDebuggerPresentDelegate(IntPtr hProcess,
            ref int pbDebuggerPresent);
        internal delegate int EnumWindowsDelegate(WindowEnumCallback lpEnumFunc, IntPtr lParam);
        internal delegate int WindowEnumCallback(IntPtr wnd, IntPtr lParam);

        [DllImport("kernel32.dll", EntryPoint="SetLastError", ExactSpelling=true)]
        internal static extern void SetLastError(uint errorCode);

        [DllImport("kernel32.dll", EntryPoint="CloseHandle", ExactSpelling = true)]
        internal static extern int CloseHandle(IntPtr handle);


        [DllImport("kernel32.dll", EntryPoint="OpenProcess", ExactSpelling = true)]
        internal static extern IntPtr OpenProcess(uint desiredAccess, int inheritHandle, uint processId);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessId", ExactSpelling = true)]
        internal static extern uint GetCurrentProcessId();

        [DllImport("kernel32.dll", EntryPoint="LoadLibrary", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", EntryPoint="GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern QueryProcessInfoDelegate GetQueryInformationProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern QueryDebugPortDelegate GetQueryDebugPortProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint="GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern RemoteDebuggerPresentDelegate GetRemoteDebuggerProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint="GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern IsDebuggerPresentDelegate GetIsDebuggerPresentProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint="GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern OutputDebugStringDelegate GetOutputDebugStringProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint="GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern EnumWindowsDelegate GetEnumWindowsProcAddress(IntPtr module, string procName);

        [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto)]
        internal static extern int GetClassName(IntPtr window, StringBuilder className, int maxCount);

        private static int CheckWindowClass(IntPtr window, IntPtr lParam)
        {
            string[] classNames = new string[] { StringTable.ReadString(7791) };
            string windowTitle = GetWindowClassName(window);
            foreach (string name in classNames)
            {
                if (string.Compare(windowTitle, name, true) == 0)
                {
                    windowFound = true;
                    return 0;
                }
            }
            return 1;
        }

       internal static string GetWindowClassName(IntPtr window)
        {
            StringBuilder sb = new StringBuilder(0x100);
            int length = GetClassName(window, sb, sb.Capacity);
            return sb.ToString();
        }

        internal static void ThrowIfDebuggerAttached()
        {
            bool flag = IsDebuggerAttached();
            if (flag)
            {
                string kernelDll = StringTable.ReadString(7806);
                throw new Exception(string.Format(StringTable.ReadString(7823), kernelDll));
            }
        }

 

        internal static bool IsDebuggerAttached()
        {
            try
            {
                bool flag = System.Diagnostics.Debugger.IsAttached;
                if (flag)
                {
                    return true;
                }
                IntPtr kernelModule = LoadLibrary(StringTable.ReadString(7950));
                IsDebuggerPresentDelegate isDebuggerPresent = GetIsDebuggerPresentProcAddress(kernelModule, StringTable.ReadString(7975));
                if (isDebuggerPresent != null)
                {
                    int ret = isDebuggerPresent();
                    bool flag2 = ret != 0;
                    if (flag2)
                    {
                        return true;
                    }
                }
                uint processId = GetCurrentProcessId();
                IntPtr processHandle = OpenProcess(1024U, 0, processId);
                bool flag3 = processHandle != IntPtr.Zero;
                if (flag3)
                {
                    try
                    {
                        RemoteDebuggerPresentDelegate checkRemoteDebugger = GetRemoteDebuggerProcAddress(kernelModule, StringTable.ReadString(8010));
                        bool flag4 = checkRemoteDebugger != null;
                        if (flag4)
                        {
                            int num = 0;
                            int result = checkRemoteDebugger(processHandle, ref num);
                            bool flag5 = result != 0 && num != 0;
                            if (flag5)
                            {
                                return true;
                            }
                        }
                    }
                    finally
                    {
                        CloseHandle(processHandle);
                    }
                }
                bool flag6 = false;
                try
                {
                    int closeResult = CloseHandle(new IntPtr(1));
                }
                catch
                {
                    flag6 = true;
                }
                bool flag7 = flag6;
                if (flag7)
                {
                    return true;
                }
                try
                {
                    IntPtr userModule = LoadLibrary(StringTable.ReadString(8063));
                    EnumWindowsDelegate enumWindows = GetEnumWindowsProcAddress(userModule, StringTable.ReadString(8084));
                    bool flag8 = enumWindows != null;
                    if (flag8)
                    {
                        windowFound = false;
                        int enumResult = enumWindows(new WindowEnumCallback(CheckWindowClass), IntPtr.Zero);
                        bool flag9 = windowFound;
                        if (flag9)
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
            return false;
        }

        private static bool windowFound;
        internal const uint QueryRightsFlag = 1024U;
        internal const uint SecondaryRightsFlag = 64U;
        internal const int NoFlags = 0;

        internal delegate int IsDebuggerPresentDelegate();

        internal delegate void OutputDebugStringDelegate([MarshalAs(UnmanagedType.LPStr)]string lpOutputString);
    }
}

namespace SyraTro.Data
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using SyraTro.Reel;
    using SyraTro.Logging;
    using System.Text;


    using System.Runtime.Serialization;
    using System.Collections.Generic;

    public class Binds
    {
        public Binds() { }

        /// <summary>
        /// Address of the data server's order administration service: {0} = server IP, {1} = port.
        /// </summary>
        public static readonly string GetStreamBindingUri = "net.tcp://{0}:{1}/ReelAdminAccess";

        /// <summary>
        /// Base address a program serves its own services under, on this machine: {0} = port; each
        /// service's name follows it.
        /// </summary>
        public static readonly string GetIndividualStreamBindingUri = "net.tcp://localhost:{0}/";

        public static NetTcpBinding GetStreamBinding()
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None)
            {

                TransferMode = TransferMode.Streamed, 
                OpenTimeout = new TimeSpan(0, 0, 30), 
                SendTimeout = new TimeSpan(0, 14, 0), 
                MaxBufferPoolSize = (1024 * 1024 * 2),
                MaxBufferSize = 1024 * 1024 * 32,
                MaxReceivedMessageSize = 50 * 1024 * 1024,   // message queue
                ReaderQuotas = { 
                    MaxBytesPerRead = 10 * 1024 * 1024, 
                    MaxDepth = 32, 
                    MaxStringContentLength = 8192, 
                    MaxArrayLength = 50 * 1024 * 1024,
                    MaxNameTableCharCount = 16384 

                } 
            };

            return binding;

        }

        public static NetTcpBinding GetBufferedBinding()
        {
             NetTcpBinding binding = new NetTcpBinding(SecurityMode.None)
            {

                TransferMode = TransferMode.Buffered, 
                OpenTimeout = new TimeSpan(0, 0, 30), 
                SendTimeout = new TimeSpan(0, 14, 0), 
                MaxBufferPoolSize = (1024 * 1024 * 2),
                MaxBufferSize = 1024 * 1024 * 32,
                MaxReceivedMessageSize = 50 * 1024 * 1024,   // message queue
                ReaderQuotas = { 
                    MaxBytesPerRead = 10 * 1024 * 1024, 
                    MaxDepth = 32, 
                    MaxStringContentLength = 8192, 
                    MaxArrayLength = 50 * 1024 * 1024,
                    MaxNameTableCharCount = 16384 

                } 
            };

            return binding;

        }


    }


    [DataContract]
    public class ArchiveConfigValues 
    {
        // constructor

        public ArchiveConfigValues( bool ena, string src,string dst, int archiveAfter, int reload, int freeSpace )
        {
            Enable = ena;
            SrcPath = src;
            DstPath = dst;
            ArchivAfterDays = archiveAfter;
            ReloadedArchivAfterDays = reload;
            MinimumFreeSpaceMB = freeSpace;

        }


        [DataMember]
        public bool Enable { get; set; }

        [DataMember]
        public string SrcPath { get; set; }

        [DataMember]
        public string DstPath { get; set; }

        [DataMember]
        public int ArchivAfterDays { get; set; }

        [DataMember]
        public int ReloadedArchivAfterDays { get; set; }

        [DataMember]
        public int MinimumFreeSpaceMB { get; set; }



    }


    /// <summary>
    /// Archive Access result according to the requirements of the clients
    /// </summary>
    public enum ArchiveResult
    {
        /// The operation has successfully completed
        Ok = 0,
        /// operation is in progress
        Process,
        /// Archive already exists in the destination folder
        AlreadyExists,
        /// Not enough space on the destination device
        NotEnoughSpace,
        /// The operation aborted with C# exception
        Exception,
        /// The operation failed (no space, exception or other)
        ARCHIV_FAIL,
        /// The order is locked (being inspected) and was not archived
        ARCHIV_ORDER_LOCKED,
        ARCHIV_OK = Ok,
        ARCHIV_IN_PROGRESS = Process,
        ARCHIV_ORDER_ALREADY_EXISTS = AlreadyExists,
    }

    [ServiceContract(CallbackContract = typeof(IArchiveAccessCb))]
    public interface IArchiveAccess
    {
        /// <summary>
        /// Check if WCF connection works. Used for startup timedout check
        /// </summary>
        [PreserveReferences, OperationContract]
        bool CheckConnection();

        /// <summary>
        /// Archive the results of nongolden reels to the archive location
        /// </summary>
        /// <param name="clientId">Client's unique guid</param>
        /// <param name="orderId">Order to be archived.</param> 
        /// <returns>Returns 1 if process started, 0 if already in progress otherwise errorcode</returns>        
        [PreserveReferences, OperationContract]
        int ArchiveOrder(string clientId, string orderId);

        /// <summary>
        /// Remove the results of nongolden reels from the current database to the archive location
        /// </summary>
        /// <param name="clientId">Client's unique guid</param>
        /// <param name="orderId">Order to be removed.</param> 
        /// <returns>Returns 1 if process started, 0 if already in progress otherwise errorcode</returns>
        [PreserveReferences, OperationContract]
        int DeleteOrder(string clientId, string orderId);

        /// <summary>
        /// Reload the archived results for the given order
        /// </summary>
        /// <returns> Returns 0 if process started, 0 if already in progress otherwise errorcode</returns>
         [PreserveReferences, OperationContract]
        int ReloadOrder(string clientId, string dbPath, int dbOrderId);

         /// <summary>
         ///  Delete completely an archived order 
         /// </summary>
         [PreserveReferences, OperationContract]
         int DeleteArchivedOrder(string clientId, string dbPath, int dbOrderId);

        /// <summary>
        /// Register client connection
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RegisterClient(string clientId);

        /// <summary>
        /// Release client connection
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReleaseClient(string clientId);

    }


    /// <summary>
    ///  Callback service to the clients
    /// </summary>
    public interface IArchiveAccessCb
    {
        /// <summary>
        /// Gets the status of the archiving and reporting to the client
        /// </summary> 
        /// <param name="tokken">Uniqie operation identifier</param>
        /// <param name="res">Status of the operation</param>
        /// <param name="prog">Progress of the archiving</param>
        /// <param name="msg">Logging message text</param>
        [OperationContract(IsOneWay = true)]
        void Status(int tokken, ArchiveResult res, double prog, string msg);

    }



    [ServiceContract]
    public interface IArchiveConfig
    {
        /// <summary>
        /// Check if WCF connection works. Used for startup timedout check
        /// </summary>
        [PreserveReferences, OperationContract]
        bool CheckConnection();

        [PreserveReferences, OperationContract]
        bool SaveConfiguration(ArchiveConfigValues configVals);

        [PreserveReferences, OperationContract]
        ArchiveConfigValues GetConfiguration();




    }

    /// <summary>
    /// WCF interface for client management 
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IClientManagementCb))]
    public interface IClientManagement
    {
        /// <summary>
        /// Register client connection
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RegisterClient(string clientId);

        /// <summary>
        /// Release client connection
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ReleaseClient(string clientId);


    }



    /// <summary>
    ///  WCF Callback to client manager client
    /// </summary>
    public interface IClientManagementCb
    {

        /// <summary>
        /// Gets the updated list of order directories.  
        /// </summary>
        /// <param name="newOrders">List of order directories, that are updated</param>
        /// <param name="toDelete">Flag to notify server to reset the order cache. If true, the order has to be deleted</param>
        [OperationContract(IsOneWay = true)]
        void ChangedOrder(List<string> newOrders, bool toDelete);

        /// <summary>
        /// Called if a server change is required from the server side.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void ServerGone();

    }



}
