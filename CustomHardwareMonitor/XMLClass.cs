using System.IO;
using System.Xml.Serialization;

namespace CustomHardwareMonitor
{
    internal static class XMLClass
    {
        /// <summary>
        /// Returns the XML as a string; nothing is written to disk.
        /// </summary>
        public static string SaveToFile<T>(T control)
        {
            StringWriter sw = new StringWriter();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            xmlSerializer.Serialize(sw, control);
            return sw.ToString();
        }

        /// <summary>
        /// Takes XML text, not a file path.
        /// </summary>
        public static T LoadFromFile<T>(string s)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            return (T)xmlSerializer.Deserialize(new StringReader(s));
        }
    }

}
