namespace EmbeddedResources
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        /// <summary>
        /// The string argument is accepted and discarded, because the body is empty and the class
        /// declares no field or property to keep it.
        /// </summary>
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}

namespace SyraTro.HASPDongle
{
    using System.Collections.ObjectModel;
    using EmbeddedResources;

    /// <summary>
    /// Maps integer status codes to message texts. The constructor builds the table once per
    /// instance, and FindErrorString searches it.
    /// </summary>
    public class ErrorCodeList
    {
        /// <summary>
        /// Holds the code and message pairs in the order they were added. It is private and only
        /// the constructor fills it, so after construction it always holds the 77 pairs added
        /// there.
        /// </summary>
        Collection<ErrorCode> CodeList;

        /// <summary>
        /// Each pair takes its code from EmbeddedResourceReader.ReadInt32 and its message from
        /// StringTable.ReadString. The reader argument climbs by 4 per entry, from 0 to 304, which
        /// gives 77 pairs. The StringTable positions rise at uneven gaps, so the two sequences
        /// match up only through their line-by-line pairing. Adding or removing an entry means
        /// choosing both arguments together.
        /// </summary>
        public ErrorCodeList()
        {
            CodeList = new Collection<ErrorCode>();
            // First pair: the value at reader argument 0 becomes Error and the text at StringTable
            // position 38 becomes its Message.
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(0), StringTable.ReadString(38)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(4), StringTable.ReadString(55)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(8), StringTable.ReadString(102)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(12), StringTable.ReadString(171)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(16), StringTable.ReadString(222)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(20), StringTable.ReadString(269)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(24), StringTable.ReadString(314)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(28), StringTable.ReadString(357)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(32), StringTable.ReadString(388)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(36), StringTable.ReadString(453)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(40), StringTable.ReadString(484)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(44), StringTable.ReadString(557)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(48), StringTable.ReadString(640)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(52), StringTable.ReadString(705)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(56), StringTable.ReadString(778)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(60), StringTable.ReadString(839)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(64), StringTable.ReadString(890)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(68), StringTable.ReadString(935)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(72), StringTable.ReadString(980)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(76), StringTable.ReadString(1053)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(80), StringTable.ReadString(1128)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(84), StringTable.ReadString(1195)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(88), StringTable.ReadString(1244)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(92), StringTable.ReadString(1285)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(96), StringTable.ReadString(1376)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(100), StringTable.ReadString(1417)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(104), StringTable.ReadString(1456)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(108), StringTable.ReadString(1553)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(112), StringTable.ReadString(1644)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(116), StringTable.ReadString(1703)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(120), StringTable.ReadString(1740)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(124), StringTable.ReadString(1787)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(128), StringTable.ReadString(1822)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(132), StringTable.ReadString(1867)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(136), StringTable.ReadString(1972)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(140), StringTable.ReadString(2102)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(144), StringTable.ReadString(2135)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(148), StringTable.ReadString(2170)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(152), StringTable.ReadString(2217)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(156), StringTable.ReadString(2246)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(160), StringTable.ReadString(2275)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(164), StringTable.ReadString(2370)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(168), StringTable.ReadString(2415)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(172), StringTable.ReadString(2462)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(176), StringTable.ReadString(2569)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(180), StringTable.ReadString(2632)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(184), StringTable.ReadString(2691)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(188), StringTable.ReadString(2760)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(192), StringTable.ReadString(2823)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(196), StringTable.ReadString(2876)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(200), StringTable.ReadString(2931)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(204), StringTable.ReadString(2994)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(208), StringTable.ReadString(3043)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(212), StringTable.ReadString(3207)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(216), StringTable.ReadString(3290)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(220), StringTable.ReadString(3347)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(224), StringTable.ReadString(3424)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(228), StringTable.ReadString(3485)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(232), StringTable.ReadString(3510)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(236), StringTable.ReadString(3605)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(240), StringTable.ReadString(3694)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(244), StringTable.ReadString(3803)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(248), StringTable.ReadString(3858)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(252), StringTable.ReadString(3951)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(256), StringTable.ReadString(4048)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(260), StringTable.ReadString(4095)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(264), StringTable.ReadString(4184)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(268), StringTable.ReadString(4314)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(272), StringTable.ReadString(4361)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(276), StringTable.ReadString(4408)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(280), StringTable.ReadString(4445)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(284), StringTable.ReadString(4484)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(288), StringTable.ReadString(4569)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(292), StringTable.ReadString(4658)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(296), StringTable.ReadString(4695)));
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(300), StringTable.ReadString(4722)));
            // The reader argument here is 304, which is 76 steps of 4 from 0, so this is the 77th
            // and last pair.
            CodeList.Add(new ErrorCode(EmbeddedResourceReader.ReadInt32(304), StringTable.ReadString(4779)));
        }

        /// <summary>
        /// Returns the message of the first entry whose Error equals Status, scanning in the order
        /// the constructor added them. For example, a Status equal to the value read at reader
        /// argument 4 yields the text from StringTable position 55. If two entries share a code,
        /// the earlier one wins and the later message is never returned.
        /// </summary>
        public string FindErrorString(int Status)
        {
            // A linear scan, so a Status with no match costs a full pass over all 77 entries
            // before the fallback.
            foreach (ErrorCode activeError in CodeList)
            {
                if (activeError.Error == Status){
                    return activeError.Message;
                }
            }
            // Reached only when no entry matches. Every unknown Status gets this same text from
            // StringTable position 1 rather than null from this method.
            return StringTable.ReadString(1);
        }

        /// <summary>
        /// A private pair of code and message. Because it is nested here, outside code reaches
        /// messages only through FindErrorString.
        /// </summary>
        private class ErrorCode
        {
            /// <summary>
            /// Stores both values exactly as given, with no validation of either.
            /// </summary>
            public ErrorCode(int theError, string theMessage)
            {
                this.Error = theError;
                this.Message = theMessage;
            }

            /// <summary>
            /// Compared with the Status argument by plain integer equality in FindErrorString.
            /// </summary>
            public int Error { get; set; }

            public string Message { get; set; }
        }


    }
}

