using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace CstmFrickBrd.Util {
  /// <summary>
  /// Win32 calls: windows that never take activation, key and mouse input, and the IME state.
  /// </summary>
  public static class WinApi {
    private const int GWL_EXSTYLE = -20;
    private const int WS_EX_NOACTIVATE = 0x08000000;
    private const int WM_MOUSEACTIVATE = 0x0021;
    private const int MA_NOACTIVATE = 3;
    private const int WM_IME_CONTROL = 0x0283;
    private const int IMC_GETOPENSTATUS = 0x0005;
    private const uint KEYEVENTF_KEYUP = 0x0002;
    private const uint MOUSEEVENTF_WHEEL = 0x0800;
    private const uint MOUSEEVENTF_HWHEEL = 0x1000;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    [DllImport("imm32.dll")]
    private static extern IntPtr ImmGetDefaultIMEWnd(IntPtr hWnd);
    [DllImport("user32.dll")]
    private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);
    [DllImport("user32.dll")]
    private static extern void mouse_event(uint dwFlags, int dx, int dy, int dwData, UIntPtr dwExtraInfo);
    [DllImport("user32.dll")]
    private static extern bool SetCursorPos(int x, int y);

    /// <summary>
    /// Gives the window WS_EX_NOACTIVATE, so clicking or touching it leaves the focus where it is.
    /// A zero handle (no window yet) is left alone.
    /// </summary>
    public static void SetNotActiveWindow(IntPtr hwnd) {
      if (hwnd == IntPtr.Zero) return;
      SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
    }

    // HwndSource keeps its hooks by weak reference only, so the hook is held here.
    private static readonly HwndSourceHook NoActivateHook = (IntPtr h, int msg, IntPtr w, IntPtr l, ref bool handled) => {
      if (msg != WM_MOUSEACTIVATE) return IntPtr.Zero;
      handled = true;
      return new IntPtr(MA_NOACTIVATE);
    };

    /// <summary>
    /// Keeps the window non-activating: a mouse activation is answered with MA_NOACTIVATE.
    /// </summary>
    public static void Load(Window window) {
      var hwnd = new WindowInteropHelper(window).Handle;
      SetNotActiveWindow(hwnd);
      HwndSource.FromHwnd(hwnd)?.AddHook(NoActivateHook);
    }

    /// <summary>
    /// Japanese while the IME of the foreground window is open, else English.
    /// </summary>
    public static ImeMode GetIme() {
      var ime = ImmGetDefaultIMEWnd(GetForegroundWindow());
      var open = SendMessage(ime, WM_IME_CONTROL, new IntPtr(IMC_GETOPENSTATUS), IntPtr.Zero);
      return open != IntPtr.Zero ? ImeMode.Japanese : ImeMode.English;
    }

    public static void SendKeyDown(int vk) {
      keybd_event((byte)vk, 0, 0, UIntPtr.Zero);
    }

    public static void SendKeyUp(int vk) {
      keybd_event((byte)vk, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
    }

    public static void SendKey(int vk) {
      SendKeyDown(vk);
      SendKeyUp(vk);
    }

    /// <summary>
    /// The x coordinate of a pointer message's lParam (signed, for multi-monitor setups).
    /// </summary>
    public static int LoWord(int value) {
      return (short)(value & 0xFFFF);
    }

    /// <summary>
    /// The y coordinate of a pointer message's lParam.
    /// </summary>
    public static int HiWord(int value) {
      return (short)((value >> 16) & 0xFFFF);
    }

    public static void MoveMouse(int x, int y) {
      SetCursorPos(x, y);
    }

    public static void WheelX(int delta) {
      mouse_event(MOUSEEVENTF_HWHEEL, 0, 0, delta, UIntPtr.Zero);
    }

    public static void WheelY(int delta) {
      mouse_event(MOUSEEVENTF_WHEEL, 0, 0, delta, UIntPtr.Zero);
    }
  }
}
