using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Aladdin.HASP;
using SyraTro.Logging;

namespace SyraTro.HASPDongle
{
  /// <summary>
  /// Class used to access HASP Dongle
  /// </summary>
  public class HASPDongle : IDisposable
  {
    #region private members
    HaspFeature Print = HaspFeature.FromFeature(13);                    // feature for print  

    HaspFeature Switch = HaspFeature.FromFeature(4);                    // feature for switch (for loopback dongle simulator)

    HaspFeature Test = HaspFeature.FromFeature(0);                      // feature for Test

    HaspFeature Network = HaspFeature.FromFeature(16);                  // feature for network

    HaspFeature User5 = HaspFeature.FromFeature(17);                    // feature for feature  5 user

    HaspFeature User10 = HaspFeature.FromFeature(18);                   // feature for feature 10 user

    HaspFeature User15 = HaspFeature.FromFeature(19);                   // feature for feature 15 user

    HaspFeature User20 = HaspFeature.FromFeature(20);                   // feature for feature 20 user

    HaspFeature User25 = HaspFeature.FromFeature(21);                   // feature for feature 25 user

    HaspFeature User30 = HaspFeature.FromFeature(22);                   // feature for feature 30 user

    HaspFeature User40 = HaspFeature.FromFeature(23);                   // feature for feature 40 user

    HaspFeature User50 = HaspFeature.FromFeature(24);                   // feature for feature 50 user

    HaspFeature User100 = HaspFeature.FromFeature(25);                  // feature for feature 100 user

    private Hasp _hasp;

    private DongleLicenseDetails licenseDetails;

    private bool isInit;

    private HaspStatus status;
    string sLoginScope = "";
    string sInfoScope = "";
    string sInfoFormat = "";
    string sVendorCode = "";

    #endregion
    /// <summary>
    /// constructor of class HASPDongle
    /// </summary>
    public HASPDongle()
    {
      // Login is limited to the license manager on the local machine.
      sLoginScope = "<haspscope>"
          + "     <license_manager hostname=\"localhost\" />"
          + "</haspscope>";

      sInfoScope = "<haspscope/>";
      // Asks GetInfo for the id attribute of each key. GetStickID also reads a type attribute, and
      // a missing one throws there.
      sInfoFormat = "<haspformat root=\"hasp_info\">"
          + "<hasp>"
          + "<attribute name=\"id\" />"
          + "</hasp>"
          + "</haspformat>";

      sVendorCode = "YOUR_HASP_VENDOR_CODE";
      _hasp = null;

      licenseDetails = null;

      // Starting value until the first login sets status; ReportStatus shows it if no login has
      // run yet.
      status = HaspStatus.HASP_INV_FEAT_PARM;
      isInit = false;
      // The dongle is queried at construction, so isInit and licenseDetails are already filled
      // when a dongle is present.
      LoginLogout();
    }

    #region public method

    /// <summary>
    /// Release the HASP instance
    /// </summary>
    public void Dispose()
    {
      if (_hasp != null)
      {
        _hasp.Dispose();
      }

      // Setting null lets Logout and ReadDecryptFile detect a released instance through their null
      // checks.
      _hasp = null;
    }

    /// <summary>
    /// Read dongle status
    /// </summary>
    /// <returns>string that describe the status of the dongle</returns>
    public string ReportStatus()
    {
      ErrorCodeList enumErrorCodes = new ErrorCodeList();
      return "Return Code: " + ((int)status).ToString() + " " + enumErrorCodes.FindErrorString((int)status);
    }
    #endregion

    #region protected methods

    /// <summary>
    /// Test if Dongle is ON
    /// </summary>
    /// <returns>boolean true if dongle is active, false otherwise</returns>
    protected bool IsDongleOn()
    {
      if (!isInit)
      {
        return LoginLogout();
      }
      else
      {
        return TestActiveOn();
      }
    }

