using System;

namespace CstmFrickBrd.Util {
  public static class UtilImeMode {
    /// <summary>
    /// "Japanese" or "English" (any case) gives that mode; any other text gives None.
    /// </summary>
    public static ImeMode StrToImeMode(string str) {
      return Enum.TryParse(str, true, out ImeMode mode) ? mode : ImeMode.None;
    }
  }
}
