using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace SyraTro.HMI.UserManager
{
    /// <summary>
    /// for each user a profile is created
    /// the profile contains a colect with right
    /// </summary>
    public class UserProfile : ObservableCollection<UserRight>
    {
        public UserProfile()
        {
            Name = string.Empty;
        }

        public UserProfile(string aName)
        {
            Name = aName;
        }
        public string Name { get; set; }

        /// <summary>
        /// update a profile with the rights stored in a uint
        /// if the bit is set the right is granted
        /// </summary>
        /// <param name="aName"></param>
        /// <param name="Rights"></param>
        public  void InitProfile(string aName, uint Rights)
        {
            User aUser = new User();
           
            // Rights already in the profile are updated in place rather than duplicated, so
            // calling this again only changes the grants.
            Name = aName;
            // Each right is granted when its bit in Rights is set; the name is used as both Name
            // and Description, so the description is the key AddRight matches on.
            AddRight(aUser.RIGHT_PASSWORD_ADMIN, aUser.RIGHT_PASSWORD_ADMIN, Rights &  (uint)User.eRights.RIGHT_PASSWORD_ADMIN);
            AddRight(aUser.RIGHT_USER_ADMIN, aUser.RIGHT_USER_ADMIN, Rights & (uint)User.eRights.RIGHT_USER_ADMIN);
            AddRight(aUser.RIGHT_BASICSETTINGS_ADMIN, aUser.RIGHT_BASICSETTINGS_ADMIN, Rights & (uint)User.eRights.RIGHT_BASICSETTINGS_ADMIN);
            AddRight(aUser.RIGHT_BASICSETTINGS_USER, aUser.RIGHT_BASICSETTINGS_USER, Rights & (uint)User.eRights.RIGHT_BASICSETTINGS_USER);
            AddRight(aUser.RIGHT_REWINDERSETTINGS_ADMIN, aUser.RIGHT_REWINDERSETTINGS_ADMIN, Rights & (uint)User.eRights.RIGHT_REWINDERSETTINGS_ADMIN);
            AddRight(aUser.RIGHT_REWINDERSETTINGS_USER, aUser.RIGHT_REWINDERSETTINGS_USER, Rights & (uint)User.eRights.RIGHT_REWINDERSETTINGS_USER);
            AddRight(aUser.RIGHT_EDITREEL_EDITMODE, aUser.RIGHT_EDITREEL_EDITMODE, Rights & (uint)User.eRights.RIGHT_EDITREEL_EDITMODE);
            AddRight(aUser.RIGHT_EDITREEL_REWINDMODE, aUser.RIGHT_EDITREEL_REWINDMODE, Rights & (uint)User.eRights.RIGHT_EDITREEL_REWINDMODE);
            AddRight(aUser.RIGHT_SKIPDEFECTS, aUser.RIGHT_SKIPDEFECTS, Rights & (uint)User.eRights.RIGHT_SKIPDEFECTS);
            AddRight(aUser.RIGHT_REWINDNONEDITEDREELS, aUser.RIGHT_REWINDNONEDITEDREELS, Rights & (uint)User.eRights.RIGHT_REWINDNONEDITEDREELS);
            AddRight(aUser.RIGHT_DELETEREEL, aUser.RIGHT_DELETEREEL, Rights & (uint)User.eRights.RIGHT_DELETEREEL);
            AddRight(aUser.RIGHT_ADMINREELS, aUser.RIGHT_ADMINREELS, Rights & (uint)User.eRights.RIGHT_ADMINREELS);
            AddRight(aUser.RIGHT_REPORTSETTINGS_ADMIN, aUser.RIGHT_REPORTSETTINGS_ADMIN, Rights & (uint)User.eRights.RIGHT_REPORTSETTINGS_ADMIN);
            AddRight(aUser.RIGHT_REPORTSETTINGS_USER, aUser.RIGHT_REPORTSETTINGS_USER, Rights & (uint)User.eRights.RIGHT_REPORTSETTINGS_USER);

            // Rights whose bit is absent from Rights are still added, just not assigned, so every
            // profile lists the full set of rights.
            AddRight(aUser.RIGHT_EDITLANES, aUser.RIGHT_EDITLANES, Rights & (uint)User.eRights.RIGHT_EDITLANES);

            AddRight(aUser.RIGHT_CUTREEL, aUser.RIGHT_CUTREEL, Rights & (uint)User.eRights.RIGHT_CUTREEL);
            AddRight(aUser.RIGHT_FILTERDEFECTS, aUser.RIGHT_FILTERDEFECTS, Rights & (uint)User.eRights.RIGHT_FILTERDEFECTS);
        }

        /// <summary>
        /// modified has to return true if a single right has been modified
        /// if set it will set the modified flag of all rights
        /// </summary>
        public bool isModified
        {
            get
            {
                // True as soon as any single right is flagged; an empty profile always reports
                // false.
                bool retval = false;
                foreach (UserRight aRight in this)
                {
                    if (aRight.modified)
                    {
                        retval = true;
                    }

                }
                return retval;
            }
            set
            {
                // Setting false after a save clears every right's flag; setting true marks all
                // rights without changing their grants.
                foreach (UserRight aRight in this)
                {
                    aRight.modified = value;
                }
            }
        }

        /// <summary>
        /// Add a right to the profile
        /// if the right allready exits the rifht will be updated
        /// </summary>
        /// <param name="aName"></param>
        /// <param name="aDescription"></param>
        /// <param name="bIsAssigned"></param>
        public void AddRight(string aName, string aDescription, bool bIsAssigned)
        {
            UserRight aRight = new UserRight(aName, aDescription, bIsAssigned);
            bool bExisting = false;
            // Matching is by Description only, so a right with a new Name but the same Description
            // replaces the old Name instead of adding a second entry.
            foreach (UserRight aOldRight in this)
            {
                if (aOldRight.Description == aDescription)
                {
                    aOldRight.Name = aName;
                    aOldRight.IsAssigned = bIsAssigned;
                    bExisting = true;
                    break;
                }
            }
            if (!bExisting)
            {
                this.Add(aRight);
            }
        }

        public void AddRight(string aName, string aDescription, uint IIsAssigned)
        {
            // Callers pass the masked bits, e.g. 0x0040 & mask, so any nonzero result counts as
            // granted.
            AddRight(aName, aDescription, (IIsAssigned > 0));   // convert !=0 --> true; 0 --> false
        }

        /// <summary>
        /// Convenience function to make adding right easyer
        /// </summary>
        /// <param name="aRight"></param>
        private void AddRight(UserRight aRight)
        {
            AddRight(aRight.Name, aRight.Description, aRight.IsAssigned);
        }
        /// <summary>
        /// clone the profile (all rights to)
        /// </summary>
        /// <returns></returns>
        public UserProfile Clone()
        {
            // The copy holds new UserRight objects, so editing the clone leaves this profile's
            // rights untouched.
            UserProfile _profile = new UserProfile(Name);
            foreach (UserRight aRight in this)
            {
                _profile.AddRight(aRight.Name, aRight.Description, aRight.IsAssigned);
            }
            return _profile;
        }

        /// <summary>
        /// save the profile to an Xelement
        /// </summary>
        /// <returns></returns>
        public XElement SaveToDoc()
        {
            // Writes the layout that Load reads back: Name first, then the UserRights list.
            XElement XNewProfile = new XElement("Profile");
            XNewProfile.Add(new XElement("Name", Name));
            XElement XUserRights = new XElement("UserRights");
            foreach (UserRight aRight in this)
            {
                XElement XRight = aRight.SaveToFile();
                XUserRights.Add(XRight);
            }
            XNewProfile.Add(XUserRights);

            return XNewProfile;
        }

        /// <summary>
        /// save the rights of the profile to an Xelement
        /// </summary>
        /// <returns></returns>
        public XElement Save()
        {
            // Holds only the rights, without the Name element, so this output cannot be passed to
            // Load.
            XElement XUserRights = new XElement("UserRights");
            foreach (UserRight aRight in this)
            {
                XElement XRight = aRight.SaveToFile();
                XUserRights.Add(XRight);
            }

            return XUserRights;
        }

        /// <summary>
        /// load profile from file
        /// </summary>
        /// <param name="XProfile"></param>
        public void Load(XElement XProfile)
        {
            // The profile is first filled with every known right, none granted, and then the stored
            // rights overwrite them by Description. A right missing from the file therefore stays
            // not granted, and a stored right unknown to User is appended.
            this.Clear();
            InitProfile("Administrator", 0);

            // Throws if the Name or UserRights element is missing; LoadFromFile catches this and
            // treats the whole file as unreadable.
            Name = XProfile.Element("Name").Value;

            UserRight aRight;
            XElement XUserRights = XProfile.Element("UserRights");
            IEnumerable<XElement> XBoards = XUserRights.Elements("UserRight");
            foreach (XElement XRight in XBoards)
            {
                aRight = new UserRight();
                aRight.Load(XRight);
                // Stored rights with an empty name are skipped and keep the preset value.
                if (aRight.Name.Length > 0)
                {
                    AddRight(aRight);
                }

            }
        }
    }
}
