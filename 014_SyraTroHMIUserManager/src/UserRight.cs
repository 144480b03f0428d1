/*
 * Models one right as a name, a description and a granted flag, and converts it to and from an XML
 * element. Every write to IsAssigned sets modified, including the constructor and Load. A new or
 * loaded right therefore reads as modified until UserProfile.isModified clears it.
 */
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace SyraTro.HMI.UserManager
{
    public class UserRight 
    {
        public UserRight()
        {

        }

        public UserRight(string aName, string aDescription, bool bIsAssigned)
            : this()
        {
            Name = aName;
            Description = aDescription;
            IsAssigned = bIsAssigned;
        }

        public string Name { get; set; }

        public string Description { get; set; }


        private bool _assigned;
        public bool IsAssigned 
        {
            get { return _assigned; }
            set 
            {
                // Marks the right modified even when the value written equals the current one.
                _assigned = value;
                modified = true;
            }
       }

        public bool modified = false;

        /// <summary>
        /// save to file (convert class to xml)
        /// </summary>
        /// <returns></returns>
        public XElement SaveToFile()
        {
            XElement XUserRight = new XElement("UserRight");
            XUserRight.Add(new XElement("Name", Name));
            XUserRight.Add(new XElement("Description", Description));
            // The bool is written as "true" or "false", which bool.Parse in Load reads back.
            XUserRight.Add(new XElement("IsAssigned", IsAssigned));
            return XUserRight;
        }
        /// <summary>
        /// set class from xml
        /// </summary>
        /// <param name="XRight"></param>
        public void Load(XElement XRight)
        {
            // A missing child element throws here, which UserProfiles.LoadFromFile catches and
            // logs.
            Name = XRight.Element("Name").Value;
            Description = XRight.Element("Description").Value;
            IsAssigned = bool.Parse(XRight.Element("IsAssigned").Value);
        }
    }
}
