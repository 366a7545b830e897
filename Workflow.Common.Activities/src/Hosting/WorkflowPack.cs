/*
 * Describes a deployable workflow: the xamlx path, the directory holding its assemblies, its
 * configuration, and the name and version read from the xamlx root element. Create derives all of
 * these from a xamlx file and reads an adjacent '.config' file when one exists. The constructor
 * validates its arguments and parses the file immediately, so every pack it builds comes from an
 * existing xamlx whose WorkflowService root carries a Name that matches its DefinitionIdentity.
 * CheckPack re-checks the directory, the file and the configuration at the time it is called.
 * Being Serializable, a pack is copied by value when passed across AppDomains.
 */
using System;
using System.Activities;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ProjectBase.Configuration;
using ProjectBase.Utils;

namespace Workflow.Common.Activities.Hosting
{
  [Serializable]
  public class WorkflowPack
  {
    /// <summary>
    /// the expected Xamlx Root Element
    /// </summary>
    private static readonly XName XamlxRootElementName = XName.Get("WorkflowService", "http://schemas.microsoft.com/netfx/2009/xaml/servicemodel");

    private readonly bool _generateMissingWorkflowIdentity;

    private WorkflowPack() { }

    public WorkflowPack(string workflowFilename, GenericConfiguration configuration, string assemblyPath, bool generateMissingWorkflowIdentity)
    {
      if (string.IsNullOrEmpty(workflowFilename))
      {
        throw new ArgumentException("workflow Filename is null or empty", "workflowFilename");
      }

      if (string.IsNullOrEmpty(assemblyPath))
      {
        throw new ArgumentException("assembly path is null or empty", "assemblyPath");
      }

      if (configuration == null)
      {
        throw new ArgumentNullException("configuration");
      }

      _generateMissingWorkflowIdentity = generateMissingWorkflowIdentity;
      this.AssemblyPath = assemblyPath;
      this.XamlxLocation = workflowFilename;
      this.Configuration = configuration;

      WorkflowIdentity identity;
      ExtractIdentityFromXamlx(this.XamlxLocation, this._generateMissingWorkflowIdentity, out identity);

      this.Name = identity.Name;
      // A missing version becomes 0.0.0.0. An identity of "Orders; Version=1.2" gives Name
      // "Orders" and Version "1.2".
      this.Version = (identity.Version ?? new Version(0, 0, 0, 0)).ToString();
    }

    public string XamlxLocation { get; private set; }

    public GenericConfiguration Configuration { get; private set; }

    public string AssemblyPath { get; private set; }

    public string Name { get; private set; }

    public string Version { get; private set; }

    public void CheckPack()
    {
      if (this.AssemblyPath == null || !Directory.Exists(this.AssemblyPath))
      {
        throw new InvalidOperationException("The pack does not contain an a valid assembly path.");
      }

      if (this.XamlxLocation == null || !File.Exists(this.XamlxLocation))
      {
        throw new InvalidOperationException("The pack does not contain an a valid Xamlx location.");
      }

      if (this.Configuration == null)
      {
        throw new InvalidOperationException("The pack does not contain a valid configuration.");
      }
    }

    public static WorkflowPack Create(FileInfo xamlxLocation, bool generateMissingWorkflowIdentity)
    {
      if (xamlxLocation == null)
      {
        throw new ArgumentNullException("xamlxLocation");
      }
      var directoryName = xamlxLocation.DirectoryName;

      var xamlxFile = xamlxLocation.FullName;
      // For Order.xamlx the configuration file is Order.xamlx.config, and the directory containing
      // the file also becomes the assembly path.
      var workflowConfigFile = xamlxFile + ".config";

      GenericConfiguration configuration = null;
      if (File.Exists(workflowConfigFile))
      {
        var helper = new XmlHelper<GenericConfiguration>();
        configuration = helper.DeserializeFromPath(workflowConfigFile);
      }
      else
      {
        // Without a config file, a configuration with an empty dictionary is used, so a pack built
        // by Create always has a non-null Configuration.
        configuration = new GenericConfiguration("n.a.", new Dictionary());
      }

      return new WorkflowPack(xamlxFile, configuration, directoryName, generateMissingWorkflowIdentity);
    }

