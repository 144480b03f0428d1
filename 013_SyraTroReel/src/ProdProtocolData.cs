/*
 * Pairs a protocol file location with a cached protocol element. ProtElem loads the element from
 * the location's file when nothing is cached and keeps it until SaveAndClose succeeds or
 * CancelClose drops it, while the Save overloads and Store replace or write that cache. Without a
 * location, reads return only what was stored, and writes report failure, except SaveAndClose.
 */
using System.Runtime.Serialization;

using SyraTro.Reel.XReelProtocol;

namespace SyraTro.Reel
{
    [DataContract]
    public class ProdProtocolData
    {
        [DataMember]
        private ProtocolLocationData protLoc = null;
        [DataMember]
        private ProtocolDataElement protElem = null;
        [DataMember]
        private string protPathExtension = null;
        [DataMember]
        private bool locValid = false;

        public ProdProtocolData(ProtocolLocationData newProtLoc, 
            ProtocolDataElement newProtElem,
            string protPath)
        {
            protLoc = newProtLoc;
            protElem = newProtElem;
            protPathExtension = protPath;

            // Fixed at construction; later saves and a cleared cache do not change it.
            locValid = (newProtLoc != null);
        }
        public ProtocolDataElement ProtElem()
        {
            // Loads only while nothing is cached, so a stored element is returned without
            // rereading the file.
            if (protElem == null)
            {
                if (protLoc != null)
                {
                    protElem = protLoc.GetProtData();
                }
            }
            return protElem;
        }
        public string ProtPathExtension()
        {
            // An empty extension counts as unset and falls back to the location's original folder
            // path.
            if (protPathExtension != null)
            {
                if (protPathExtension != "")
                {
                    return protPathExtension;
                }
            }
            if (protLoc != null)
            {
                return protLoc.ProtocolOrigPathLocation;
            }
            return null;
        }
        public string ProtFilePath()
        {
            if (protLoc != null)
            {
                return (protLoc.ProtocolFilePath);
            }
            return null;
        }
        public bool IsLocValid()
        {
            return locValid;
        }
        public bool Save()
        {
            bool retval = false;
            return retval;
        }
        public bool Save(ProtocolLocationData newProtLoc)
        {
            // Writes the cached element to another location without loading it first and without
            // replacing protLoc. Nothing is written if ProtElem has not been called or the cache
            // was cleared.
            if (newProtLoc != null)
            {
                if (protElem != null)
                {
                    return newProtLoc.Save(protElem);
                }
            }
            return false;
        }
        public bool Save (ProtocolDataElement newElem)
        {
            // The new element stays cached after the write, unlike SaveAndClose.
            protElem = newElem;
            if (protLoc != null)
            {
                return protLoc.Save(protElem);
            }
            return false;
        }
        /// <summary>
        /// Clears the cache after a successful save, so the next ProtElem call reads the file
        /// again. Without a location (a client that got the data from the server) the element is
        /// kept for the server, which writes it where the reel lives.
        /// </summary>
        public bool SaveAndClose(ProtocolDataElement newElem)
        {
            protElem = newElem;
            if (protLoc != null)
            {
                if (protLoc.Save(protElem))
                {
                    protElem = null;
                    return true;
                }
                return false;
            }
            return true;
        }
        public void Store (ProtocolDataElement newElem)
        {
            // Caches only; nothing reaches disk until a save.
            protElem = newElem;
        }
        public void CancelClose ()
        {
            // The next ProtElem call rereads the file, discarding unsaved changes.
            protElem = null;
        }
    }
}
