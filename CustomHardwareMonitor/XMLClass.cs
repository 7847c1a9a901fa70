using System.IO;
using System.Xml.Serialization;

namespace CustomHardwareMonitor
{
    internal static class XMLClass
    {
        /// <summary>
        /// Returns the XML as a string.
        /// </summary>
        public static string ToXml<T>(T data)
        {
            StringWriter sw = new StringWriter();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            xmlSerializer.Serialize(sw, data);
            return sw.ToString();
        }

        /// <summary>
        /// Reads an object back from the XML text that ToXml gives.
        /// </summary>
        public static T FromXml<T>(string xml)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            return (T)xmlSerializer.Deserialize(new StringReader(xml));
        }
    }

}
