/*
 * Reads and writes T as XML with one XmlSerializer, from a string or a file.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace ProjectBase.Utils
{
    public class XmlHelper<T>
    {
        private readonly XmlSerializer serializer = new XmlSerializer(typeof(T));

        public string Serialize(T value)
        {
            // Written as UTF-8, so the declaration matches a file saved from the returned text.
            using (var stream = new MemoryStream())
            {
                var writer = new StreamWriter(stream, new UTF8Encoding(false));
                serializer.Serialize(writer, value);
                writer.Flush();
                return Encoding.UTF8.GetString(stream.ToArray());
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