    /// <summary>
    /// Nb max licenses remaining available
    /// </summary>
    /// <returns>number of max licenses available</returns>
    protected int NbLicences()
    {
      if (!isInit)
      {
        LoginLogout();
      }
      if (isInit && licenseDetails != null)
      {
        // Zero when no seat-count feature was enabled.
        return licenseDetails.UsersAllowed;  

      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Give back the dongle license details if the dongle is reachable
    /// </summary>
    /// <returns>true if the dongle is reachable, false otherwise</returns>
    protected bool CheckAndGetDongleInfo(out DongleLicenseDetails details)
    {
      details = null;
      if (LoginLogout())
      {
        details = licenseDetails;
        return true;
      }
      return false;
    }

    #endregion

    #region protected methods accessibles for inheritance
    /// <summary>
    /// Return dongle message
    /// </summary>
    /// <returns>string that provide dongle messages</returns>
    public string DongleMessage()
    {
      if (isInit)
      {
        // Only reached after a successful check has filled licenseDetails.
        return "<DongleMsg>DongleId=" + licenseDetails.StickId + " NumberOfLicense=" + licenseDetails.UsersAllowed;
      }
      else
      {
        return "<DongleMsg> NO Dongle Connected" + ReportStatus();
      }
    }
    #endregion

    #region private methods

    /// <summary>
    /// Test if the Dongle is On through the TEST feature
    /// </summary>
    /// <returns>boolean  that indicates that the dongle is active</returns>    
    private bool TestActiveOn()
    {
      return LoginFeature(HaspFeature.FromFeature(0));
    }

    /// <summary>
    /// Login to HASP and Check if license is available for feature
    /// Catch any exception to avoid crashing software
    /// </summary>
    /// <param name="aFeature">HaspFeature to check license</param>
    private bool LoginFeature(HaspFeature aFeature)
    {
      // Each call replaces _hasp with a new instance for this feature. Callers log out through
      // Logout, which disposes it.
      _hasp = new Hasp(aFeature);
      try
      {
        status = _hasp.Login(sVendorCode, sLoginScope);
        if (status == HaspStatus.HASP_STATUS_OK)
        {
          return true;
        }
        else
        {
          Log.LogLevel loglevel = Log.LogLevel.NORM;
          // Features with an id above Network (16), the seat-count features 17 to 25, are logged
          // as IMPORTANT. Test, Switch, Print and Network failures stay NORM.
          if (aFeature.FeatureId > Network.FeatureId)
          {
            loglevel = Log.LogLevel.IMPORTANT;
          }
          Log.Save(Log.LogType.SERVER, loglevel, this, "Login to HASP for feature: " + aFeature.ToString() + " : ", ReportStatus());

        }
      }
      catch (Exception)
      {
        Log.Save(Log.LogType.SERVER, Log.LogLevel.IMPORTANT, this, "Login to HASP for feature: " + aFeature.ToString() + " : ", ReportStatus());
        // On an exception the instance is disposed and _hasp set to null, so a following Logout
        // does nothing.
        Dispose();
      }
      return false;
    }

    /// <summary>
    /// Logout to HASP and Dispose object
    /// </summary>
    /// <param name="feature">HaspFeature to check license</param>
    private void Logout(HaspFeature feature)
    {
      if (_hasp != null)
      {
        if (_hasp.IsLoggedIn())
        {
          status = _hasp.Logout();
        }
        Dispose();
      }
    }

    /// <summary>
    /// Login and logout in one move,  for test
    /// </summary>
    /// <param name="feature">the HaspFeature to test</param>
    /// <returns>boolean that indicates that login was successful or not</returns>
    private bool LoginAndLogout(HaspFeature feature)
    {
      bool ret = LoginFeature(feature);
      Logout(feature);
      if (ret)
      {
        // status now holds the Logout result, so a failed logout turns a successful login into
        // false.
        return status == HaspStatus.HASP_STATUS_OK;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Check if connected, save serial number and check if license is active for all different features
    /// </summary>
    /// <returns>boolean, true if connected, false otherwise</returns>
    private bool LoginLogout()
    {
      string sDongleSerialId = string.Empty;
      bool found = TestActiveOn();
      if (found)
      {
        // A fresh details object is built on every successful check, so callers holding an earlier
        // one never see it change.
        licenseDetails = new LicenseDetails();

        // Any failure reading or parsing the ID leaves StickId empty and IsCrypted at its default,
        // but the dongle still counts as found.
        try
        {
          sDongleSerialId = GetStickID();
          licenseDetails.IsCrypted = true;
        }
        catch (Exception)
        {
          sDongleSerialId = string.Empty;
        }
        licenseDetails.StickId = sDongleSerialId;                
        Logout(HaspFeature.FromFeature(0));
        // Every LoginAndLogout below overwrites status, so the status left by the test-feature
        // logout is kept here and put back at the end for ReportStatus.
        var tmpStatus = status;
        //test other features activation
        licenseDetails.IsNetwork = LoginAndLogout(Network);
        licenseDetails.IsSwitch = LoginAndLogout(Switch);
        licenseDetails.IsTest = LoginAndLogout(Test);
        licenseDetails.IsPrint = LoginAndLogout(Print);

        // Checks run from the smallest to the largest seat count and each success overwrites the
        // previous one, so the largest enabled count wins. With User10 and User50 both enabled,
        // UsersAllowed ends at 50. With none enabled it keeps its default.
        if (LoginAndLogout(User5))
        {
          licenseDetails.UsersAllowed = 5;
        }
        if (LoginAndLogout(User10))
        {
          licenseDetails.UsersAllowed = 10;
        }
        if (LoginAndLogout(User15))
        {
          licenseDetails.UsersAllowed = 15;
        }
        if (LoginAndLogout(User20))
        {
          licenseDetails.UsersAllowed = 20;
        }
        if (LoginAndLogout(User25))
        {
          licenseDetails.UsersAllowed = 25;
        }
        if (LoginAndLogout(User30))
        {
          licenseDetails.UsersAllowed = 30;
        }
        if (LoginAndLogout(User40))
        {
          licenseDetails.UsersAllowed = 40;
        }
        if (LoginAndLogout(User50))
        {
          licenseDetails.UsersAllowed = 50;
        }
        if (LoginAndLogout(User100))
        {
          licenseDetails.UsersAllowed = 100;
        }

        // isInit is only ever set to true, here and only when the test feature was found. A later
        // failed check leaves it true along with the last details read.
        isInit = true;
        status = tmpStatus;
      }
      return found;
    }

    /// <summary>
    /// Return de Dongle ID
    /// </summary>
    /// <returns>dongle type and dongle ID</returns>
    private string GetStickID()
    {
      string sInfo = null;

      status = Hasp.GetInfo(sInfoScope, sInfoFormat, sVendorCode, ref sInfo);

      // Parse throws if GetInfo left sInfo null or malformed; LoginLogout catches this.
      XDocument xInfo = XDocument.Parse(sInfo);

      XElement root = xInfo.Element("haspinfo");
      XElement hasp = root.Element("hasp");
      string data = hasp.Attribute("id").Value.ToString();
      string type = hasp.Attribute("type").Value.ToString();

      // Gives "type  ->  id" with two spaces on each side of the arrow.
      return type + "  ->  " + data;
    }

    /// <summary>
    /// Read a encrypted file in dongle and decrypt it whith Hasp instance.
    /// </summary>
    private string ReadDecryptFile()
    {
      if (_hasp != null)
      {

        try
        {
          HaspFile file = _hasp.GetFile(HaspFileId.Main);

          string sInfo = string.Empty;

          byte[] byInfo = new byte[100];

          // Reads a fixed 100 bytes from the main file. They are decrypted in place only when the
          // read succeeds.
          status = file.Read(byInfo, 0, 100);

          if (status == HaspStatus.HASP_STATUS_OK)
          {
            status = _hasp.Decrypt(byInfo);
            // Encoding.Default uses the system code page, so the text depends on the machine's
            // settings.
            sInfo = Encoding.Default.GetString(byInfo);
            return sInfo;
          }
        }
        catch (Exception)
        {
          return string.Empty;
        }
      }
      return string.Empty;
    }

    /// <summary>
    /// Check sum for information read in dongle
    /// </summary>
    /// <param name="sInfo">string sInfo read in the fil</param>
    private bool checkSum(string sInfo)
    {
      int checksum = 0;

      foreach (char c in sInfo)
      {
        // The cast keeps only the low 8 bits of each char. The total must be exactly 255, and an
        // empty string gives 0 and fails.
        checksum += (byte)c;
      }

      if (checksum != 255)
      {
        status = HaspStatus.HASP_INV_PROG;
        return false;
      }
      else
      {
        status = HaspStatus.HASP_STATUS_OK;
        return true;
      }
    }

    /// <summary>
    /// check the zip code of dongle
    /// </summary>
    /// <param name="sInfo">
    /// the Dongle ID code
    /// </param>
    /// <returns>
    /// check if code's dongle is right
    /// </returns>
    private bool checkZIPCode(string sInfo)
    {
      // Needs at least 23 characters or Substring throws. Convert.ToInt32 throws on non-numeric
      // text.
      string ZIPcode = sInfo.Substring(18, 5);
      if (Convert.ToInt32(ZIPcode) != 34185)
      {
        status = HaspStatus.HASP_INV_FILEFORMAT;
        return false;
      }
      else
      {
        status = HaspStatus.HASP_STATUS_OK;
        return true; ;
      }
    }

    /// <summary>
    /// Check the torvolixCode of dongle 
    /// </summary>
    /// <param name="sInfo">
    /// Dongle serial ID 
    /// </param>
    /// <returns>
    /// return if code is right
    /// </returns>
    private bool checkTorvolix(string sInfo)
    {
      // Needs at least 37 characters. The nine characters taken here are compared with an
      // eight-character literal.
      string torvolix = sInfo.Substring(28, 9);
      if (torvolix != "TORVOLIX ")
      {
        status = HaspStatus.HASP_INV_ADMINDEVELOPER;
        return false;
      }
      else
      {
        status = HaspStatus.HASP_STATUS_OK;
        return true;
      }
    }

    /// <summary>
    /// check the number of dongle
    /// </summary>
    /// <param name="sInfo">
    /// the dongle serial ID
    /// </param>
    /// <returns>
    /// return if the dongle code is correct
    /// </returns>
    private bool CheckNumber(string sInfo)
    {
      // Needs at least 45 characters or Substring throws.
      string monNumber = sInfo.Substring(38, 7);
      if (Convert.ToInt32(monNumber) != 1670170)
      {
        status = HaspStatus.HASP_INV_API_ARGS;
        return false;
      }
      else
      {
        status = HaspStatus.HASP_STATUS_OK;
        return true;
      }
    }
    #endregion
  }

  /// <summary>
  /// Class used to share the multi licenses of securfity key
  /// </summary>
  public class DongleMultiLicenseServer : HASPDongle
  {
    private Dictionary<string, string> clientList;

    /// <summary>
    /// constructor of class DongleMultiLicenseServer
    /// </summary>
    public DongleMultiLicenseServer()
      : base()
    {

      clientList = new Dictionary<string, string>();
    }

    /// <summary>
    ///  read only dictionary client to access all client that use licences
    /// </summary>
    public Dictionary<string, string> ClientList
    {
      get
      {
        return clientList;
      }
    }

    /// <summary>
    /// Read the number of licence in dongle that remain
    /// </summary>
    public int NBLicensesRemain
    {
      get
      {
        lock (clientList)
        {
          // NbLicences only reads the dongle again when it has never been initialised, so this
          // count can be stale.
          int nbMaxLicense = NbLicences();

          // Zero seats, or no dongle, gives -10 so callers can tell it apart from a real count of
          // zero left. With 20 seats and 7 clients it returns 13.
          if (nbMaxLicense > 0)
          {
            return nbMaxLicense - clientList.Count;
          }
          else
          {
            return -10;
          }
        }
      }
    }

    /// <summary>
    /// read only Serial number of dongle
    /// </summary>
    public string DongleSerialId
    {
      get
      {

        DongleLicenseDetails details = null;
        if (CheckAndGetDongleInfo(out details))
        {
          if (details != null)
            return details.StickId;
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// Check the number of license available, and license for a specific client
    /// Add client only if a licence has been found
    /// </summary>
    /// <param name="client"> IP address of the client</param>
    /// <param name="dnsname"> name of the client PC</param>
    /// <param name="details">license details of the dongle</param>
    /// <returns>license status of the client</returns>
    public LicenseStatus CheckAndGetLicenseInfoForClient(string client, string dnsname, out DongleLicenseDetails details)
    {
      // Every method in this class that touches clientList locks on it. ClientList hands out the
      // same dictionary without a lock.
      lock (clientList)
      {
        details = null;
        // The dongle is read again on every request, so a removed dongle refuses new clients
        // straight away.
        if (CheckAndGetDongleInfo(out details))
        {
          // Clients are keyed by address only. A repeat request does not use a second seat, and
          // its dnsname is not compared or updated.
          if (!(clientList.ContainsKey(client)))
          {
            // Seats are counted against the count read on this call. If that count drops, clients
            // already added stay listed.
            if (clientList.Count < details.UsersAllowed)
            {
              clientList.Add(client, dnsname);
              return LicenseStatus.Licensed;
            }
            else
            {
              return LicenseStatus.NoLicenseAvailable;
            }
          }
          else
          {
            return LicenseStatus.AlreadyAddedAndLicensed;
          }
        }
        return LicenseStatus.NoLicenseAvailable;
      }
    }

    /// <summary>
    /// Test if dongle is always attached
    /// </summary>
    /// <returns>bool true if found, false otherwise</returns>
    public bool CheckDongle()
    {
      lock (clientList)
      {
        DongleLicenseDetails details = null;
        return CheckAndGetDongleInfo(out details);
      }
    }

    /// <summary>
    /// Clear all client information in order that the client not using yhe license
    /// </summary>
    /// <param name="client">name of client to remove from clientList</param>
    public void ClearLicenseInfoForClient(string client)
    {
      lock (clientList)
      {
        // Removing an unknown client does nothing.
        if (clientList.ContainsKey(client))
        {
          bool b = clientList.Remove(client);
        }
      }
    }

    public string DongleId
    {
      get
      {
        DongleLicenseDetails details;
        if (CheckAndGetDongleInfo(out details))
        {
          if (details != null)
            return details.StickId;
        }
        return string.Empty;
      }
    }
  }

  /// <summary>
  /// Class used to get single serial number for Dongle
  /// </summary>
  public class DongleSingleLicenseServer : HASPDongle
  {
    private Object _lockAccess;

    /// <summary>
    /// constructor of class DongleSingleLicenseServer
    /// </summary>
    public DongleSingleLicenseServer()
      : base()
    {
      _lockAccess = new object();
    }

    /// <summary>
    /// Test if the dongle is fixed on computer
    /// </summary>
    /// <returns>true if found, false otherwise</returns>
    public new bool IsDongleOn()
    {
      // Hides the base method so each dongle check runs under the lock.
      lock (_lockAccess)
      {
        return base.IsDongleOn();
      }
    }

    /// <summary>
    /// Return the license status and the license details of the dongle
    /// </summary>
    /// <returns>Licensed if dongle found, NoLicenseAvailable otherwise</returns>
    public LicenseStatus CheckAndGetLicenseInfo(out DongleLicenseDetails details)
    {
      lock (_lockAccess)
      {
        if (CheckAndGetDongleInfo(out details))
        {
          return LicenseStatus.Licensed;
        }
        details = null;
        return LicenseStatus.NoLicenseAvailable;
      }
    }
  }
}
