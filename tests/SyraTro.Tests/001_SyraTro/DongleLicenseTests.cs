using SyraTro.HASPDongle;
using Xunit;

namespace SyraTro.Tests
{
    // The HASP stand-in finds no dongle: the licence checks must refuse.
    public class DongleLicenseTests
    {
        [Fact]
        public void SingleLicenseServerReportsNoDongle()
        {
            var server = new DongleSingleLicenseServer();

            Assert.False(server.IsDongleOn());
            DongleLicenseDetails details;
            LicenseStatus status = server.CheckAndGetLicenseInfo(out details);
            Assert.Equal(LicenseStatus.NoLicenseAvailable, status);
            Assert.Null(details);
            Assert.StartsWith("<DongleMsg> NO Dongle Connected", server.DongleMessage());
        }

        [Fact]
        public void MultiLicenseServerGivesAClientNoLicence()
        {
            var server = new DongleMultiLicenseServer();
            DongleLicenseDetails details;

            LicenseStatus first = server.CheckAndGetLicenseInfoForClient("client-1", "station-1", out details);
            LicenseStatus again = server.CheckAndGetLicenseInfoForClient("client-1", "station-1", out details);

            // 003's DataQuery turns the server's Error (and only it) into NO_LICENSE.
            Assert.Equal(LicenseStatus.Error, first);
            Assert.Equal(LicenseStatus.Error, again);
            Assert.NotEqual(LicenseStatus.Ok, first);
            Assert.Null(details);
            Assert.Empty(server.ClientList);
            Assert.False(server.CheckDongle());
            Assert.Equal(-10, server.NBLicensesRemain);
            Assert.Equal(string.Empty, server.DongleSerialId);
        }
    }
}
