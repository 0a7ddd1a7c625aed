using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Markup;

namespace CstmFrickBrd.Util {
  /// <summary>
  /// The folders of the program's files and the lists the settings window offers. Designs, key
  /// configs, previews and pictures lie in folders beside the exe; the save files lie in a
  /// per-user folder. The lists hold bare file names, as Save stores them.
  /// </summary>
  public static class UtilConfDir {
    private static readonly string ExeDir = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>Per-user settings folder that holds the save files.</summary>
    public static string SaveDirPath { get; } =
      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Def.S_EXE_NAME);

    /// <summary>Main designs and key designs (named *KD.xaml).</summary>
    public static string DesignDir { get; } = Path.Combine(ExeDir, "Design");

    /// <summary>Key configs.</summary>
    public static string XmlDir { get; } = Path.Combine(ExeDir, "Xml");

    /// <summary>Preview designs.</summary>
    public static string PreviewDesignXamlDir { get; } = Path.Combine(ExeDir, "Preview");

    /// <summary>Pictures, relative to the program, as a relative Uri resolves it.</summary>
    public static string PictureDir { get; } = "Picture";

    private const string KeyDesignSuffix = "KD.xaml";
    private static readonly string[] PictureExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif" };

    /// <summary>
    /// Loads a loose XAML file. Relative references inside it resolve from its folder.
    /// </summary>
    public static object ReadXaml(string path) {
      var fullPath = Path.GetFullPath(path);
      using (var stream = File.OpenRead(fullPath)) {
        return XamlReader.Load(stream, new ParserContext { BaseUri = new Uri(fullPath) });
      }
    }

    public static List<string> GetDesignXamlList() {
      return Files(DesignDir, "*.xaml").Where(f => !f.EndsWith(KeyDesignSuffix)).ToList();
    }

    public static List<string> GetKeyXamlList() {
      return Files(DesignDir, "*" + KeyDesignSuffix).ToList();
    }

    public static List<string> GetXmlList() {
      return Files(XmlDir, "*.xml").ToList();
    }

    public static List<string> GetPreviewXamlList() {
      return Files(PreviewDesignXamlDir, "*.xaml").ToList();
    }

    /// <summary>
    /// Starts with "" (no picture), the default of Save.MainFormPicture.
    /// </summary>
    public static List<string> GetPictureList() {
      var pictures = Files(Path.Combine(ExeDir, PictureDir), "*.*")
        .Where(f => PictureExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()));
      return new[] { "" }.Concat(pictures).ToList();
    }

    private static IEnumerable<string> Files(string dir, string pattern) {
      if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
      return Directory.GetFiles(dir, pattern).Select(Path.GetFileName).OrderBy(f => f);
    }
  }
}
