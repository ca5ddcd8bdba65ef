// SerDes: the XML (de)serialization the settings and the UI call, over XmlSerializer.
using System;
using System.IO;
using System.Xml.Serialization;

namespace Briteria.Storage
{
    public static class SerDes
    {
        public enum XmlEncoding
        {
            Unknown,
            None,
            PlainText
        }

        public static string ObjectToXmlString<T>(T obj)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// encoding is set to PlainText only after Deserialize returns, so a throw leaves it
        /// Unknown. A non-null type replaces typeof(T) for the serializer, but the result is still
        /// cast to T, so it must be T or a subtype.
        /// </summary>
        public static T XmlStringToObject<T>(this string xml, out XmlEncoding encoding, Type type = null)
        {
            encoding = XmlEncoding.Unknown;
            using (var reader = new StringReader(xml))
            {
                var obj = (T)new XmlSerializer(type ?? typeof(T)).Deserialize(reader);
                encoding = XmlEncoding.PlainText;
                return obj;
            }
        }

        public static bool TryXmlStringToObject<T>(string xml, out T obj)
        {
            obj = default(T);
            // Null or empty input returns false without building a serializer.
            if (string.IsNullOrEmpty(xml))
                return false;
            // Any failure, including malformed XML, a wrong root element or a failed cast, returns
            // false with obj left at default(T).
            try
            {
                obj = XmlStringToObject<T>(xml, out _);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
