using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace SyraTro.Data
{
    /// <summary>
    /// Copy of AvailableOrderReelData - for transfer of a set of reels (for saves, as well as queries and results)
    /// Including order data and path
    /// </summary>
    [DataContract]
    public class AvailableOrderReelPathData : AvailableOrderReelData
    {
        /// <summary>
        /// Serialized directly, so File, DataRoot and Machine always travel together whichever
        /// constructor built the object.
        /// </summary>
        [DataMember]
        private string _file;
        [DataMember]
        private string _dataRoot;
        [DataMember]
        private string _machineFromFile;

        public AvailableOrderReelPathData(string number, string name, string comment, string customer, string lengthUnit, string refImage, string root, string file, string machine, Dictionary<string, AvailableReelData> allReels)
            : base(number, name, comment, customer, lengthUnit, refImage, allReels)
        {
            _file = file;
            _dataRoot = root;
            _machineFromFile = machine;
        }

        /// <summary>
        /// A null src leaves path, root and machine null while the base still assigns selectedReels
        /// or an empty dictionary.
        /// </summary>
        public AvailableOrderReelPathData(AvailableOrderReelPathData src, Dictionary<string, AvailableReelData> selectedReels)
            : base(src, selectedReels)
        {
            if (src != null)
            {
                _file = src._file;
                _dataRoot = src._dataRoot;
                _machineFromFile = src._machineFromFile;
            }
        }

        /// <summary>
        /// Only the order and reel data come from src; the path, root and machine come from the
        /// arguments, so src may be a plain AvailableOrderReelData.
        /// </summary>
        public AvailableOrderReelPathData(AvailableOrderReelData src, string oFile, string root, string machine)
            : base(src)
        {
            _file = oFile;
            _dataRoot = root;
            _machineFromFile = machine;
        }

        public AvailableOrderReelPathData(string file, string root, string machine)
            : base()
        {
            _file = file;
            _dataRoot = root;
            _machineFromFile = machine;
        }

        /// <summary>
        /// Source file with all the data
        /// </summary>
        [DataMember]
        public string File
        {
            get
            {
                return _file;
            }
            // The empty private setter lets DataContract serialization accept the member; the
            // value is always served from _file.
            private set
            {
            }
        }

        /// <summary>
        /// The machine the file has come from (used by the server for saving the file to the correct location)
        /// (Extracted from the Machine in the Reels list)
        /// </summary>
        [DataMember]
        public string Machine
        {
            get
            {
                return _machineFromFile;
            }
            private set
            {
            }
        }

        /// <summary>
        /// The path part of the file reference (used by the server for saving the file to the correct location)
        /// (Extracted from the File reference)
        /// </summary>
        [DataMember]
        public string ProtPath
        {
            // Derived on every read, so it follows _file after Update. For "D:\\data\\m1\\a.prot"
            // this gives "D:\\data\\m1"; a bare name like "a.prot" gives an empty string.
            get
            {
                if (_file != null)
                {
                    // Path.GetDirectoryName throws on invalid path characters; any such failure
                    // yields null instead of breaking serialization.
                    try
                    {
                        return Path.GetDirectoryName(_file);
                    }
                    catch { }
                }
                return null;
            }
            private set
            {
            }
        }

        /// <summary>
        /// The root path part of the file reference (used by the client or server)
        /// </summary>
        [DataMember]
        public string DataRoot
        {
            get
            {
                return _dataRoot;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Reels are merged first with the lock rules of the base Update; the path, root and
        /// machine are then replaced outright, even with null.
        /// </summary>
        public void Update(AvailableOrderReelData src, string oFile, string root, string machine, bool lockNew)
        {
            Update(src, lockNew);
            _file = oFile;
            _dataRoot = root;
            _machineFromFile = machine;
        }
    }
}
