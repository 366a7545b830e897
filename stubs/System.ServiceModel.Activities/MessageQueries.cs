// Stand-in written for this project for MessageQuerySet and XPathMessageQuery (namespace System.ServiceModel), which
// Mono's runtime lacks (its 4.8 reference assemblies name XPathMessageQuery: callers compile against the runtime's
// System.ServiceModel). Mono's XPathMessageContext has no sm:body() function: a leading sm:body() is read here as
// the SOAP body element of the message.
using System.Collections.Generic;
using System.Xml;

namespace System.ServiceModel
{
    public class MessageQuerySet : Dictionary<string, XPathMessageQuery>
    {
    }

    public class XPathMessageQuery
    {
        public XPathMessageQuery(string expression, XmlNamespaceManager namespaces)
        {
            Expression = expression;
            Namespaces = namespaces;
        }

        public string Expression { get; set; }

        public XmlNamespaceManager Namespaces { get; set; }

        // The text of the first node the query selects in a SOAP body, or null.
        internal string Evaluate(XmlElement body)
        {
            var manager = new XmlNamespaceManager(body.OwnerDocument.NameTable);
            if (Namespaces != null)
            {
                foreach (string prefix in Namespaces)
                {
                    if (prefix.Length > 0 && prefix != "xml" && prefix != "xmlns")
                    {
                        manager.AddNamespace(prefix, Namespaces.LookupNamespace(prefix));
                    }
                }
            }

            var expression = Expression.Trim();
            if (expression.StartsWith("sm:body()", StringComparison.Ordinal))
            {
                expression = "." + expression.Substring("sm:body()".Length);
            }

            var node = body.SelectSingleNode(expression, manager);
            return node == null ? null : node.InnerText;
        }
    }
}
