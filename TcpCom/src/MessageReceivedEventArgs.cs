/*
 * Carries one received XML message and turns it back into objects, first restoring the namespace
 * declarations the sending side strips, then reading it with XmlSerializer.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Utilities;
using System.Xml;

namespace TcpCom
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public string XML { get; internal set; }
        public string Sample { get; internal set; }
        public int MsgID { get; internal set; }
        /// <summary>
        /// Assumes the XML holds a T; a root element that does not match makes the serializer
        /// throw.
        /// </summary>
        public T Deserialize<T>()
        {
            using (var stringReader = new StringReader(XmlHelper.XmlToNetStyle(typeof(T), this.XML)))
            {
                var deserializer = new XmlSerializer(typeof(T));
                return (T)deserializer.Deserialize(stringReader);
            }

        }

        /// <summary>
        /// Tries the types in the given order and returns the first object whose serializer accepts
        /// the root element; returns null when none does or the list is empty. An exception while
        /// trying one type ends the search and reaches the caller.
        /// </summary>
        public object Deserialize(params Type[] allowedTypes)
        {
            foreach (var type in allowedTypes)
            {
                try
                {

                    using (var stringReader = new StringReader(XmlHelper.XmlToNetStyle(type, this.XML)))
                    {
                        using (var xmlReader = new XmlTextReader(stringReader))
                        {
                            // Keeps the reader from resolving external references.
                            xmlReader.XmlResolver = null;
                            var deserializer = new XmlSerializer(type);

                            if (deserializer.CanDeserialize(xmlReader))
                            {
                                return deserializer.Deserialize(xmlReader);
                            }
                        }
                    }

                }
                catch (Exception)
                {
                    throw;
                }

            }

            return null;


        }


    }
}
