using System;

namespace SyraTro.Placement
{
    /// <summary>
    /// Raised by the placement module on bad configuration, bad reel data or a PLC that does not
    /// behave as expected.
    /// </summary>
    public class PlaceModuleException : Exception
    {
        public PlaceModuleException(string message) : base(message) { }
    }

    /// <summary>
    /// Raised when the winder's PLC cannot be reached; PlaceControl then runs without a winder.
    /// </summary>
    public class WinderConnectException : PlaceModuleException
    {
        public WinderConnectException(string message) : base(message) { }
    }
}
