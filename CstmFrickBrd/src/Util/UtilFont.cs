using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CstmFrickBrd.Util {
  public static class UtilFont {
    private const float MaxFontSize = 400;

    /// <summary>
    /// The largest whole font size at which the text block's text fits in width × height, at least
    /// 1. Without a usable size the block's present font size is returned.
    /// </summary>
    public static float GetFontSize(TextBlock textBlock, double width, double height) {
      if (double.IsNaN(width) || double.IsNaN(height) || width <= 0 || height <= 0) {
        return (float)textBlock.FontSize;
      }
      var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
      var pixelsPerDip = VisualTreeHelper.GetDpi(textBlock).PixelsPerDip;
      float size = 1;
      while (size < MaxFontSize) {
        var text = new FormattedText(textBlock.Text ?? "", CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
          typeface, size + 1, Brushes.Black, pixelsPerDip);
        if (text.WidthIncludingTrailingWhitespace > width || text.Height > height) break;
        size++;
      }
      return size;
    }
  }
}
