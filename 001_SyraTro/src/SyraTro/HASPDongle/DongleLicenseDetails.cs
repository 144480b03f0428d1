namespace SyraTro.HASPDongle
{
    /// <summary>
    /// Licence state of a single client station.
    /// </summary>
    public enum ClientLicenseStatus
    {
        valid,
        demoMode,
        tooManyUsers,
        undef
    }


    /// <summary>
    /// Licence state for the server, including a missing dongle.
    /// </summary>
    public enum LicenseStatus
    {
        valid,
        noDongle,
        tooManyUsers,
        undef
    }
}
