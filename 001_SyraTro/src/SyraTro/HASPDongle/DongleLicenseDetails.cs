/*
 * Defines two license status enums whose later names are aliases. For example, LicenseStatus.Error
 * equals NoLicenseAvailable (4), and ClientLicenseStatus.LICENSE_TIMEOUT equals demoMode (1).
 */
namespace SyraTro.HASPDongle
{
    public enum ClientLicenseStatus
    {
        valid,
        demoMode,
        tooManyUsers,
        undef,
        ERROR,
        OLD_SERVER,
        NO_LICENSE,
        OK = valid,
        NO_ERROR = valid,
        LICENSE_TIMEOUT = demoMode,
        FEATURE_ACCESS_DENIED = NO_LICENSE
    }


    public enum LicenseStatus
    {
        valid,
        noDongle,
        tooManyUsers,
        undef,
        NoLicenseAvailable,
        Warning,
        Licensed = valid,
        AlreadyAddedAndLicensed = valid,
        Ok = valid,
        ok = valid,
        Error = NoLicenseAvailable
    }
}
