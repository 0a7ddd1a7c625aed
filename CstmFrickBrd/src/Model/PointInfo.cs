/*
 * Couples a key's configuration group with its preview text for the center and four directions.
 * Either part may be null, and the preview defaults to font size 10 with empty strings.
 */
namespace CstmFrickBrd.Model {
  public class PointInfo {
    public ConfigGroupKey KeyInfo { get; set; }
    public PreviewInfo Preview { get; set; }

    public PointInfo(ConfigGroupKey key = null, PreviewInfo preview = null) {
      KeyInfo = key;
      Preview = preview;
    }
  }

  public class PreviewInfo {
    public float FontSize { get; set; } = 10;
    public string Up { get; set; } = "";
    public string Left { get; set; } = "";
    public string Center { get; set; } = "";
    public string Right { get; set; } = "";
    public string Down { get; set; } = "";
  }
}
