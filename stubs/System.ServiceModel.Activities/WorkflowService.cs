// Stand-in written for this project for System.ServiceModel.Activities' WorkflowService (the root of a .xamlx),
// loadable by Mono's System.Xaml.
using System.Activities;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Markup;
using System.Xaml;
using System.Xml.Linq;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/netfx/2009/xaml/servicemodel", "System.ServiceModel.Activities")]

namespace System.ServiceModel.Activities
{
    /// <summary>
    /// The library's WorkflowService also has an Endpoints collection, which is absent here, so
    /// endpoints cannot be declared in a .xamlx loaded with this stub.
    /// </summary>
    [ContentProperty("Body")]
    public class WorkflowService
    {
        [TypeConverter(typeof(XNameConverter))]
        public XName Name { get; set; }

        public string ConfigurationName { get; set; }

        [TypeConverter(typeof(WorkflowIdentityConverter))]
        public WorkflowIdentity DefinitionIdentity { get; set; }

        public Activity Body { get; set; }
    }

    // "{namespace}Name", "prefix:Name" (a XAML namespace prefix) or "Name".
    public class XNameConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = (string)value;
            var colon = text.IndexOf(':');
            var resolver = context == null ? null : (IXamlNamespaceResolver)context.GetService(typeof(IXamlNamespaceResolver));
            if (!text.StartsWith("{", StringComparison.Ordinal) && colon > 0 && resolver != null)
            {
                return XName.Get(text.Substring(colon + 1), resolver.GetNamespace(text.Substring(0, colon)));
            }

            return XName.Get(text);
        }
    }

    public class WorkflowIdentityConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            WorkflowIdentity identity;
            if (!WorkflowIdentity.TryParse((string)value, out identity))
            {
                throw new FormatException("Not a workflow identity: " + value);
            }

            return identity;
        }
    }
}
