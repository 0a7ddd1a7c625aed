using System;
using System.Diagnostics;

namespace CstmFrickBrd.Util {
  /// <summary>
  /// Every logging method has an empty body, so calls only evaluate their arguments and produce no
  /// output. Obj is a shared object that other code can lock on.
  /// </summary>
  public static class Log {
    public static Object Obj = new Object();
    public static void Trace(string str) {
    }
    public static void Warn(string str) {
    }
    public static void Debug(string str) {
    }
    public static void Error(string str) {
    }

    public static void Fatal(string str) {
    }
  }
}
