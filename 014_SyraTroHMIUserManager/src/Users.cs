using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

using System.Xml.Linq;

namespace SyraTro.HMI.UserManager
{
    /// <summary>
    /// class for handling user storage
    /// </summary>
    public class Users : ObservableCollection<User>
    {
        private bool _coded;

        private UserProfiles myUserprofiles;

        /// <summary>
        /// dummy constructor
        /// </summary>
        public Users()
        {
            CurrendUser = new User();
        }

        /// <summary>
        /// constructor with real coded archive
        /// </summary>
        /// <param name="theFileName">file name of the file</param>
        /// <param name="theArchiveName">Archive name of the file</param>
        /// <param name="iscoded">true if coded</param>
        public Users(string theFileName, string theArchiveName, bool iscoded)
            : this ()
        {
            FileName = theFileName;
            ArchivName = theArchiveName;
            _coded = iscoded;
        }

        /// <summary>
        /// full constructor
        /// </summary>
        /// <param name="theFileName">file name of the file</param>
        /// <param name="theArchiveName">Archive name of the file</param>
        /// <param name="iscoded">true if coded</param>
        /// <param name="theUserprofiles">userprofiles associated with this archive</param>
        public Users(string theFileName, string theArchiveName, bool iscoded, UserProfiles theUserprofiles)
            : this (theFileName, theArchiveName, iscoded)
        {
            myUserprofiles = theUserprofiles;
        }

        /// <summary>
        /// auto property for current user
        /// </summary>
        public User CurrendUser { get;  set; }

        /// <summary>
        /// auto property for modified user
        /// </summary>
        public User ModifiedUser { get; set; }

        /// <summary>
        /// auto property for file name
        /// </summary>
        public string FileName { get;  set; }

        /// <summary>
        /// auto property for archive name
        /// </summary>
        public string ArchivName { get;  set; }


        private void InitNewUser(string aName, string aPassword, bool auto)
        {
            ModifiedUser = new User(aName, aPassword, auto);
            this.Add(ModifiedUser);
        }

        private void ControlAutoLogon()
        {
            if (ModifiedUser != null && ModifiedUser.AutoLogin)
            {
                foreach (User u in this)
                {
                    if (u.Name != ModifiedUser.Name)
                    {
                        if (u.AutoLogin)
                        {
                            u.AutoLogin = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// intended to avoid new save after save and nothing changed
        /// </summary>
        private void SetNotModified()
        {
            foreach (User u in this)
            {
                u.isModified = false;
            }
        }

        /// <summary>
        /// searches a single user via name
        /// </summary>
        /// <param name="aName">name of user to search</param>
        /// <returns>new user if not found or the user if found</returns>
        public User Find(string aName)
        {
            User ret = new User();

            foreach (User u in this)
            {
                if (u.Name.ToUpper() == aName.ToUpper())
                {
                    ret = u;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// searches index of user given
        /// </summary>
        /// <param name="Name">name of user to search for index</param>
        /// <returns>index in combo box</returns>
        public int GetSelectedIndex(string Name)
        {
            int ret = -1;
            int PosFound = 0;
            foreach (User u in this)
            {
                if (Name == u.Name)
                {
                    ret = PosFound;
                    break;
                }
                PosFound++;
            }
            return ret;
        }

        /// <summary>
        /// load data from disc
        /// </summary>
        /// <returns>true if ok</returns>
        public bool LoadFromDisc()
        {
            this.Clear();
            
            User u;
            try
            {
                XElement root = this.OpenFromDisc();
                if (root != null)
                {
                    if (root.Name == "Users")
                    {
                        var userElements = root.Elements("User");
                        foreach (XElement element in userElements)
                        {
                            u = new User();
                            u.Load(element);
                            if (u.Name.Length > 0)
                            {
                                this.Add(u);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Log.Save(Logging.Log.LogType.LogSystem, Logging.Log.LogLevel.LogWarning,
                    this, "LoadFromDisc", e.ToString());
            }


            u = new User();
            u = Find(u.sSupervisor);
            if (u.Name.Length == 0)
            {
                //create this user if not exists
                if (myUserprofiles == null)
                {
                    myUserprofiles = new UserProfiles();
                }
                myUserprofiles.InitNewProfile(u.sSupervisor, (uint)User.eRights.RIGHT_ALL);

                this.InitNewUser(u.sSupervisor, Properties.Settings.Default.SupervisorPassword, u.sSupervisor);
            }


            return true;
        }

        /// <summary>
        /// save data to disc
        /// </summary>
        /// <param name="coded">true to use file 'compression'</param>
        /// <returns>true of ok</returns>
        public bool SaveToDisc(bool coded)
        {
            this.ControlAutoLogon();

            try
            {
                XDocument root = new XDocument();
                XElement uroot = new XElement("Users");
                foreach (User user in this)
                {
                    XElement xml = user.Save("User");
                    uroot.Add(xml);
                }

                root.Add(uroot);

                Ascii85 a85 = new Ascii85(this.FileName);
                a85.Encode(root, coded);

                SetNotModified();
            }
            catch (Exception e)
            {
                Logging.Log.Save(Logging.Log.LogType.LogSystem, Logging.Log.LogLevel.LogWarning,
                    this, "LoadFromDisc", e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// logs a give user in and sets in to CurrentUser
        /// </summary>
        /// <param name="aUserName">UserName to log in</param>
        /// <param name="aPassWord">PassWord To log in</param>
        /// <returns>the username if logged in, else an empty string</returns>
        public string Login(string aUserName, string aPassWord)
        {
            User tmpUser = Find(aUserName);
            if (tmpUser.Name.Length > 0)
            {
                if (tmpUser.PassWord == aPassWord)
                {
                    this.CurrendUser = tmpUser;
                    return tmpUser.Name;
                }
            }
            return "";
        }


        /// <summary>
        /// retrieves the current 'auto' login user
        /// </summary>
        /// <returns>default user if no user is defined or the default user"></returns>
        public User GetDefaultUser()
        {
            User ret = new User();

            foreach (User u in this)
            {
                if (u.AutoLogin)
                {
                    ret = u;
                }
            }

            return ret;
        }

        /// <summary>
        /// deletes a user from this particular archive
        /// </summary>
        /// <param name="aUser">user to delete</param>
        public void DeleteUser(User aUser)
        {
            if (ModifiedUser != null && aUser.Name == ModifiedUser.Name)
            {
                ModifiedUser = CurrendUser;
            }
            this.Remove(aUser);
        }

        public XElement OpenFromDisc()
        {
            Ascii85 a85 = new Ascii85(this.FileName);
            MemoryStream ms = a85.Decode(_coded);

            return XElement.Load(ms);
        }

        /// <summary>
        /// sets a new user into collection
        /// </summary>
        /// <param name="aName">name of new user</param>
        /// <param name="aPassword">password of new user</param>
        /// <param name="aProfile">name of profile to be assigned to user</param>
        public void InitNewUser(string aName, string aPassword, string aProfile)
        {
            if (myUserprofiles == null)
            {
                myUserprofiles = new UserProfiles();
            }
            this.InitNewUser(aName, aPassword, false);
            UserProfile newprofile = myUserprofiles.InitNewProfile(aProfile, HMI.UserManager.User.LevelOperator);
            ModifiedUser.SetProfile(newprofile);
        }

        public bool CheckNewUserOK()
        {
            bool ret = true;
            for (int i = 0; i < this.Count - 1; i++ )
            {
                if (ModifiedUser.Name.ToUpper() == this[i].Name.ToUpper())
                {
                     ret = false;
                }
            }
            return ret;
        }
    }
}
