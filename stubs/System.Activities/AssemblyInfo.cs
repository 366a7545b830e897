// Stand-in for the .NET Framework's System.Activities (WF 4.5), written for this project: XAML namespace mapping and
// the designer template interface of System.Activities.Presentation.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/netfx/2009/xaml/activities", "System.Activities")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/netfx/2009/xaml/activities", "System.Activities.Statements")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/netfx/2009/xaml/activities", "System.Activities.Expressions")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/netfx/2009/xaml/activities", "System.Activities.XamlIntegration")]

namespace System.Activities.Presentation
{
  public interface IActivityTemplateFactory
  {
    Activity Create(System.Windows.DependencyObject target);
  }
}
