/*
 * Copies settings between ArchiveConfigValues objects and the static Configuration store to
 * implement IArchiveConfig. SaveConfiguration writes every field into Configuration, persists it
 * with SaveConfigToFile and then calls DataArchiver.RestartFSM. GetConfiguration builds a fresh
 * value object from the current Configuration. CheckConnection performs no check and always
 * reports true.
 */
using SyraTro.Data.Archiver.DBQuery;

namespace SyraTro.Data.Archiver
{
  class ArchiveConfig : IArchiveConfig
  {
    // == Constructor =============================================================
    public ArchiveConfig()
    {
    }

    // == CheckConnection =========================================================
    public bool CheckConnection()
    {
      const bool ReturnCode = true;
      return ReturnCode;
    }

    // == SaveConfiguration =======================================================
    public bool SaveConfiguration(ArchiveConfigValues configVals)
    {
      const bool ReturnCode_Ok = true;
      const bool ReturnCode_ErrNullArg = false;

      // A null argument returns false at once, so nothing is written, saved or restarted.
      if (configVals != null)
      {
        Configuration.Enable = configVals.Enable;
        Configuration.Src_Path = configVals.SrcPath;
        Configuration.Dst_Path = configVals.DstPath;
        Configuration.ArchivAfterDays = configVals.ArchivAfterDays;
        Configuration.ReloadedArchivAfterDays = configVals.ReloadedArchivAfterDays;
        Configuration.MinimumFreeSpaceMB = configVals.MinimumFreeSpaceMB;

        bool ret = Configuration.SaveConfigToFile(ReturnCode_Ok);
        // The restart runs whether or not the save succeeded; the save result is returned only
        // afterwards.
        DataArchiver.RestartFSM();
        return ret;
      }
      else
        return ReturnCode_ErrNullArg;
    }

    // == GetConfiguration ========================================================
    public ArchiveConfigValues GetConfiguration()
    {
      return new ArchiveConfigValues(Configuration.Enable,
                                     Configuration.Src_Path,
                                     Configuration.Dst_Path,
                                     Configuration.ArchivAfterDays,
                                     Configuration.ReloadedArchivAfterDays,
                                     Configuration.MinimumFreeSpaceMB);
    }
  }
}
