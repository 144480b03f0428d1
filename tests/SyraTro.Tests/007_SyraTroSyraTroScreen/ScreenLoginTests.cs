using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using SyraTro.HMI.UserManager;
using Xunit;

namespace SyraTro.Tests
{
    // Start-up login of the operator screen: LoginWindow reads the user list shipped in 007's config folder
    // and closes at once for its auto-login user.
    public class ScreenLoginTests
    {
        static string ThisFile([CallerFilePath] string file = "") { return file; }

        [Fact]
        public void ShippedUserListLogsTheOperatorInWithOperatorRights()
        {
            string config = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ThisFile()), "../../../007_SyraTroSyraTroScreen/config"));
            var users = new Users(Path.Combine(config, "Users.xml"), Path.Combine(config, "UsersArchiv.xml"), false);

            Assert.True(users.LoadFromDisc());
            User op = users.GetDefaultUser();
            Assert.Equal("Operator", op.Name);
            Assert.True(op.has_RIGHT_EDITREEL_EDITMODE());
            Assert.True(op.has_RIGHT_EDITREEL_REWINDMODE());
            Assert.True(op.has_RIGHT_CUTREEL());
            // A first rewind load comes back as a not-edited reel; rewinding it and skipping its defects needs these.
            Assert.True(op.has_RIGHT_REWINDNONEDITEDREELS());
            Assert.True(op.has_RIGHT_SKIPDEFECTS());
            Assert.False(op.has_RIGHT_ADMINREELS());
            Assert.False(op.has_ALL_RIGHTS());
            Assert.Equal(new[] { "Operator", "Supervisor" }, users.Select(u => u.Name).OrderBy(n => n));
            Assert.False(File.Exists(Path.Combine(config, "UsersArchiv.xml")));
        }
    }
}
