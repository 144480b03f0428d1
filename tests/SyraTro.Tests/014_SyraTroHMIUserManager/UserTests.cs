using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SyraTro.HMI.UserManager;
using Xunit;

namespace SyraTro.Tests
{
    public class UserTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "syratro-users-" + Guid.NewGuid().ToString("N"));

        public UserTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        private string F(string name) => Path.Combine(_dir, name);

        // The user manager page adds a user with a profile and saves the list; the login window reads it back.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AddedUserLogsInWithItsPasswordAndKeepsItsRights(bool coded)
        {
            var profiles = new UserProfiles(F("UserProfiles.xml"), coded);
            profiles.InitNewProfile("Operator", (uint)(User.eRights.RIGHT_EDITREEL_EDITMODE | User.eRights.RIGHT_CUTREEL));
            var users = new Users(F("Users.xml"), F("UsersArchiv.xml"), coded, profiles);
            users.InitNewUser("Anna", "4711", "Operator");
            Assert.True(users.SaveToDisc(coded));
            Assert.Equal(coded, File.ReadAllText(F("Users.xml")).StartsWith("<~"));

            var login = new Users(F("Users.xml"), F("UsersArchiv.xml"), coded);
            Assert.True(login.LoadFromDisc());
            Assert.Equal(new[] { "Anna", "Supervisor" }, login.Select(u => u.Name).OrderBy(n => n));
            Assert.Equal("", login.CurrendUser.Name);
            login.Login("anna", "wrong");
            Assert.Equal("", login.CurrendUser.Name);
            login.Login("anna", "4711");

            User anna = login.CurrendUser;
            Assert.Equal("Anna", anna.Name);
            Assert.False(anna.isModified);
            Assert.True(anna.has_RIGHT_EDITREEL_EDITMODE());
            Assert.True(anna.has_RIGHT_CUTREEL());
            Assert.False(anna.has_RIGHT_EDITREEL_REWINDMODE());
            Assert.False(anna.has_ALL_RIGHTS());
        }

        // A profile stored before a right was added lacks that right; loading it must not grant it.
        [Fact]
        public void RightMissingFromTheStoredProfileIsNotGranted()
        {
            File.WriteAllText(F("Users.xml"), "<Users><User><Name>Ben</Name><PassWord>1</PassWord><Profile><Name>Operator</Name><UserRights>" +
                "<UserRight><Name>CutReel</Name><Description>CutReel</Description><IsAssigned>true</IsAssigned></UserRight>" +
                "</UserRights></Profile></User></Users>");
            var users = new Users(F("Users.xml"), F("UsersArchiv.xml"), false);
            Assert.True(users.LoadFromDisc());

            User ben = users.Find("Ben");
            Assert.True(ben.has_RIGHT_CUTREEL());
            Assert.False(ben.has_RIGHT_ADMINREELS());
            Assert.False(ben.has_RIGHT_SKIPDEFECTS());
        }

        [Fact]
        public void MissingUserListGivesTheSupervisorWithTheDefaultPasswordAndAllRights()
        {
            var users = new Users(F("none.xml"), F("UsersArchiv.xml"), false);
            users.LoadFromDisc();

            User supervisor = users.Single();
            Assert.Equal(supervisor.sSupervisor, supervisor.Name);
            Assert.Equal(supervisor.Name, users.Login(supervisor.Name, "1234"));
            Assert.Same(supervisor, users.CurrendUser);
            Assert.True(supervisor.has_ALL_RIGHTS());
        }

        [Fact]
        public void LoginWithAWrongPasswordGivesNoName()
        {
            var users = new Users(F("none.xml"), F("UsersArchiv.xml"), false);
            users.LoadFromDisc();

            Assert.Equal("", users.Login(users.Single().Name, "wrong"));
        }

        // The OK button's checks of a new or changed user.
        [Fact]
        public void NewUserNeedsANameAMatchingConfirmationAndAFreeName()
        {
            var users = new Users(F("Users.xml"), F("UsersArchiv.xml"), false, new UserProfiles());
            users.LoadFromDisc();
            users.InitNewUser("", "", "empty");
            User user = users.ModifiedUser;
            Assert.Equal(1, user.ConfirmPassWd());

            user.Name = "SUPERVISOR";
            user.PassWord = "9";
            Assert.Equal(3, user.ConfirmPassWd());
            user.ConfirmPassword = "9";
            Assert.Equal(0, user.ConfirmPassWd());
            Assert.False(users.CheckNewUserOK());

            user.Name = "Ben";
            Assert.True(users.CheckNewUserOK());
        }

        [Fact]
        public void SavingKeepsOnlyTheLastChangedAutoLoginUser()
        {
            var users = new Users(F("Users.xml"), F("UsersArchiv.xml"), false, new UserProfiles());
            users.LoadFromDisc();
            users.Find("Supervisor").AutoLogin = true;
            users.InitNewUser("Ben", "1", "empty");
            users.ModifiedUser.AutoLogin = true;
            users.SaveToDisc(false);

            var login = new Users(F("Users.xml"), F("UsersArchiv.xml"), false);
            login.LoadFromDisc();
            Assert.Equal("Ben", login.GetDefaultUser().Name);
            Assert.False(login.Find("Supervisor").AutoLogin);
        }

        // A list read back from a file that already holds the supervisor, with no profiles, is saved, loses a user and gains one
        // before any user was chosen for editing.
        [Fact]
        public void ListLoadedWithTheSupervisorIsSavedAndEditedBeforeAUserIsChosen()
        {
            var first = new Users(F("Users.xml"), F("UsersArchiv.xml"), false, new UserProfiles());
            first.LoadFromDisc();
            first.InitNewUser("Ben", "1", "empty");
            first.SaveToDisc(false);

            var users = new Users(F("Users.xml"), F("UsersArchiv.xml"), false);
            users.LoadFromDisc();
            Assert.True(users.SaveToDisc(false));
            users.DeleteUser(users.Find("Ben"));
            users.InitNewUser("Cleo", "2", "empty");
            Assert.Equal(new[] { "Supervisor", "Cleo" }, users.Select(u => u.Name));
            Assert.Equal("empty", users.ModifiedUser.Profile.Name);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void EachActionIsAppendedToTheArchive(bool coded)
        {
            var user = new User("Ben", "1", false);
            user.SaveToArchiv("UserCreated", F("UsersArchiv.xml"), coded);
            user.SaveToArchiv("UserDeleted", F("UsersArchiv.xml"), coded);

            XElement archive = XElement.Load(new Ascii85(F("UsersArchiv.xml")).Decode(coded));
            Assert.Equal(new[] { "UserCreated", "UserDeleted" }, archive.Elements().Select(e => e.Name.LocalName));
            Assert.All(archive.Elements(), e => Assert.Equal("Ben", e.Element("Name").Value));
        }
    }
}