namespace SyraTro.HASPDongle
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// KnownType lets DataContractSerializer handle a LicenseDetails wherever a
    /// DongleLicenseDetails is declared. Without it, serializing the derived type through a
    /// base-typed member fails with an unknown-type error.
    /// </summary>
    [KnownType(typeof(LicenseDetails))]
    public class DongleLicenseDetails
    {
        public bool IsPrint { get; set; }

        public bool IsSwitch { get; set; }

        public bool IsTest { get; set; }

        public bool IsNetwork { get; set; }

        public bool IsCrypted { get; set; }

        /// <summary>
        /// A plain int with no range check, so zero or negative counts are accepted as set.
        /// </summary>
        public int UsersAllowed { get; set; }

        /// <summary>
        /// Named StickId here but StickID in HASPDongleInfo. Code copying between the two types
        /// must map this member by hand rather than by exact name.
        /// </summary>
        public string StickId { get; set; }

        public DongleLicenseDetails()
        {
        }
    }

    /// <summary>
    /// Declares no members of its own, so it has the same shape as its base. The KnownType
    /// attribute on the base is what lets it travel through serialization typed as
    /// DongleLicenseDetails.
    /// </summary>
    public class LicenseDetails : DongleLicenseDetails
    {
        public LicenseDetails()
        {
        }
    }
}

namespace SyraTro.HASPDongle
{
    using System;

    /// <summary>
    /// Records the result of one dongle check: flags, identifiers, a status code and a creation
    /// time. Its flag names mirror DongleLicenseDetails, with isDongle and isTooMutchUser added,
    /// but nothing shown here copies values between the two types.
    /// </summary>
    public class HASPDongleInfo
    {
        public bool isDongle { get; set; }

        /// <summary>
        /// Starts false like the other flags; only a caller's assignment can set it.
        /// </summary>
        public bool isTooMutchUser { get; set; }

        public bool isPrint { get; set; }

        public bool isSwitch { get; set; }

        public bool isTest { get; set; }

        public bool isNetwork { get; set; }

        public bool isCrypted { get; set; }

        public String Client { get; set; }

        public string StickID { get; set; }

        /// <summary>
        /// Set by the constructor and otherwise changed only by callers.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// The constructor does not set this, so a new object reports 0 until a caller assigns a
        /// status. It is an int, the same type FindErrorString takes to look up a message.
        /// </summary>
        public int Status { get; set; }

        public HASPDongleInfo()
        {
            // The chained assignment evaluates right to left and sets all seven flags to false.
            // Bool properties already default to false, so this states the starting state rather
            // than changing it.
            isDongle = isCrypted = isNetwork = isTest = isSwitch = isPrint = isTooMutchUser = false;
            // Both strings start empty rather than null, so a new object can be read or compared
            // without a null check on them.
            StickID = String.Empty;
            Client = String.Empty;
            // DateTime.Now gives local time at construction, not at any later moment. If the other
            // members are filled in afterwards, Time still shows when the object was created
            // unless it is reassigned.
            Time = DateTime.Now;
        }
    }
}
