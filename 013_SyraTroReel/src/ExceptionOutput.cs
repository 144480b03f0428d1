using System;

namespace SyraTro.Reel
{
    /// <summary>
    /// Writes a caught exception to the protocol log.
    /// </summary>
    internal static class ExceptionOutput
    {
        internal static void CreateExceptionOutput(this Exception exception)
        {
            WriteProtocolLogs.WriteExceptionMessage(exception.GetType().Name + ": " + exception.Message, exception.ToString());
        }
    }
}
