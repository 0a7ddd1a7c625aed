/*
 * Keeps the user settings in one static instance, Save.Data, and persists it as XML. The file
 * lives in UtilConfDir.SaveDirPath and is named "save" plus ProcessData.ProcessInstanceId, so each
 * instance id has its own file. LoadFile must run before anything reads Data, because Data is null
 * until it is assigned. The private constructor means new instances come only from LoadFile or the
 * XML reader.
 */
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using CstmFrickBrd.Util;

namespace CstmFrickBrd.Model {
  public static class ProcessData {
    /// <summary>
    /// An empty id yields "save.xml"; an id of "2" yields "save2.xml".
    /// </summary>
    public static string ProcessInstanceId { get; set; } = "";
  }
  public class Save {
    public static Save Data { get; set; }
    // ウインドウサイズと座標
    [DefaultValue(-1)] public double WindowWidth { get; set; } = -1;
    [DefaultValue(-1)] public double WindowHeight { get; set; } = -1;
    [DefaultValue(-1)] public double WindowLeft { get; set; } = -1;
    [DefaultValue(-1)] public double WindowTop { get; set; } = -1;
    [DefaultValue(true)] public bool TopMost { get; set; } = true;
    [DefaultValue(ResizeMode.CanMinimize)]
    public ResizeMode WindowResizeMode { get; set; } = ResizeMode.CanMinimize;

    // デザイン
    [DefaultValue("BlackT1.xaml")] public string DesignXaml { get; set; } = "BlackT1.xaml";
    [DefaultValue("DefaultTenKey.xml")] public string ConfigXml { get; set; } = "DefaultTenKey.xml";
    [DefaultValue("DefaultKD.xaml")] public string KeyDesignXaml { get; set; } = "DefaultKD.xaml";
    [DefaultValue("DefaultPV.xaml")] public string PreviewDesignXaml { get; set; } = "DefaultPV.xaml";

    // キーボード制御設定
    [DefaultValue(500)] public int KeyStartTimeMs { get; set; } = 500;
    /// <summary>
    /// Starting delay and repeat interval in milliseconds for held keys.
    /// </summary>
    [DefaultValue(60)] public int KeyIntarvalMs { get; set; } = 60;

    [DefaultValue("")] public string MainFormPicture { get; set; } = "";

    [DefaultValue(1)] public int MouseInitSpeed { get; set; } = 1;
    [DefaultValue(3)] public int MouseSpeed { get; set; } = 3;
    [DefaultValue(5)] public int MouseInitFrameCount { get; set; } = 5;
    [DefaultValue(1)] public int WheelInitSpeed { get; set; } = 1;
    [DefaultValue(10)] public int WheelSpeed { get; set; } = 10;
    [DefaultValue(20)] public int WheelInitFrameCount { get; set; } = 20;

    [DefaultValue(300)] public int TouchPadWidth { get; set; } = 300;
    [DefaultValue(120)] public int TouchPadHight { get; set; } = 120;

    [DefaultValue(true)] public bool MainWindowAspectRateFixed { get; set; } = true;
    [DefaultValue(true)] public bool TouchPadAspectRateFixed { get; set; } = true;



    private Save() { }

    public static void SaveFile() {
      var instID = ProcessData.ProcessInstanceId;
      var dirName = UtilConfDir.SaveDirPath + @"\";
      var fname = dirName + "save" + instID + ".xml";
      // This creates the directory before the first write and does nothing if it already exists.
      Directory.CreateDirectory(dirName);
      UtilXml.Serialize<Save>(fname, Data);
    }

    public static void LoadFile() {
      Util.Log.Debug(Util.Def.S_FSTART);
      var pid = ProcessData.ProcessInstanceId;
      var fname = UtilConfDir.SaveDirPath + @"\" + "save" + pid + ".xml";
      // Without a file, all properties take the defaults declared above.
      if (File.Exists(fname))
        Data = UtilXml.Deserialize<Save>(fname);
      else
        Data = new Save();
    }
  }
}
