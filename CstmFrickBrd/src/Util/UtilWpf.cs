using System;
using System.Windows;

namespace CstmFrickBrd.Util {
  public static class UtilWpf {
    /// <summary>
    /// Runs the action on the element and on every descendant in the logical tree.
    /// </summary>
    public static void RunAllChild(object element, Action<object> action) {
      action(element);
      if (element is DependencyObject dep) {
        foreach (var child in LogicalTreeHelper.GetChildren(dep)) {
          RunAllChild(child, action);
        }
      }
    }
  }
}
