using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Utilities
{
    public static class Utils
    {
        /// <summary>
        /// Turns percent-escaped characters back into the characters, e.g. "Cu%2C ppm" gives
        /// "Cu, ppm".
        /// </summary>
        public static string UnEscape(string value)
        {
            return value == null ? null : Uri.UnescapeDataString(value);
        }

        public static Stream GenerateStreamFromString(string s)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// The delimiter when the text already holds something, else nothing.
        /// </summary>
        public static string DelimiterIfRequired(string text, string delimiter)
        {
            return string.IsNullOrEmpty(text) ? "" : delimiter;
        }

        public static string ShowThreadInformationBrief()
        {
            Thread t = Thread.CurrentThread;
            return $" {t.ManagedThreadId} B/g:{t.IsBackground} Pool: {t.IsThreadPoolThread} ";
        }

        /// <summary>
        /// Deserialises the XML as the first of the types whose root element it carries; null
        /// when it fits none.
        /// </summary>
        public static object DeserializeGLMObjectFromString(string xml, Type[] types)
        {
            foreach (var type in types)
            {
                using (var reader = XmlReader.Create(new StringReader(xml)))
                {
                    var serializer = new XmlSerializer(type);
                    if (serializer.CanDeserialize(reader))
                        return serializer.Deserialize(reader);
                }
            }
            return null;
        }
    }
}
