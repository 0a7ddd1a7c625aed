/*
 * Sends text and virtual keys to the focused application and offers sticky modifier keys plus
 * in-place edits of the last typed character. A modifier press toggles its flag: the key is held
 * down while the flag is true and released when it becomes false. Each toggle is reported through
 * the showWindow callback as a flag name and its new state. Send records the last character string
 * in JustBeforeChar. The Change* methods rewrite it by sending a backspace and a replacement, then
 * store the replacement so the edits can be repeated.
 */
using System;
using System.Windows.Forms;

namespace CstmFrickBrd.Util {
  public static class UtilKeys {
    /// <summary>
    /// Windows virtual-key codes; VK_MENU is the Alt key.
    /// </summary>
    private const int VK_SHIFT = 0x10;
    private const int VK_CONTROL = 0x11;
    private const int VK_MENU = 0x12;
    private const int VK_LWIN = 0x5B;

    public static bool AltFlag { get; set; } = false;
    public static bool CtrlFlag { get; set; } = false;
    public static bool ShiftFlag { get; set; } = false;
    public static bool CapsFlag { get; set; } = false;
    public static bool WinFlag { get; set; } = false;
    public static bool OtherFlag { get; set; } = false;
    /// <summary>
    /// Empty means there is nothing to rewrite, and the Change* methods then do nothing.
    /// </summary>
    private static string JustBeforeChar { get; set; } = string.Empty;

    public static void SendWait(string str) {
      Log.Trace(Def.S_FSTART);
      SendKeys.SendWait(str);
    }

    public static void Send(string str, Action<string, bool> showWindow) {
      Log.Trace(Def.S_FSTART);
      if (string.IsNullOrEmpty(str)) {
        return;
      }

      // アルファベットなら大文字変換する際のキー取って置く
      if (Char.IsLetter(str, 0)) {
        JustBeforeChar = ShiftFlag ? str.ToUpper() : str;
      } else {
        JustBeforeChar = string.Empty;
      }

      SendKeys.SendWait(str);
    }

    /// <summary>
    /// Reports every modifier as released to the UI before resetting the flags and sending the
    /// key-ups.
    /// </summary>
    private static void ClearPressed(Action<string, bool> showWindow) {
      showWindow.Invoke("ShiftFlag", false);
      showWindow.Invoke("CtrlFlag", false);
      showWindow.Invoke("AltFlag", false);
      showWindow.Invoke("WinFlag", false);

      ShiftFlag = false;
      CtrlFlag = false;
      AltFlag = false;
      WinFlag = false;
      ClearPressed();
    }

    /// <summary>
    /// Sends key-up for all four modifiers regardless of their flags, which releases any that are
    /// still held.
    /// </summary>
    internal static void ClearPressed() {
      WinApi.SendKeyUp(VK_SHIFT);
      WinApi.SendKeyUp(VK_CONTROL);
      WinApi.SendKeyUp(VK_MENU);
      WinApi.SendKeyUp(VK_LWIN);
    }

    /// <summary>
    /// When pressed is true, the key is latched: the first call sends key-down and the next sends
    /// key-up. Example: two calls with 0x10 set ShiftFlag to true and then false. All keys other
    /// than the four modifiers share the single OtherFlag. When pressed is false, the key goes
    /// through WinApi.SendKey instead and no flag is touched.
    /// </summary>
    public static void SendVirtualKey(int key, bool pressed, Action<string, bool> showWindow) {
      if (pressed) {
        switch (key) {
          case VK_SHIFT:
            ShiftFlag = ToggleKey("ShiftFlag", ShiftFlag, key, showWindow);
            return;

          case VK_CONTROL:
            CtrlFlag = ToggleKey("CtrlFlag", CtrlFlag, key, showWindow);
            return;

          case VK_MENU:
            AltFlag = ToggleKey("AltFlag", AltFlag, key, showWindow);
            return;

          case VK_LWIN:
            WinFlag = ToggleKey("WinFlag", WinFlag, key, showWindow);
            return;

          default:
            OtherFlag = ToggleKey("OtherFlag", OtherFlag, key, showWindow);
            return;
        }
      } else {
        WinApi.SendKey(key);
      }
    }


