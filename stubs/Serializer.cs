// Stand-in for the outside System.Fire.Serialize library, which can't be had here: only the two
// members the library calls, handing the work on to System.Text.Json.
using System.IO;
using System.Text.Json;

namespace System.Fire.Serialize
{
    /// <summary>
    /// Turns objects into bytes and back
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Serializes the object by its runtime type
        /// </summary>
        public static byte[] SerializeObject(object obj)
        {
            return JsonSerializer.SerializeToUtf8Bytes(obj);
        }

        /// <summary>
        /// Reads an object of type T from the stream
        /// </summary>
        public static T DeserializeObject<T>(Stream stream)
        {
            return JsonSerializer.Deserialize<T>(stream);
        }
    }
}
