// Stand-in for the vendor's HASP API (Aladdin.HASP), which talks to a licence manager and a
// USB licence dongle. No dongle and no licence manager exist here: this stand-in finds no dongle,
// ever. Every login answers HaspStatus.HASP_NOT_FOUND, so the licence checks built on it refuse.
// Only the members that SyraTro.Data (001) calls are here.
using System;

namespace Aladdin.HASP
{
    /// <summary>Status codes answered by the HASP calls.</summary>
    public enum HaspStatus
    {
        HASP_STATUS_OK = 0,
        /// <summary>No dongle was found.</summary>
        HASP_NOT_FOUND,
        /// <summary>The call needs a logged-in session.</summary>
        HASP_NOT_LOGGED_IN,
        HASP_INV_FEAT_PARM,
        HASP_INV_PROG,
        HASP_INV_FILEFORMAT,
        HASP_INV_ADMINDEVELOPER,
        HASP_INV_API_ARGS,
    }

    /// <summary>Files stored on a dongle.</summary>
    public enum HaspFileId
    {
        Main,
    }

    /// <summary>A licensed feature of a dongle, named by its number.</summary>
    public struct HaspFeature
    {
        private readonly int featureId;

        private HaspFeature(int id)
        {
            featureId = id;
        }

        public int FeatureId
        {
            get { return featureId; }
        }

        public static HaspFeature FromFeature(int feature)
        {
            return new HaspFeature(feature);
        }

        public override string ToString()
        {
            return "Feature " + featureId;
        }
    }

    /// <summary>A session with the dongle for one feature. No dongle is ever found.</summary>
    public class Hasp : IDisposable
    {
        private readonly HaspFeature feature;

        public Hasp(HaspFeature feature)
        {
            this.feature = feature;
        }

        /// <summary>Always fails: there is no dongle to log in to.</summary>
        public HaspStatus Login(string vendorCode, string scope)
        {
            return HaspStatus.HASP_NOT_FOUND;
        }

        public bool IsLoggedIn()
        {
            return false;
        }

        public HaspStatus Logout()
        {
            return HaspStatus.HASP_NOT_LOGGED_IN;
        }

        /// <summary>No dongle answers, so no information is given.</summary>
        public static HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info)
        {
            info = null;
            return HaspStatus.HASP_NOT_FOUND;
        }

        public HaspFile GetFile(HaspFileId fileId)
        {
            return new HaspFile();
        }

        /// <summary>Nothing is decrypted without a logged-in dongle.</summary>
        public HaspStatus Decrypt(byte[] data)
        {
            return HaspStatus.HASP_NOT_LOGGED_IN;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A file on the dongle. Without a dongle nothing can be read.</summary>
    public class HaspFile
    {
        public HaspStatus Read(byte[] buffer, int offset, int length)
        {
            return HaspStatus.HASP_NOT_LOGGED_IN;
        }
    }
}