    private static bool ToggleKey(string flagStr, bool flag, int key, Action<string, bool> showWindow) {
      var ret = !flag;
      // The UI is notified of the new state before the key event is sent.
      showWindow.Invoke(flagStr, ret);
      if (ret)
        WinApi.SendKeyDown(key);
      else 
        WinApi.SendKeyUp(key);
      return ret;
    }

    /// <summary>
    /// 直前に打った文字を大文字にしたり・小文字にしたりするメソッド
    /// </summary>
    public static void ChangeBigBeforeChar() {
      if (string.IsNullOrEmpty(JustBeforeChar)) return;
      // Case is decided by the first character. Example: "a" becomes "A", and "A" becomes "a".
      string bfstr = char.IsUpper(JustBeforeChar[0]) ? JustBeforeChar.ToLower() : JustBeforeChar.ToUpper();
      if (!string.IsNullOrEmpty(bfstr)) {
        SendWait("{BS}");
        SendWait(bfstr);
        JustBeforeChar = bfstr;
      }
    }
    public static void ChangeBigBeforeJchar() {
      if (!string.IsNullOrEmpty(JustBeforeChar)) {
        string bfstr = GetChangeSmallJChar(JustBeforeChar);
        SendWait("{BS}");
        SendWait(bfstr);
        JustBeforeChar = bfstr;
      }
    }

    /// <summary>
    /// The lookup covers romaji only. Example: "ka" becomes "ga"; any string that is not in the
    /// table is resent unchanged.
    /// </summary>
    public static void ChangeDakuten() {
      if (!string.IsNullOrEmpty(JustBeforeChar)) {
        var chgStr = GetDakutenChar(JustBeforeChar);
        SendWait("{BS}");
        SendWait(chgStr);
        JustBeforeChar = chgStr;
      }
    }
    public static void ChangeHanDakuten() {
      if (!string.IsNullOrEmpty(JustBeforeChar)) {
        var chgStr = GetHanDakutenChar(JustBeforeChar);
        SendWait("{BS}");
        SendWait(chgStr);
        JustBeforeChar = chgStr;
      }
    }

