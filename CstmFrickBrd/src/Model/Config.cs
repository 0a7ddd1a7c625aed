using System.Xml.Serialization;

namespace CstmFrickBrd.Model {
  /// <summary>
  /// The key config in use. Conf is null until the start loads Save.Data.ConfigXml into it.
  /// </summary>
  public static class AppData {
    public static Config Conf { get; set; }
  }

  /// <summary>
  /// Root of a key config file (Xml folder). Each group is one layer of keys on the same cells.
  /// </summary>
  [XmlRoot("Config")]
  public class Config {
    [XmlArrayItem("Group")]
    public ConfigGroup[] Groups { get; set; }
  }

  /// <summary>
  /// One layer of keys. ImeMode is the text of an ImeMode value ("Japanese", "English"); Init
  /// marks the group shown at start.
  /// </summary>
  public class ConfigGroup {
    [XmlAttribute] public string Name { get; set; }
    [XmlAttribute] public string ImeMode { get; set; }
    [XmlAttribute] public bool Init { get; set; }
    [XmlElement("Key")] public ConfigGroupKey[] Keys { get; set; }
  }

  /// <summary>
  /// One key: its cell, whether holding it repeats the centre, and what the tap and the four
  /// flicks send.
  /// </summary>
  public class ConfigGroupKey {
    public KeyPosition Position { get; set; } = new KeyPosition();
    [XmlAttribute] public bool LongPress { get; set; }
    public ConfigKeyValue Center { get; set; } = new ConfigKeyValue();
    public ConfigKeyValue Up { get; set; } = new ConfigKeyValue();
    public ConfigKeyValue Down { get; set; } = new ConfigKeyValue();
    public ConfigKeyValue Left { get; set; } = new ConfigKeyValue();
    public ConfigKeyValue Right { get; set; } = new ConfigKeyValue();
  }

  public class KeyPosition {
    [XmlAttribute] public int X { get; set; }
    [XmlAttribute] public int Y { get; set; }
  }

  /// <summary>
  /// What one direction of a key sends. A Code above zero is an action code or a virtual key
  /// (Press latches it); otherwise Value is typed as SendKeys text. Code 1070 starts Launch with
  /// Args. Preview, when set, is the label shown instead of Value.
  /// </summary>
  public class ConfigKeyValue {
    [XmlAttribute] public int Code { get; set; }
    [XmlAttribute] public bool Press { get; set; }
    [XmlAttribute] public string Value { get; set; }
    [XmlAttribute] public string Launch { get; set; }
    [XmlAttribute] public string Args { get; set; }
    [XmlAttribute] public string Preview { get; set; }
  }
}
