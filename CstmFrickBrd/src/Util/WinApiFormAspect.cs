using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace CstmFrickBrd.Util {
  /// <summary>
  /// Keeps the width/height ratio of a window (WPF) or a form (Windows Forms) while the user
  /// resizes it by its frame, as long as FuncSyncFlag() is true.
  /// </summary>
  public class WinApiFormAspect {
    private const int WM_SIZING = 0x0214;
    private const int WMSZ_TOP = 3;
    private const int WMSZ_BOTTOM = 6;

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT {
      public int Left;
      public int Top;
      public int Right;
      public int Bottom;
    }

    private readonly Window window;
    private readonly System.Windows.Forms.Form form;
    private readonly FormHook formHook;
    // HwndSource keeps its hooks by weak reference only, so the hook is held here.
    private readonly HwndSourceHook windowHook;

    /// <summary>Whether the ratio is kept now.</summary>
    public Func<bool> FuncSyncFlag { get; set; } = () => false;

    /// <summary>Width divided by height.</summary>
    public double Value { get; private set; } = 1;

    /// <summary>The window must have a handle.</summary>
    public WinApiFormAspect(Window window) {
      this.window = window;
      CalcAspectRate();
      windowHook = WndProc;
      HwndSource.FromHwnd(new WindowInteropHelper(window).Handle)?.AddHook(windowHook);
    }

    public WinApiFormAspect(System.Windows.Forms.Form form) {
      this.form = form;
      CalcAspectRateForm();
      formHook = new FormHook(this);
      formHook.AssignHandle(form.Handle);
    }

    /// <summary>Takes the ratio from the window's present size.</summary>
    public void CalcAspectRate() {
      Value = window.Width / window.Height;
    }

    /// <summary>Takes the ratio from the form's present size.</summary>
    public void CalcAspectRateForm() {
      Value = (double)form.Width / form.Height;
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
      if (msg == WM_SIZING) {
        KeepRate(wParam, lParam);
      }
      return IntPtr.Zero;
    }

    /// <summary>
    /// Dragging the top or bottom edge sets the width from the height; every other edge or corner
    /// sets the height from the width.
    /// </summary>
    private void KeepRate(IntPtr wParam, IntPtr lParam) {
      if (!FuncSyncFlag() || double.IsNaN(Value) || Value <= 0) return;
      var rect = Marshal.PtrToStructure<RECT>(lParam);
      var edge = wParam.ToInt32();
      if (edge == WMSZ_TOP || edge == WMSZ_BOTTOM) {
        rect.Right = rect.Left + (int)((rect.Bottom - rect.Top) * Value);
      } else {
        rect.Bottom = rect.Top + (int)((rect.Right - rect.Left) / Value);
      }
      Marshal.StructureToPtr(rect, lParam, false);
    }

    private class FormHook : System.Windows.Forms.NativeWindow {
      private readonly WinApiFormAspect owner;

      public FormHook(WinApiFormAspect owner) {
        this.owner = owner;
      }

      protected override void WndProc(ref System.Windows.Forms.Message m) {
        if (m.Msg == WM_SIZING) {
          owner.KeepRate(m.WParam, m.LParam);
        }
        base.WndProc(ref m);
      }
    }
  }
}
