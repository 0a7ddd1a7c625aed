using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace CstmFrickBrd.Util {
  public static class UtilWindow {
    /// <summary>
    /// The element's Tag text when it contains the word, else null.
    /// </summary>
    public static string ContainsTag(FrameworkElement element, string word) {
      var tag = element.Tag?.ToString();
      return tag != null && tag.Contains(word) ? tag : null;
    }

    /// <summary>
    /// Runs the action on the window's dispatcher and waits for it.
    /// </summary>
    public static void Invoke<T>(Window window, T element, Action<Window, T> action) {
      window.Dispatcher.Invoke(() => action(window, element));
    }

    /// <summary>
    /// Lets the first grid fill the window, whatever size the design gave it.
    /// </summary>
    public static void ExpandPanel(Window window, FrameworkElement element) {
      element.Width = double.NaN;
      element.Height = double.NaN;
      element.HorizontalAlignment = HorizontalAlignment.Stretch;
      element.VerticalAlignment = VerticalAlignment.Stretch;
      element.UpdateLayout();
    }

    /// <summary>
    /// Refits the labels of the keys (the elements named L_...) to the room they have.
    /// </summary>
    public static void ChangeFontSize(Window window, FrameworkElement element) {
      UtilWpf.RunAllChild(element, ele => {
        if (ele is FrameworkElement key && key.Name.StartsWith("L_")) {
          UtilWpf.RunAllChild(key, child => {
            if (child is TextBlock label) {
              var slot = LayoutInformation.GetLayoutSlot(label);
              label.FontSize = UtilFont.GetFontSize(label, slot.Width - label.Margin.Left - label.Margin.Right,
                slot.Height - label.Margin.Top - label.Margin.Bottom);
            }
          });
        }
      });
    }
  }
}
