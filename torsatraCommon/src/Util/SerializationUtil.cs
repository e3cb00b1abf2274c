using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Binary serialization of [Serializable] objects to and from Base64 text.
    /// </summary>
    public static class SerializationUtil
    {
        public static string Serialize(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Every object in the graph must be [Serializable], or BinaryFormatter throws.
                new BinaryFormatter().Serialize(stream, obj);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static object Desrialize(string text)
        {
            // The text must be Base64 from Serialize. Other text makes FromBase64String throw
            // FormatException.
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(text)))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
