/*
 * Reads and writes T as XML with one XmlSerializer, from a string or a file.
 */
using System.IO;
using System.Xml.Serialization;

namespace ProjectBase.Utils
{
    public class XmlHelper<T>
    {
        private readonly XmlSerializer serializer = new XmlSerializer(typeof(T));

        public string Serialize(T value)
        {
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        public T Deserialize(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public T DeserializeFromPath(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)serializer.Deserialize(stream);
            }
        }
    }
}