    /// <summary>
    /// A two-way table between large and small forms in romaji, hiragana and katakana. Romaji forms
    /// add or drop a leading "l", so applying it twice restores the input. Example: "tu" becomes
    /// "ltu", and "ltu" becomes "tu". Strings that are not listed come back unchanged.
    /// </summary>
    public static string GetChangeSmallJChar(string ch) {
      switch (ch) {
        case "a":
          return "la";
        case "i":
          return "li";
        case "u":
          return "lu";
        case "e":
          return "le";
        case "o":
          return "lo";

        case "tu":
          return "ltu";
        case "ya":
          return "lya";
        case "yu":
          return "lyu";
        case "yo":
          return "lyo";
        case "wa":
          return "lwa";

        case "la":
          return "a";
        case "li":
          return "i";
        case "lu":
          return "u";
        case "le":
          return "e";
        case "lo":
          return "o";

        case "ltu":
          return "tu";
        case "lya":
          return "ya";
        case "lyu":
          return "yu";
        case "lyo":
          return "yo";
        case "lwa":
          return "wa";

        case "あ":
          return "ぁ";
        case "い":
          return "ぃ";
        case "う":
          return "ぅ";
        case "え":
          return "ぇ";
        case "お":
          return "ぉ";

        case "つ":
          return "っ";
        case "や":
          return "ゃ";
        case "ゆ":
          return "ゅ";
        case "よ":
          return "ょ";
        case "わ":
          return "ゎ";

        case "ア":
          return "ァ";
        case "イ":
          return "ィ";
        case "ウ":
          return "ゥ";
        case "エ":
          return "ェ";
        case "オ":
          return "ォ";

        case "カ":
          return "ヵ";
        case "ク":
          return "ㇰ";
        case "ケ":
          return "ヶ";
        case "シ":
          return "ㇱ";
        case "ス":
          return "ㇲ";

        case "ツ":
          return "ッ";
        case "ト":
          return "ㇳ";
        case "ヌ":
          return "ㇴ";
        case "ハ":
          return "ㇵ";
        case "ヒ":
          return "ㇶ";

        case "フ":
          return "ㇷ";
        case "ヘ":
          return "ㇸ";
        case "ホ":
          return "ㇹ";
        case "ム":
          return "ㇺ";
        case "ヤ":
          return "ャ";

        case "ユ":
          return "ュ";
        case "ヨ":
          return "ョ";
        case "ラ":
          return "ㇻ";
        case "リ":
          return "ㇼ";
        case "ル":
          return "ㇽ";

        case "レ":
          return "ㇾ";
        case "ロ":
          return "ㇿ";
        case "ワ":
          return "ヮ";

        case "ぁ":
          return "あ";
        case "ぃ":
          return "い";
        case "ぅ":
          return "う";
        case "ぇ":
          return "え";
        case "ぉ":
          return "お";

        case "っ":
          return "つ";
        case "ゃ":
          return "や";
        case "ゅ":
          return "ゆ";
        case "ょ":
          return "よ";
        case "ゎ":
          return "わ";

        case "ァ":
          return "ア";
        case "ィ":
          return "イ";
        case "ゥ":
          return "ウ";
        case "ェ":
          return "エ";
        case "ォ":
          return "オ";

        case "ヵ":
          return "カ";
        case "ㇰ":
          return "ク";
        case "ヶ":
          return "ケ";
        case "ㇱ":
          return "シ";
        case "ㇲ":
          return "ス";

        case "ッ":
          return "ツ";
        case "ㇳ":
          return "ト";
        case "ㇴ":
          return "ヌ";
        case "ㇵ":
          return "ハ";
        case "ㇶ":
          return "ヒ";

        case "ㇷ":
          return "フ";
        case "ㇸ":
          return "ヘ";
        case "ㇹ":
          return "ホ";
        case "ㇺ":
          return "ム";
        case "ャ":
          return "ヤ";

        case "ュ":
          return "ユ";
        case "ョ":
          return "ヨ";
        case "ㇻ":
          return "ラ";
        case "ㇼ":
          return "リ";
        case "ㇽ":
          return "ル";

        case "ㇾ":
          return "レ";
        case "ㇿ":
          return "ロ";
        case "ヮ":
          return "ワ";

        default:
          return ch;
      }
    }

    /// <summary>
    /// 濁点
    /// </summary>
    public static string GetDakutenChar(string ch) {
      switch (ch) {
        // "u" maps to "vu".
        case "u": return "vu";
        case "ka": return "ga";
        case "ki": return "gi";
        case "ku": return "gu";
        case "ke": return "ge";
        case "ko": return "go";
        case "sa": return "za";
        case "si": return "zi";
        case "su": return "zu";
        case "se": return "ze";
        case "so": return "zo";
        case "ta": return "da";
        case "ti": return "di";
        case "tu": return "du";
        case "te": return "de";
        case "to": return "do";

        case "ha": return "ba";
        case "hi": return "bi";
        case "hu": return "bu";
        case "he": return "be";
        case "ho": return "bo";
        default: return ch;
      }
    }

    /// <summary>
    /// 半濁点
    /// </summary>
    public static string GetHanDakutenChar(string ch) {
      switch (ch) {
        case "ha": return "pa";
        case "hi": return "pi";
        case "hu": return "pu";
        case "he": return "pe";
        case "ho": return "po";
        default: return ch;
      }
    }


    internal static void ChangeKana() {
      // F7 is the key a Japanese IME uses to convert pending input to katakana.
      SendWait("{F7}");
    }
  }
}
