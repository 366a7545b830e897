// Stand-in part of System.ServiceModel.Activities, written for this project: SOAP 1.1 envelopes and
// XmlSerializer message contracts (MessageContract / MessageBodyMember) for the workflow service host.
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace System.ServiceModel.Activities
{
    internal static class Soap
    {
        public const string EnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";

        public static XmlElement ReadBody(byte[] envelope)
        {
            var document = new XmlDocument();
            document.Load(new MemoryStream(envelope));
            var manager = new XmlNamespaceManager(document.NameTable);
            manager.AddNamespace("s", EnvelopeNamespace);
            var body = (XmlElement)document.SelectSingleNode("/s:Envelope/s:Body", manager);
            if (body == null)
            {
                throw new FormatException("The request is not a SOAP 1.1 envelope.");
            }

            return body;
        }

        public static byte[] Envelope(string body)
        {
            return Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"" + EnvelopeNamespace + "\"><s:Body>" + body + "</s:Body></s:Envelope>");
        }

        public static byte[] Fault(string code, string reason)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("s", "Fault", EnvelopeNamespace);
                writer.WriteElementString("faultcode", "s:" + code);
                writer.WriteElementString("faultstring", reason);
                writer.WriteEndElement();
            }

            return Envelope(text.ToString());
        }

        // Reads the body into the declared type: a message contract member by member, else its first element.
        public static object Deserialize(XmlElement body, Type type)
        {
            var contract = (MessageContractAttribute)Attribute.GetCustomAttribute(type, typeof(MessageContractAttribute));
            if (contract == null)
            {
                var element = FirstElement(body);
                return element == null ? null : new XmlSerializer(type).Deserialize(new XmlNodeReader(element));
            }

            var container = contract.IsWrapped ? FirstElement(body) : body;
            var result = Activator.CreateInstance(type);
            foreach (var member in BodyMembers(type))
            {
                var attribute = member.GetCustomAttribute<MessageBodyMemberAttribute>();
                var name = attribute.Name ?? member.Name;
                var element = container == null ? null : container[name, attribute.Namespace ?? string.Empty];
                if (element != null)
                {
                    var value = new XmlSerializer(MemberType(member), new XmlRootAttribute(name) { Namespace = attribute.Namespace }).Deserialize(new XmlNodeReader(element));
                    SetValue(member, result, value);
                }
            }

            return result;
        }

        public static string Serialize(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var type = value.GetType();
            var contract = (MessageContractAttribute)Attribute.GetCustomAttribute(type, typeof(MessageContractAttribute));
            if (contract == null)
            {
                return Write(new XmlSerializer(type), value);
            }

            var text = new StringBuilder();
            foreach (var member in BodyMembers(type))
            {
                var attribute = member.GetCustomAttribute<MessageBodyMemberAttribute>();
                var memberValue = member is PropertyInfo ? ((PropertyInfo)member).GetValue(value) : ((FieldInfo)member).GetValue(value);
                if (memberValue != null)
                {
                    text.Append(Write(new XmlSerializer(MemberType(member), new XmlRootAttribute(attribute.Name ?? member.Name) { Namespace = attribute.Namespace }), memberValue));
                }
            }

            if (!contract.IsWrapped)
            {
                return text.ToString();
            }

            var wrapper = contract.WrapperName ?? type.Name;
            return "<" + wrapper + " xmlns=\"" + contract.WrapperNamespace + "\">" + text + "</" + wrapper + ">";
        }

        private static string Write(XmlSerializer serializer, object value)
        {
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                var namespaces = new XmlSerializerNamespaces();
                namespaces.Add(string.Empty, string.Empty);
                serializer.Serialize(writer, value, namespaces);
            }

            return text.ToString();
        }

        private static XmlElement FirstElement(XmlElement parent)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement)
                {
                    return (XmlElement)node;
                }
            }

            return null;
        }

        /// <summary>
        /// Only body members are read and written here. Members marked MessageHeader are left out
        /// of the envelope, where WCF carries them as SOAP headers.
        /// MessageBodyMemberAttribute.Order is not read, so parts follow reflection order instead
        /// of the order WCF gives them.
        /// </summary>
        private static MemberInfo[] BodyMembers(Type type)
        {
            return Array.FindAll(type.GetMembers(BindingFlags.Public | BindingFlags.Instance),
                m => (m is PropertyInfo || m is FieldInfo) && m.IsDefined(typeof(MessageBodyMemberAttribute)));
        }

        private static Type MemberType(MemberInfo member)
        {
            return member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
        }

        private static void SetValue(MemberInfo member, object target, object value)
        {
            if (member is PropertyInfo)
            {
                ((PropertyInfo)member).SetValue(target, value);
            }
            else
            {
                ((FieldInfo)member).SetValue(target, value);
            }
        }
    }
}