    /// <summary>
    /// Validation runs in a fixed order: the file exists, the root element is present, the root is
    /// WorkflowService, the Name attribute is present and non-empty, and the DefinitionIdentity
    /// attribute is present or generated, parses and has a name that matches Name. Every failure
    /// throws ArgumentException for parameter xamlxPath.
    /// </summary>
    private static void ExtractIdentityFromXamlx(string xamlxPath, bool generateMissingIdentity, out WorkflowIdentity definitionIdentity)
    {
      definitionIdentity = null;
      string name = null;

      if (!System.IO.File.Exists(xamlxPath))
      {
        var message = string.Format(CultureInfo.InvariantCulture, "The xamlx file could not be found: '{0}'", xamlxPath);
        throw new ArgumentException(message, "xamlxPath");
      }

      var xamlDocument = XDocument.Load(xamlxPath);

      if (xamlDocument.Root == null)
      {
        var message = string.Format(CultureInfo.InvariantCulture, "The xamlx file does not contain a valid root element: '{0}'", xamlxPath);
        throw new ArgumentException(message, "xamlxPath");
      }

      // XName comparison includes the namespace, so a WorkflowService element in any other
      // namespace is rejected.
      if (xamlDocument.Root.Name != XamlxRootElementName)
      {
        var message = string.Format(CultureInfo.InvariantCulture, "Bad root element in the provided xamlx file: '{0}'. Got '{1}' but should be '{2}'.", xamlxPath, xamlDocument.Root.Name, XamlxRootElementName);
        throw new ArgumentException(message, "xamlxPath");
      }

      // we expect the Name="" attribute in the element...
      var nameAttrib = xamlDocument.Root.Attributes().FirstOrDefault(a => a.Name == "Name");

      // Attributes are matched by name with no namespace, so a prefixed attribute such as x:Name
      // does not count.
      if (nameAttrib == null)
      {
        var message = string.Format(CultureInfo.InvariantCulture, "The root element of the xamlx file '{0}' does not contain the expected attribute '{1}'.", xamlxPath, "Name");
        throw new ArgumentException(message, "xamlxPath");
      }

      name = nameAttrib.Value;

      if (string.IsNullOrEmpty(name))
      {
        var message = string.Format(CultureInfo.InvariantCulture, "The root element of the xamlx file '{0}' has not a valid value for the attribute '{1}': empty or null value is not supported.", xamlxPath, "Name");
        throw new ArgumentException(message, "xamlxPath");
      }

      var definitionIdentityAttrib = xamlDocument.Root.Attributes().FirstOrDefault(a => a.Name == "DefinitionIdentity");
      if (definitionIdentityAttrib == null)
      {
        if (!generateMissingIdentity)
        {
          var message = string.Format(CultureInfo.InvariantCulture, "The root element of the xamlx file '{0}' does not contain the expected attribute '{1}'.", xamlxPath, "DefinitionIdentity");
          throw new ArgumentException(message, "xamlxPath");
        }

        // The generated identity reuses the service name, which makes the name check below pass,
        // and it has an empty package.
        definitionIdentity = new WorkflowIdentity(name, new Version(0, 0, 0, 0), string.Empty);
      }
      else
      {
        if (!WorkflowIdentity.TryParse(definitionIdentityAttrib.Value, out definitionIdentity))
        {
          var message = string.Format(CultureInfo.InvariantCulture, "The root element of the xamlx file '{0}' does not contain a valid '{1}' attribute:  '{2}'.", xamlxPath, "DefinitionIdentity", definitionIdentityAttrib.Value);
          throw new ArgumentException(message, "xamlxPath");
        }

        if (string.IsNullOrEmpty(definitionIdentity.Name))
        {
          var message = string.Format(CultureInfo.InvariantCulture, "The root element of the xamlx file '{0}' does not contain a valid '{1}' attribute  ('{2}'): no name specified.", xamlxPath, "DefinitionIdentity", definitionIdentityAttrib.Value);
          throw new ArgumentException(message, "xamlxPath");
        }
      }

      // The comparison is ordinal and case-sensitive: Name "Orders" with the identity "orders;
      // Version=1.0" is rejected.
      if (name != definitionIdentity.Name)
      {
        var message = string.Format(CultureInfo.InvariantCulture, "The service name and the name specified in the identity attribute do not match ('{0}' and '{1}'). Check the root element of the xamlx file '{2}'.", name, definitionIdentity.Name, xamlxPath);
        throw new ArgumentException(message, "xamlxPath");
      }
    }
  }
}
