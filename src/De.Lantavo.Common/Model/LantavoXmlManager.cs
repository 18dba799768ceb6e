/*
 * Reads XML files into objects. GetXmlHeader loads the whole document and deserializes only its
 * Header child element with one shared serializer. XmlToEntity streams a file through a serializer
 * the caller supplies. Both turn XML and serializer failures into a SerializationException that
 * names the file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace De.Lantavo.Common.Model
{
    public static class LantavoXmlManager
    {
        // kept: a serializer built with an XmlRootAttribute is not cached by the framework
        private static readonly XmlSerializer HeaderSerializer = new XmlSerializer(typeof(LantavoHeader), new XmlRootAttribute("Header"));

        public static LantavoHeader GetXmlHeader(string fileName)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(fileName);
                // Looks only among the root element's direct children and takes the first element
                // named Header; when there is none, the result is null, not an exception.
                XmlElement header = document.DocumentElement["Header"];
                if (header == null)
                {
                    return null;
                }

                using (XmlNodeReader reader = new XmlNodeReader(header))
                {
                    return (LantavoHeader)HeaderSerializer.Deserialize(reader);
                }
            }
            catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
            {
                // File-not-found and other I/O errors are not caught and pass through unchanged.
                throw NotValid(fileName, ex);
            }
        }

        public static T XmlToEntity<T>(string fileName, XmlSerializer serializer)
        {
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                {
                    return (T)serializer.Deserialize(stream);
                }
            }
            catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException)
            {
                throw NotValid(fileName, ex);
            }
        }

        /// <summary>
        /// The message repeats the inner exception's message, and the cause is kept as
        /// InnerException.
        /// </summary>
        private static SerializationException NotValid(string fileName, Exception innerException)
        {
            return new SerializationException(string.Format(CultureInfo.InvariantCulture, "\"{0}\" is not valid XML: {1}", fileName, innerException.Message), innerException);
        }
    }
}
