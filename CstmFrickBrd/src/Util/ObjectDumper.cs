using System.Linq;

namespace CstmFrickBrd.Util {
  /// <summary>
  /// Text of an object's public properties for trace logs, one level deep.
  /// </summary>
  public static class ObjectDumper {
    public static string Dump(object obj) {
      if (obj == null) return "null";
      var props = obj.GetType().GetProperties()
        .Where(p => p.GetIndexParameters().Length == 0)
        .Select(p => p.Name + "=" + p.GetValue(obj));
      return obj.GetType().Name + "{" + string.Join(", ", props) + "}";
    }
  }
}
