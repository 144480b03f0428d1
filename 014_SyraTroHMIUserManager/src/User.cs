using System;
using System.IO;
using System.Xml.Linq;

namespace SyraTro.HMI.UserManager
{
    /// <summary>
    /// a single user: name, password, auto login and the profile holding the user's rights
    /// </summary>
    public class User
    {
        /// <summary>
        /// rights as bits; UserProfile.InitProfile grants a right when its bit is set
        /// </summary>
        [Flags]
        public enum eRights : uint
        {
            RIGHT_NONE = 0x00000,
            RIGHT_PASSWORD_ADMIN = 0x00001,
            RIGHT_USER_ADMIN = 0x00002,
            RIGHT_BASICSETTINGS_ADMIN = 0x00004,
            RIGHT_BASICSETTINGS_USER = 0x00008,
            RIGHT_REWINDERSETTINGS_ADMIN = 0x00010,
            RIGHT_REWINDERSETTINGS_USER = 0x00020,
            RIGHT_EDITREEL_EDITMODE = 0x00040,
            RIGHT_EDITREEL_REWINDMODE = 0x00080,
            RIGHT_SKIPDEFECTS = 0x00100,
            RIGHT_REWINDNONEDITEDREELS = 0x00200,
            RIGHT_DELETEREEL = 0x00400,
            RIGHT_ADMINREELS = 0x00800,
            RIGHT_REPORTSETTINGS_ADMIN = 0x01000,
            RIGHT_REPORTSETTINGS_USER = 0x02000,
            RIGHT_EDITLANES = 0x04000,
            RIGHT_CUTREEL = 0x08000,
            RIGHT_FILTERDEFECTS = 0x10000,
            RIGHT_ALL = 0x1FFFF
        }

        /// <summary>
        /// rights of a profile created for a new user, the same as the default "Operator" profile
        /// </summary>
        public static uint LevelOperator = (uint)eRights.RIGHT_BASICSETTINGS_USER;

        public readonly string sSupervisor = "Supervisor";
        public readonly string sNewUser = "NewUser";

        // names (and descriptions) of the rights in a profile
        public readonly string RIGHT_PASSWORD_ADMIN = "PasswordAdmin";
        public readonly string RIGHT_USER_ADMIN = "UserAdmin";
        public readonly string RIGHT_BASICSETTINGS_ADMIN = "BasicSettingsAdmin";
        public readonly string RIGHT_BASICSETTINGS_USER = "BasicSettingsUser";
        public readonly string RIGHT_REWINDERSETTINGS_ADMIN = "RewinderSettingsAdmin";
        public readonly string RIGHT_REWINDERSETTINGS_USER = "RewinderSettingsUser";
        public readonly string RIGHT_EDITREEL_EDITMODE = "EditReelEditMode";
        public readonly string RIGHT_EDITREEL_REWINDMODE = "EditReelRewindMode";
        public readonly string RIGHT_SKIPDEFECTS = "SkipDefects";
        public readonly string RIGHT_REWINDNONEDITEDREELS = "RewindNonEditedReels";
        public readonly string RIGHT_DELETEREEL = "DeleteReel";
        public readonly string RIGHT_ADMINREELS = "AdminReels";
        public readonly string RIGHT_REPORTSETTINGS_ADMIN = "ReportSettingsAdmin";
        public readonly string RIGHT_REPORTSETTINGS_USER = "ReportSettingsUser";
        public readonly string RIGHT_EDITLANES = "EditLanes";
        public readonly string RIGHT_CUTREEL = "CutReel";
        public readonly string RIGHT_FILTERDEFECTS = "FilterDefects";

        private string _name = string.Empty;
        private string _passWord = string.Empty;
        private string _confirmPassword = string.Empty;
        private bool _autoLogin;
        private bool _modified;

        public User()
        {
            Profile = new UserProfile();
        }

        public User(string aName, string aPassWord, bool autoLogin)
            : this()
        {
            _name = aName;
            _passWord = aPassWord;
            _confirmPassword = aPassWord;
            _autoLogin = autoLogin;
        }

        public string Name
        {
            get { return _name; }
            set { if (_name != value) { _name = value; _modified = true; } }
        }

        public string PassWord
        {
            get { return _passWord; }
            set { if (_passWord != value) { _passWord = value; _modified = true; } }
        }

        /// <summary>
        /// second entry of the password, not stored
        /// </summary>
        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set { if (_confirmPassword != value) { _confirmPassword = value; _modified = true; } }
        }

