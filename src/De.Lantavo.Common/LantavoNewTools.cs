/*
 * Deep-copies an object by writing it to XML in memory and reading it back.
 */
using System.IO;
using System.Xml.Serialization;

namespace De.Lantavo.Common
{
    public static class LantavoNewTools
    {
        /// <summary>
        ///     Makes a deep copy by an <see cref="XmlSerializer" /> round trip.
        /// </summary>
        public static T DeepClone<T>(T source)
        {
            // A null source gives default(T) without creating a serializer.
            if (source == null) return default(T);

            // Uses the runtime type, not T, so a derived object keeps its type. Only the members
            // XmlSerializer handles survive the copy.
            XmlSerializer serializer = new XmlSerializer(source.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, source);
                // Rewinds the stream; otherwise Deserialize would start reading at the end.
                stream.Position = 0;
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
