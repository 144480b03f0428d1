namespace SyraTro.Reel
{
    /// <summary>Exception texts of the reel data classes.</summary>
    internal static class Labels
    {
        internal const string ExceptionUnimplementedVirtual = "Virtual method not implemented for this class";
        internal const string ExceptionUnhandledXCoords = "Unhandled x coordinates";
        internal const string ExceptionUnhandledState = "Unhandled state";
        internal const string ExtendSectionWarning1 = "Section extended";
    }

    internal static class ReelVignettesConvert
    {
        internal const string ErrorBadInheriting = "Bad inheriting: method must be overridden";
    }

    internal static class ResourcesData
    {
        internal const string _NOT_IMPLEMENTED_ = "Not implemented";
    }

    /// <summary>Error ids of the reel data and their texts.</summary>
    internal static class Errors
    {
        internal const int ERR_RDATA = 1;
        internal const int ERR_RFID = 2;

        internal static string Message(int errorId)
        {
            switch (errorId)
            {
                case ERR_RDATA:
                    return "Reel data error";
                case ERR_RFID:
                    return "Reel protocol file error";
                default:
                    return "Error " + errorId;
            }
        }
    }

    internal static class ReelAppInitData
    {
        internal const string DirectoryGlue = "_";
    }

    /// <summary>Name of the calling method, for exception data.</summary>
    internal static class ParentMethod
    {
        internal static string Name
        {
            get { return new System.Diagnostics.StackFrame(1).GetMethod().Name; }
        }
    }

    /// <summary>Dividers from the protocol's length unit (mm) to the report units of statistics.</summary>
    internal enum PixLengthUnits : uint
    {
        unitPixNone = 1,
        unitOrigPix = 1,
        unitMeter = 1000,
        unitFoot = 305
    }

    internal enum ReelSide : ushort
    {
        LaneOffset = 1
    }

    internal enum ColorStatusInProtocol
    {
        undef
    }
}
