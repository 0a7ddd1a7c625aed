/*
 * Copies window and touch-pad geometry between live UI objects and Save.Data, and forwards file
 * persistence to Save. Save.Data must already be loaded, since every method dereferences it. When
 * loading, the window position is pulled back onto the virtual screen. Sizes are applied only when
 * the stored value is positive, so the -1 defaults leave the controls at their own sizes.
 */
using System.Windows;

using CstmFrickBrd.View;
using CstmFrickBrd.Model;

namespace CstmFrickBrd.Util {
  public static class UserConfToObj {
    public static void SaveObjToMemory(Window window, TouchPadForm tPad) {
      Save.Data.WindowResizeMode = window.ResizeMode;

      SaveWindowBounds(window);
      // A disposed touch pad is skipped, and its previously stored size stays as it is.
      if (tPad.IsDisposed) return;

      SaveTouchPadBounds(tPad);
    }

    public static void SaveMemoryToFile() {
      Save.SaveFile();
    }

    public static void LoadMemoryToObj(Window window, TouchPadForm touchPad) {
      Log.Debug(Def.S_FSTART);
      var save = Save.Data;
      window.ResizeMode = save.WindowResizeMode;
      window.Topmost = save.TopMost;

      LoadWinPosSize(window);
      LoadTouchPadSize(touchPad);
    }

    private static void SaveWindowBounds(Window window) {
      var save = Save.Data;
      save.WindowLeft = window.Left;
      save.WindowTop = window.Top;
      save.WindowWidth = window.Width;
      save.WindowHeight = window.Height;
    }

    private static void SaveTouchPadBounds(TouchPadForm tPad) {
      var save = Save.Data;
      save.TouchPadWidth = tPad.Width;
      save.TouchPadHight = tPad.Height;
    }

    private static void LoadWinPosSize(Window window) {
      var save = Save.Data;

      window.Left = save.WindowLeft;
      window.Top = save.WindowTop;
      // With the default WindowLeft of -1, the window is moved to 0.
      if (window.Left < 0)
        window.Left = 0;
      // Moves the window left so its right edge lies on the screen edge. Example: screen width
      // 1920, saved left 1800 and width 300 give 2100 > 1920, so Left becomes 1620.
      if (save.WindowLeft + save.WindowWidth > SystemParameters.VirtualScreenWidth)
        window.Left = SystemParameters.VirtualScreenWidth - save.WindowWidth;
      if (window.Top < 0)
        window.Top = 0;
      if (save.WindowTop + save.WindowHeight > SystemParameters.VirtualScreenHeight)
        window.Top = SystemParameters.VirtualScreenHeight - save.WindowHeight;

      if (save.WindowWidth > 0)
        window.Width = save.WindowWidth;
      if (save.WindowHeight > 0)
        window.Height = save.WindowHeight;
    }

    public static void LoadTouchPadSize(TouchPadForm tpad) {
      if (tpad.IsDisposed) return;

      var save = Save.Data;
      if (save.TouchPadWidth > 0) tpad.Width = save.TouchPadWidth;
      if (save.TouchPadHight > 0) tpad.Height = save.TouchPadHight;
    }
  }
}