        public bool AutoLogin
        {
            get { return _autoLogin; }
            set { if (_autoLogin != value) { _autoLogin = value; _modified = true; } }
        }

        public UserProfile Profile { get; private set; }

        /// <summary>
        /// true if the user or a right of the profile was changed; setting it sets both
        /// </summary>
        public bool isModified
        {
            get { return _modified || Profile.isModified; }
            set { _modified = value; Profile.isModified = value; }
        }

        public void SetProfile(UserProfile aProfile)
        {
            Profile = aProfile;
            _modified = true;
        }

        /// <summary>
        /// checks the input of the user
        /// </summary>
        /// <returns>0 ok, 1 name missing, 3 password and confirmation differ (2, a name taken, is checked by Users.CheckNewUserOK)</returns>
        public int ConfirmPassWd()
        {
            if (Name.Trim().Length == 0)
            {
                return 1;
            }
            if (PassWord != ConfirmPassword)
            {
                return 3;
            }
            return 0;
        }

        public void Load(XElement XUser)
        {
            _name = (string)XUser.Element("Name") ?? string.Empty;
            _passWord = (string)XUser.Element("PassWord") ?? string.Empty;
            _confirmPassword = _passWord;
            _autoLogin = (bool?)XUser.Element("AutoLogin") ?? false;
            Profile = new UserProfile();
            if (XUser.Element("Profile") != null)
            {
                Profile.Load(XUser.Element("Profile"));
            }
            isModified = false;
        }

        public XElement Save(string tag)
        {
            XElement XUser = new XElement(tag);
            XUser.Add(new XElement("Name", Name));
            XUser.Add(new XElement("PassWord", PassWord));
            XUser.Add(new XElement("AutoLogin", AutoLogin));
            XUser.Add(Profile.SaveToDoc());
            return XUser;
        }

        /// <summary>
        /// appends the user with the action and the time to the archive file
        /// </summary>
        public void SaveToArchiv(string action, string archiveFile, bool coded)
        {
            Ascii85 a85 = new Ascii85(archiveFile);
            XElement root = File.Exists(archiveFile) ? XElement.Load(a85.Decode(coded)) : new XElement("UsersArchiv");
            XElement entry = Save(action);
            entry.Add(new XAttribute("Time", DateTime.Now.ToString("s")));
            root.Add(entry);
            a85.Encode(new XDocument(root), coded);
        }

        private bool has_RIGHT(string aRight)
        {
            foreach (UserRight r in Profile)
            {
                if (r.Name == aRight && r.IsAssigned)
                {
                    return true;
                }
            }
            return false;
        }

        public bool has_ALL_RIGHTS()
        {
            foreach (string r in new string[] { RIGHT_PASSWORD_ADMIN, RIGHT_USER_ADMIN, RIGHT_BASICSETTINGS_ADMIN, RIGHT_BASICSETTINGS_USER,
                RIGHT_REWINDERSETTINGS_ADMIN, RIGHT_REWINDERSETTINGS_USER, RIGHT_EDITREEL_EDITMODE, RIGHT_EDITREEL_REWINDMODE, RIGHT_SKIPDEFECTS,
                RIGHT_REWINDNONEDITEDREELS, RIGHT_DELETEREEL, RIGHT_ADMINREELS, RIGHT_REPORTSETTINGS_ADMIN, RIGHT_REPORTSETTINGS_USER,
                RIGHT_EDITLANES, RIGHT_CUTREEL, RIGHT_FILTERDEFECTS })
            {
                if (!has_RIGHT(r))
                {
                    return false;
                }
            }
            return true;
        }

        public bool has_RIGHT_ADMINREELS() { return has_RIGHT(RIGHT_ADMINREELS); }
        public bool has_RIGHT_CUTREEL() { return has_RIGHT(RIGHT_CUTREEL); }
        public bool has_RIGHT_EDITREEL_EDITMODE() { return has_RIGHT(RIGHT_EDITREEL_EDITMODE); }
        public bool has_RIGHT_EDITREEL_REWINDMODE() { return has_RIGHT(RIGHT_EDITREEL_REWINDMODE); }
        public bool has_RIGHT_REWINDNONEDITEDREELS() { return has_RIGHT(RIGHT_REWINDNONEDITEDREELS); }
        public bool has_RIGHT_SKIPDEFECTS() { return has_RIGHT(RIGHT_SKIPDEFECTS); }
    }
}
