using System;

namespace CstmFrickBrd.Util {
  /// <summary>
  /// Constants shared across the program.
  /// </summary>
  public static class Def {
    /// <summary>Log marker at the start of a method.</summary>
    public const string S_FSTART = "start";
    /// <summary>Log marker at the end of a method.</summary>
    public const string S_FEND = "end";
    /// <summary>Program name, used when the assembly has no title.</summary>
    public const string S_EXE_NAME = "FlickTouch";
    /// <summary>Result of a pointer message the touch pad handled: zero tells Windows it is done.</summary>
    public static readonly IntPtr MouseEat = IntPtr.Zero;
  }
}
