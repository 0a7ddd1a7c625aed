using System.Windows.Media;

namespace CstmFrickBrd.Util
{
    /// <summary>
    /// Builds a solid brush from a color string such as "#FF000000"; text the converter cannot
    /// parse throws.
    /// </summary>
    public static class UtilColor
    {
        public static SolidColorBrush ConvArgbToBrush(string argb)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(argb));
        }
    }
}
