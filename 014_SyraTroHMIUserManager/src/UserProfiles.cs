/*
 * Holds every named user profile and stores them as one XML document in FileName, written and read
 * through Ascii85. The same _coded flag goes to both Encode and Decode. LoadFromFile rebuilds the
 * list from that document, and each profile parses its own element. If reading fails, it falls
 * back to a supervisor profile with all rights and leaves IsLoaded false. Find hands out copies
 * rather than the stored objects, and InitNewProfile takes Find's empty-named result to mean that
 * no such profile exists yet.
 */
using SyraTro.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace SyraTro.HMI.UserManager
{
    public class UserProfiles : ObservableCollection<UserProfile>
    {
        public UserProfiles()
        {
            IsLoaded = false;
        }

        public UserProfiles(string theFileName, bool iscoded)
            : this()
        {
            FileName = theFileName;
            _coded = iscoded;
        }

        private bool _coded;

        public string FileName { get; set; }
        public bool IsLoaded { get; set; }
        /// <summary>
        /// save the list to file
        /// </summary>
        /// <returns></returns>
        public bool SaveToFile()
        {
            // Any failure while building or writing the document is logged and returned as false,
            // so callers must check the result.
            try
            {
                XDocument xDocument = new XDocument();
                XElement XUserProfiles = new XElement("UserProfiles");
                foreach (UserProfile aProfile in this)
                {
                    XElement XProfile = aProfile.SaveToDoc();
                    XUserProfiles.Add(XProfile);
                }
                xDocument.Add(XUserProfiles);
                Ascii85 ascii = new Ascii85(FileName);
                ascii.Encode(xDocument, _coded);
            }
            catch (Exception e)
            {
                Log.Save(Log.LogType.Error, Log.LogLevel.error, this, "Error create doc: {0}", e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// read the document from disc
        /// </summary>
        /// <returns></returns>
        public XElement OpenFromDisc()
        {
            // No catch here, so decoding or XML parse errors reach the caller, which for
            // LoadFromFile is its catch block.
            Ascii85 ascii = new Ascii85(FileName);
            System.IO.MemoryStream xmlstream = ascii.Decode(_coded);
            return XElement.Load(xmlstream);
        }

        /// <summary>
        /// loading the profiles from the file
        /// </summary>
        public void LoadFromFile()
        {
            // Clearing happens before the try. If a later profile fails, the profiles already
            // added stay in the list alongside the fallback supervisor profile.
            Clear();
            try
            {
                UserProfile aProfile;
                XElement XUserProfiles = OpenFromDisc();

                if (XUserProfiles != null)
                {
                    // With a different root name nothing is loaded, yet IsLoaded still ends up
                    // true.
                    if (XUserProfiles.Name == "UserProfiles")
                    {

                        IEnumerable<XElement> Profiles = XUserProfiles.Elements("Profile");
                        foreach (XElement XProfile in Profiles)
                        {
                            aProfile = new UserProfile();
                            aProfile.Load(XProfile);
                            // A profile whose Name element is empty is dropped rather than added.
                            if (aProfile.Name.Length > 0)
                            {
                                Add(aProfile);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Save(Log.LogType.Error, Log.LogLevel.error, this, "Error loading Profiles: {0}", e.ToString());
                User aUser = new User();
                // Adds the supervisor profile only if Find finds none by that name, for example
                // when some profiles were read before the failure.
                InitNewProfile(aUser.sSupervisor, (uint)User.eRights.RIGHT_ALL);
                IsLoaded = false;
                return;
            }
            IsLoaded = true;
        }


        /// <summary>
        /// Find a profile with a given name
        /// profiles are not case sensitive
        /// </summary>
        /// <param name="aName"></param>
        /// <returns></returns>
        public UserProfile Find(string aName)
        {
            // An empty profile is the "not found" result. A match returns a clone, so edits to it
            // do not touch the stored profile. The loop does not stop at a match, so with names
            // such as "admin" and "ADMIN" the last one wins.
            UserProfile Profile = new UserProfile();
            foreach (UserProfile aProfile in this)
            {
                if (aName.ToUpper() == aProfile.Name.ToUpper())
                {
                    Profile = aProfile.Clone();
                }
            }
            return Profile;
        }


        /// <summary>
        /// tries to find the profile if not exising create it
        /// </summary>
        /// <param name="aName"></param>
        /// <param name="Rights"></param>
        /// <returns></returns>
        public UserProfile InitNewProfile(string aName, uint Rights)
        {
            UserProfile Profile = Find(aName);
            // An existing profile is returned as a copy, but a newly created one is the very
            // object added to the list.
            if (Profile.Name.Length == 0)
            {
                Profile.InitProfile(aName, Rights);
                this.Add(Profile);
            }
            return Profile;

        }

        public void InitDefaultProfiles()
        {
            User aUser = new User();

            // Each default is created only if missing; an existing profile keeps its stored rights
            // unchanged.
            UserProfile Administrator = InitNewProfile(aUser.sSupervisor, (uint)User.eRights.RIGHT_ALL);
            UserProfile Maintainer = InitNewProfile("Monteur", (uint) User.eRights.RIGHT_BASICSETTINGS_ADMIN);
            UserProfile Operator = InitNewProfile("Operator", (uint) User.eRights.RIGHT_BASICSETTINGS_USER);
            UserProfile Reader  = InitNewProfile("Beobachter", (uint) User.eRights.RIGHT_REPORTSETTINGS_USER);
            UserProfile NewUser = InitNewProfile(aUser.sNewUser, (uint)User.eRights.RIGHT_NONE);

        }
    }
}
