/*
 * Keeps a record of reloaded machine and job pairs in an XML file inside a given directory. Each
 * entry also holds the UTC time it was added. Every method loads the file again and saves any
 * change itself, so the class keeps no state between calls. Adding an entry creates the file if it
 * is missing, and removing entries deletes every one that matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SyraTro.Data.Archiver
{
    internal class ReloadedOrders
    {
        const string RELOADFNAME = "reloadedArchivs.xml";

        public ReloadedOrders()
        {
        }

        /// <summary>
        /// Returns an empty list when the file does not exist. Every child of the root becomes one
        /// tuple, whatever its element name. A missing machine or job attribute gives null. A
        /// missing datetime attribute throws, because the explicit cast to DateTime does not accept
        /// a missing attribute.
        /// </summary>
        public List<Tuple<string, string, DateTime>> GetReloadedOrders(DirectoryInfo path)
        {
            List<Tuple<string, string, DateTime>> lList = new List<Tuple<string, string, DateTime>>();
            FileInfo finfo = null;
            try
            {
                finfo = new FileInfo(Path.Combine(path.FullName, RELOADFNAME));
                if(false == finfo.Exists)
                    return (lList);

                XDocument xd = XDocument.Load(finfo.FullName);

                foreach (XElement el in xd.Root.Elements())
                {
                    string machine = (string)el.Attribute("machine");
                    string job = (string)el.Attribute("job");
                    DateTime dt = (DateTime)el.Attribute("datetime");
                    lList.Add(new Tuple<string, string, DateTime>(machine, job, dt));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return (lList);
        }

        /// <summary>
        /// The result is true whenever the method returns, and errors come out as exceptions.
        /// Adding the same pair twice leaves two entries.
        /// </summary>
        public bool AddReloadedOrder(DirectoryInfo path, string machine, string job)
        {
            bool bSuccess = true;

            FileInfo finfo = new FileInfo(Path.Combine(path.FullName, RELOADFNAME));
            XDocument xd;
            if (false == finfo.Exists)
            {
                xd = new XDocument();
                xd.Add(new XElement("orders"));
            }
            else
            {
                xd = XDocument.Load(finfo.FullName);
            }

            XElement el = new XElement("order");
            el.SetAttributeValue("machine", machine);
            el.SetAttributeValue("job", job);
            // SetAttributeValue writes the DateTime in XML round-trip form, which the DateTime
            // cast in GetReloadedOrders reads back.
            el.SetAttributeValue("datetime", DateTime.UtcNow.ToUniversalTime());
            xd.Root.Add(el);
            
            xd.Save(finfo.FullName);

            return (bSuccess);
        }

        /// <summary>
        /// Returns false only when the file is missing. It returns true even when nothing matched.
        /// An order element without a machine or job attribute throws when its Value is read.
        /// </summary>
        public bool RemoveReloadedOrders(DirectoryInfo path, string machine, string job)
        {
            bool bRet = true;

            FileInfo finfo = new FileInfo(Path.Combine(path.FullName, RELOADFNAME));
            if(false == finfo.Exists)
                return (false);

            XDocument xd = XDocument.Load(finfo.FullName);
            var delements = xd.Root.Elements().Where((el) => el.Name == "order").Where((el) => el.Attribute("machine").Value == machine).Where((el) => el.Attribute("job").Value == job);
            
            if (delements.Any())
            {
                // Removes every matching entry, including duplicates, and saves the file only when
                // something matched.
                xd.Descendants("orders").Elements("order").Where(x => x.Attribute("machine").Value == machine).Where(x => x.Attribute("job").Value == job).Remove();
                xd.Save(finfo.FullName);
            }

            return (bRet);
        }
    }
}
