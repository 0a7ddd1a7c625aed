/*
 * Writes an object to an XML file and reads one back with XmlSerializer, as App does for Config.
 */
using System.IO;
using System.Xml.Serialization;

namespace CstmFrickBrd.Util {
  public static class UtilXml {
    public static void Serialize<T>(string path, T obj) {
      // StreamWriter creates the file, or overwrites an existing one.
      using (var writer = new StreamWriter(path)) {
        new XmlSerializer(typeof(T)).Serialize(writer, obj);
      }
    }

    public static T Deserialize<T>(string path) {
      using (var reader = new StreamReader(path)) {
        return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
      }
    }
  }
}
