using CstmFrickBrd.Model;

namespace CstmFrickBrd.Util {
  public static class UtilConfFile {
    /// <summary>
    /// The per-user settings folder.
    /// </summary>
    public static string GetPathAppData() {
      return UtilConfDir.SaveDirPath;
    }

    /// <summary>
    /// The save file of this instance, the one Save.SaveFile writes.
    /// </summary>
    public static string GetSaveFilePath() {
      return UtilConfDir.SaveDirPath + @"\" + "save" + ProcessData.ProcessInstanceId + ".xml";
    }
  }
}
