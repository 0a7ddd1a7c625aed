using System;

namespace CstmFrickBrd.Util {
  /// <summary>
  /// Runs event handler bodies so that an exception never leaves the handler.
  /// </summary>
  public static class UtilExcept {
    /// <summary>
    /// Logs the text, runs the action, and logs and swallows any exception.
    /// </summary>
    public static void Catch(Action action, string logText = "") {
      try {
        Log.Trace(logText);
        action();
      } catch (Exception ex) {
        Log.Error(logText + ex);
      }
    }

    /// <summary>
    /// Runs the action. On an exception the text built from it is logged and shown to the user.
    /// </summary>
    public static void CatchAndShow(Action action, Func<Exception, string> message) {
      try {
        action();
      } catch (Exception ex) {
        var text = message(ex);
        Log.Error(text);
        System.Windows.MessageBox.Show(text, Def.S_EXE_NAME);
      }
    }
  }
}
