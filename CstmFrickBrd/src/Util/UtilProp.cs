using System.Collections.Generic;
using System.Linq;


namespace CstmFrickBrd.Util {
  /// <summary>
  /// Joins a dictionary into "k1,v1,k2,v2" in enumeration order; an empty dictionary gives "".
  /// </summary>
  public static class UtilProp {
    public static string ToStr<Key, Value>(this Dictionary<Key, Value> dic) {
      return string.Join(",", dic.Select(e => $"{e.Key},{e.Value}"));
    }
  }
}
