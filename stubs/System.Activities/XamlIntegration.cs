// Stand-in for the .NET Framework's System.Activities (WF 4.5), written for this project: x:Class activities loaded from
// embedded XAML, compiled C# expression roots, and the C# expression compiler (CodeDom's CSharpCodeProvider).
using System.Activities.Expressions;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xaml;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Markup;

namespace System.Activities.XamlIntegration
{
  /// <summary>
  /// Only the text lookup and the invocation through an activity context are declared here; the
  /// framework's interface also has GetLanguage, GetRequiredLocations,
  /// GetExpressionTreeForExpression and an InvokeExpression overload that takes a list of
  /// locations.
  /// </summary>
  public interface ICompiledExpressionRoot
  {
    bool CanExecuteExpression(string expressionText, bool isReference, IList<LocationReference> locations, out int expressionId);
    object InvokeExpression(int expressionId, IList<LocationReference> locations, ActivityContext activityContext);
  }

  public static class CompiledExpressionInvoker
  {
    public static void SetCompiledExpressionRoot(Activity expression, ICompiledExpressionRoot compiledExpressionRoot)
    {
      lock (expression) { expression.compiledRoot = compiledExpressionRoot; expression.exprScopesPublic = null; }
    }
  }

  // Typed access to the locations a compiled expression sees (the generated data context classes derive from it).
  public abstract class CompiledDataContext
  {
    readonly IList<LocationReference> references;
    readonly IList<Location> locations;
    readonly ActivityContext context;

    protected CompiledDataContext(IList<LocationReference> locations, ActivityContext activityContext) { references = locations; context = activityContext; }
    protected CompiledDataContext(IList<Location> locations) { this.locations = locations; }
    protected CompiledDataContext(IList<LocationReference> locationReferences) { references = locationReferences; }

    Location At(int index)
    {
      if (locations != null) return locations[index];
      if (context == null) throw new InvalidOperationException("This data context has no activity context.");
      return references[index].GetLocation(context);
    }

    protected object GetVariableValue(int index) { return At(index).Value; }
    protected void SetVariableValue(int index, object value) { At(index).Value = value; }
    protected virtual void GetValueTypeValues() { }
    protected virtual void SetValueTypeValues() { }

    /// <summary>
    /// The expression id, root activity and activity context are ignored, so the location only
    /// wraps the two delegates; the framework's method uses them to tie the location to its
    /// compiled expression.
    /// </summary>
    public Location<T> GetLocation<T>(Func<T> getMethod, Action<T> setMethod, int expressionId, Activity compiledRootActivity, ActivityContext activityContext)
    {
      return new FuncLocation<T>(getMethod, setMethod);
    }

    public Location<T> GetLocation<T>(Func<T> getMethod, Action<T> setMethod) { return new FuncLocation<T>(getMethod, setMethod); }

    /// <summary>
    /// Returns the tree unchanged, where the framework's method returns a rewritten tree.
    /// </summary>
    protected System.Linq.Expressions.Expression RewriteExpressionTree(System.Linq.Expressions.Expression originalExpression) { return originalExpression; }

    protected static object GetDataContextActivities(Activity compiledRoot, bool forImplementation) { return compiledRoot; }

    protected static CompiledDataContext[] GetCompiledDataContextCache(object dataContextActivities, ActivityContext activityContext, Activity compiledRoot, bool forImplementation, int compiledDataContextCount)
    {
      // Each call returns a new array of nulls, so nothing is kept from one call to the next; the
      // framework's method returns a cache that lasts between calls.
      return new CompiledDataContext[compiledDataContextCount];
    }
  }

  // Mono's schema context finds generic types only under clr-namespace; this one also finds them through XmlnsDefinition.
  // Mono's fills its namespace table with Dictionary.Add and breaks on assemblies that map one CLR namespace twice
  // (WindowsBase does): load WindowsBase first and fill the table here, first mapping wins.
  internal sealed class ActivityXamlSchemaContext : XamlSchemaContext
  {
    static readonly FieldInfo namespacesField = typeof(XamlSchemaContext).GetField("xaml_nss", BindingFlags.NonPublic | BindingFlags.Instance);

    readonly Dictionary<Type, XamlType> argumentTypes = new Dictionary<Type, XamlType>();

    internal ActivityXamlSchemaContext() { GC.KeepAlive(typeof(System.Windows.DependencyObject)); }

    // InArgument(T) from attribute text (Condition="True"): Mono gives converters no context, so each closed
    // InArgument type gets a converter that knows its T.
    public override XamlType GetXamlType(Type type)
    {
      if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(InArgument<>)) return base.GetXamlType(type);
      lock (argumentTypes)
      {
        XamlType t;
        if (!argumentTypes.TryGetValue(type, out t)) argumentTypes[type] = t = new ArgumentXamlType(type, this);
        return t;
      }
    }

    sealed class ArgumentXamlType : XamlType
    {
      internal ArgumentXamlType(Type type, XamlSchemaContext context) : base(type, context) { }
      protected override System.Xaml.Schema.XamlValueConverter<System.ComponentModel.TypeConverter> LookupTypeConverter() { return new Converter(this); }
    }

    sealed class Converter : System.Xaml.Schema.XamlValueConverter<System.ComponentModel.TypeConverter>
    {
      internal Converter(XamlType target) : base(typeof(TextConverter), target) { }
      protected override System.ComponentModel.TypeConverter CreateInstance() { return new TextConverter(TargetType.UnderlyingType); }
    }

    sealed class TextConverter : System.ComponentModel.TypeConverter
    {
      readonly Type argumentType;
      internal TextConverter(Type argumentType) { this.argumentType = argumentType; }
      public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, Type sourceType) { return sourceType == typeof(string); }
      public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
      {
        var arg = (Argument)Activator.CreateInstance(argumentType);
        arg.Expression = new TextLiteral((string)value);
        return arg;
      }
    }

    public override IEnumerable<string> GetAllXamlNamespaces()
    {
      if (namespacesField != null && namespacesField.GetValue(this) == null)
      {
        var map = new Dictionary<string, string>();
        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
          foreach (var d in Definitions(asm))
            if (!map.ContainsKey(d.ClrNamespace)) map[d.ClrNamespace] = d.XmlNamespace;
        namespacesField.SetValue(this, map);
      }
      return base.GetAllXamlNamespaces();
    }

    static IEnumerable<XmlnsDefinitionAttribute> Definitions(Assembly asm)
    {
      try { return asm.GetCustomAttributes(typeof(XmlnsDefinitionAttribute), false).Cast<XmlnsDefinitionAttribute>(); }
      catch (Exception) { return new XmlnsDefinitionAttribute[0]; }
    }

    protected override XamlType GetXamlType(string xamlNamespace, string name, params XamlType[] typeArguments)
    {
      var t = base.GetXamlType(xamlNamespace, name, typeArguments);
      if (t != null || typeArguments == null || typeArguments.Length == 0 || typeArguments.Any(a => a == null || a.UnderlyingType == null)) return t;
      foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
      {
        foreach (var d in Definitions(asm))
        {
          if (d.XmlNamespace != xamlNamespace) continue;
          var open = asm.GetType(d.ClrNamespace + "." + name + "`" + typeArguments.Length);
          if (open != null) return GetXamlType(open.MakeGenericType(typeArguments.Select(a => a.UnderlyingType).ToArray()));
        }
      }
      return null;
    }
  }

  public static class ActivityXamlServices
  {
    [ThreadStatic] static Activity loadingRoot;
    const string X = "http://schemas.microsoft.com/winfx/2006/xaml";
    const string Mc = "http://schemas.openxmlformats.org/markup-compatibility/2006";

    // The x:Class activity whose XAML is being loaded on this thread (owner of the C# expressions created meanwhile).
    internal static Activity LoadingRoot { get { return loadingRoot; } }

    // A XAML reader over the stream that knows the generic activity types (InArgument(x:Int32) and the like).
    public static XamlReader CreateReader(Stream stream)
    {
      // The stub's reader leaves an x:Class root as it is and puts TextExpression namespaces and
      // references on TextExpression.Ambient, not on the loaded activity; the framework's
      // CreateReader turns an x:Class root into a DynamicActivity.
      var root = XDocument.Load(stream).Root;
      Prepare(root, TextExpression.Ambient);
      return new XamlXmlReader(XmlReader.Create(new StringReader(root.ToString())), new ActivityXamlSchemaContext());
    }

    // Drops what mc:Ignorable marks; takes TextExpression.Namespaces/References property elements out (Mono's reader
    // takes them for members of the element they sit on) and keeps them for the expression compiler.
    static void Prepare(XElement root, object settingsTarget)
    {
      var ignorable = ((string)root.Attribute(XName.Get("Ignorable", Mc)) ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
        .Select(p => root.GetNamespaceOfPrefix(p)).Where(n => n != null).Select(n => n.NamespaceName).Concat(new[] { Mc }).ToList();
      foreach (var e in root.DescendantsAndSelf().ToList())
      {
        e.Attributes().Where(a => !a.IsNamespaceDeclaration && ignorable.Contains(a.Name.NamespaceName)).Remove();
        if (ignorable.Contains(e.Name.NamespaceName)) e.Remove();
      }
      foreach (var e in root.Descendants().Where(d => d.Name.LocalName.StartsWith("TextExpression.")).ToList())
      {
        var values = e.Descendants().Where(d => !d.HasElements).Select(d => d.Value.Trim()).Where(v => v.Length > 0).ToList();
        if (e.Name.LocalName.Contains("Namespaces")) TextExpression.SetNamespaces(settingsTarget, values);
        else TextExpression.SetReferences(settingsTarget, values.Select(v => new AssemblyReference { AssemblyName = new AssemblyName(v) }).ToList());
        e.Remove();
      }
    }

    static bool IsLocal(string ns) { return ns.StartsWith("clr-namespace:") && !ns.Contains(";"); }

    // Loads the x:Class XAML embedded next to componentType ("<Name>.g.xaml" or "<Name>.xaml") into componentInstance:
    // x:Members give the argument order, property elements of the root set its defaults, the single body element
    // becomes its implementation.
    public static void InitializeComponent(Type componentType, object componentInstance)
    {
      var activity = (Activity)componentInstance;
      var asm = componentType.Assembly;
      var names = asm.GetManifestResourceNames();
      var name = names.FirstOrDefault(n => n.EndsWith("." + componentType.Name + ".g.xaml") || n == componentType.Name + ".g.xaml")
        ?? names.FirstOrDefault(n => n.EndsWith("." + componentType.Name + ".xaml") || n == componentType.Name + ".xaml");
      if (name == null) throw new InvalidOperationException("No XAML resource for '" + componentType.FullName + "'.");
      XDocument doc;
      using (var s = asm.GetManifestResourceStream(name)) doc = XDocument.Load(s);

      var root = doc.Root;
      var members = root.Element(XName.Get("Members", X));
      if (members != null)
      {
        activity.memberOrder = members.Elements(XName.Get("Property", X)).Select(p => (string)p.Attribute("Name")).ToArray();
        members.Remove();
      }
      root.Attributes(XName.Get("Class", X)).Remove();
      Prepare(root, activity);

      // clr-namespace without assembly= means the component's own assembly
      var local = ";assembly=" + asm.GetName().Name;
      foreach (var e in root.DescendantsAndSelf().ToList())
      {
        if (IsLocal(e.Name.NamespaceName)) e.Name = XName.Get(e.Name.LocalName, e.Name.NamespaceName + local);
        foreach (var a in e.Attributes().ToList())
        {
          if (a.IsNamespaceDeclaration && IsLocal(a.Value)) a.Value += local;
          else if (IsLocal(a.Name.NamespaceName)) { a.Remove(); e.SetAttributeValue(XName.Get(a.Name.LocalName, a.Name.NamespaceName + local), a.Value); }
        }
      }

      var body = root.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains("."));
      if (body != null)
      {
        foreach (var ns in root.Attributes().Where(a => a.IsNamespaceDeclaration))
          if (body.Attribute(ns.Name) == null) body.SetAttributeValue(ns.Name, ns.Value);
        body.Remove();
      }
      var props = root.Elements().ToList();
      root.Name = XNamespace.Get("clr-namespace:" + componentType.Namespace + local) + componentType.Name;

      var saved = loadingRoot;
      loadingRoot = activity;
      try
      {
        var schema = new ActivityXamlSchemaContext();
        var settings = new XamlXmlReaderSettings();
        if (props.Count > 0)
        {
          using (var reader = new XamlXmlReader(XmlReader.Create(new StringReader(root.ToString())), schema, settings))
          {
            var writer = new XamlObjectWriter(schema, new XamlObjectWriterSettings { RootObjectInstance = componentInstance });
            XamlServices.Transform(reader, writer);
          }
        }
        if (body != null)
          using (var reader = new XamlXmlReader(XmlReader.Create(new StringReader(body.ToString())), schema, settings))
            activity.SetImplementation((Activity)XamlServices.Load(reader));
      }
      finally { loadingRoot = saved; }
    }
  }

  public class TextExpressionCompilerSettings
  {
    public Activity Activity { get; set; }
    public string Language { get; set; }
    public string ActivityName { get; set; }
    public string ActivityNamespace { get; set; }
    public string RootNamespace { get; set; }
    public bool GenerateAsPartialClass { get; set; }
    public bool AlwaysGenerateSource { get; set; }
    public bool ForImplementation { get; set; }
  }

  /// <summary>
  /// Carries only a message and a warning flag; the framework's error also reports a number and a
  /// source line.
  /// </summary>
  public class TextExpressionCompilerError
  {
    internal TextExpressionCompilerError(string message, bool isWarning) { Message = message; IsWarning = isWarning; }
    public string Message { get; private set; }
    public bool IsWarning { get; private set; }
  }

  public class TextExpressionCompilerResults
  {
    internal TextExpressionCompilerResults() { }
    public Type ResultType { get; internal set; }
    public bool HasErrors { get; internal set; }
    public ReadOnlyCollection<TextExpressionCompilerError> CompilerMessages { get; internal set; }
  }

  // Compiles the C# expressions of an activity tree into one class implementing ICompiledExpressionRoot: each
  // expression reads the locations it sees by name (innermost first) through LocationReference.GetLocation.
  public class TextExpressionCompiler
  {
    readonly TextExpressionCompilerSettings settings;

    public TextExpressionCompiler(TextExpressionCompilerSettings settings)
    {
      if (settings == null || settings.Activity == null) throw new ArgumentNullException("settings");
      this.settings = settings;
    }

    public TextExpressionCompilerResults Compile()
    {
      // Language, RootNamespace, GenerateAsPartialClass and AlwaysGenerateSource are never read:
      // C# source is always generated and compiled in memory, where the framework's compiler also
      // accepts Visual Basic and honours those settings.
      var activity = settings.Activity;
      var found = ExpressionWalker.Collect(activity, settings.ForImplementation);
      var types = new HashSet<Type>();
      var namespaces = new SortedSet<string> { "System", "System.Collections.Generic", "System.Linq" };
      var assemblies = new HashSet<Assembly> { typeof(object).Assembly, typeof(Uri).Assembly, typeof(Enumerable).Assembly, typeof(Activity).Assembly, activity.GetType().Assembly };
      foreach (var n in TextExpression.GetNamespaces(activity).Concat(TextExpression.GetNamespaces(TextExpression.Ambient))) namespaces.Add(n);
      foreach (var r in TextExpression.GetReferences(activity).Concat(TextExpression.GetReferences(TextExpression.Ambient))) { var a = r.Resolve(); if (a != null) assemblies.Add(a); }

      var name = settings.ActivityName ?? "CompiledExpressionRoot";
      var ns = settings.ActivityNamespace ?? "CompiledExpressions";
      var src = new StringBuilder();
      var table = new StringBuilder();
      var cases = new StringBuilder();
      for (var i = 0; i < found.Count; i++)
      {
        var e = found[i];
        var expr = (ITextExpr)e.Expression;
        var resultType = e.Expression.ResultType;
        if (expr.IsReference) resultType = resultType.GetGenericArguments()[0];
        types.Add(resultType);
        // the locations the text names (innermost first), read when the expression runs
        var words = new HashSet<string>(Regex.Matches(expr.Text, @"[A-Za-z_][A-Za-z0-9_]*").Cast<Match>().Select(m => m.Value));
        var visible = new List<LocationReference>();
        foreach (var l in e.Locations.Reverse())
          if (IsIdentifier(l.Name) && words.Contains(l.Name) && !visible.Any(v => v.Name == l.Name)) visible.Add(l);
        foreach (var l in visible) types.Add(l.Type);
        table.AppendFormat("      new E({0}, {1}, new string[] {{ {2} }}, new System.Type[] {{ {3} }}),\n", Quote(expr.Text), expr.IsReference ? "true" : "false",
          string.Join(", ", visible.Select(v => Quote(v.Name))), string.Join(", ", visible.Select(v => "typeof(" + CSharpName(v.Type) + ")")));
        var locals = string.Concat(visible.Select(v => string.Format("var {0} = ({1})F(l, \"{0}\").GetLocation(c).Value; ", v.Name, CSharpName(v.Type))));
        var rt = CSharpName(resultType);
        if (!expr.IsReference)
          cases.AppendFormat("        case {0}: {{ {1}return ({2})({3}); }}\n", i, locals, rt, expr.Text);
        else if (IsIdentifier(expr.Text.Trim()) && visible.Any(v => v.Name == expr.Text.Trim()))
          cases.AppendFormat("        case {0}: {{ var loc = F(l, \"{1}\").GetLocation(c); return new L<{2}>(() => ({2})loc.Value, v => loc.Value = v); }}\n", i, expr.Text.Trim(), rt);
        else
          cases.AppendFormat("        case {0}: return new L<{1}>(() => {{ {2}return ({1})({3}); }}, v => {{ {2}{3} = v; {4}}});\n", i, rt, locals, expr.Text,
            string.Concat(visible.Select(v => string.Format("F(l, \"{0}\").GetLocation(c).Value = {0}; ", v.Name))));
      }
      foreach (var t in types) AddType(t, namespaces, assemblies);

      foreach (var n in namespaces) src.AppendFormat("using {0};\n", n);
      src.AppendFormat(@"namespace {0} {{
  public class {1} : System.Activities.XamlIntegration.ICompiledExpressionRoot {{
    sealed class E {{ public string Text; public bool IsReference; public string[] Names; public System.Type[] Types;
      public E(string t, bool r, string[] n, System.Type[] y) {{ Text = t; IsReference = r; Names = n; Types = y; }} }}
    sealed class L<X> : System.Activities.Location<X> {{
      readonly System.Func<X> g; readonly System.Action<X> s;
      public L(System.Func<X> g, System.Action<X> s) {{ this.g = g; this.s = s; }}
      public override X Value {{ get {{ return g(); }} set {{ s(value); }} }} }}
    static readonly E[] all = new E[] {{
{2}    }};
    public {1}(System.Activities.Activity root) {{ }}
    static System.Activities.LocationReference F(IList<System.Activities.LocationReference> l, string n) {{
      for (int k = l.Count - 1; k >= 0; k--) if (l[k].Name == n) return l[k];
      return null; }}
    public bool CanExecuteExpression(string text, bool isReference, IList<System.Activities.LocationReference> locations, out int expressionId) {{
      for (int i = 0; i < all.Length; i++) {{
        if (all[i].Text != text || all[i].IsReference != isReference) continue;
        bool ok = true;
        for (int k = 0; k < all[i].Names.Length && ok; k++) {{ var r = F(locations, all[i].Names[k]); ok = r != null && r.Type == all[i].Types[k]; }}
        if (ok) {{ expressionId = i; return true; }}
      }}
      expressionId = -1; return false; }}
    public object InvokeExpression(int id, IList<System.Activities.LocationReference> l, System.Activities.ActivityContext c) {{
      switch (id) {{
{3}        default: return null;
      }} }}
  }}
}}
", ns, name, table, cases);

      var parameters = new CompilerParameters { GenerateInMemory = true, TreatWarningsAsErrors = false };
      foreach (var a in Closure(assemblies)) parameters.ReferencedAssemblies.Add(a);
      CompilerResults cr;
      using (var provider = new Microsoft.CSharp.CSharpCodeProvider()) cr = provider.CompileAssemblyFromSource(parameters, src.ToString());
      var errors = cr.Errors.Cast<CompilerError>().Select(e => new TextExpressionCompilerError(e.ErrorText, e.IsWarning)).ToList();
      var hasErrors = cr.Errors.HasErrors;
      return new TextExpressionCompilerResults
      {
        HasErrors = hasErrors,
        CompilerMessages = errors.Where(e => !e.IsWarning || hasErrors).ToList().AsReadOnly(),
        ResultType = hasErrors ? null : cr.CompiledAssembly.GetType(ns + "." + name)
      };
    }

    static bool IsIdentifier(string s) { return !string.IsNullOrEmpty(s) && Regex.IsMatch(s, @"^[A-Za-z_][A-Za-z0-9_]*$"); }

    static string Quote(string s) { return "@\"" + s.Replace("\"", "\"\"") + "\""; }

    static void AddType(Type t, ISet<string> namespaces, ISet<Assembly> assemblies)
    {
      if (t.IsArray || t.IsByRef) { AddType(t.GetElementType(), namespaces, assemblies); return; }
      assemblies.Add(t.Assembly);
      if (t.IsGenericType) foreach (var g in t.GetGenericArguments()) AddType(g, namespaces, assemblies);
    }

    static IEnumerable<string> Closure(IEnumerable<Assembly> roots)
    {
      var paths = new Dictionary<string, string>();
      foreach (var a in roots)
      {
        Add(paths, a);
        foreach (var r in a.GetReferencedAssemblies())
        {
          try { Add(paths, Assembly.Load(r)); } catch (Exception) { }
        }
      }
      return paths.Values;
    }

    static void Add(Dictionary<string, string> paths, Assembly a)
    {
      if (a.IsDynamic || string.IsNullOrEmpty(a.Location)) return;
      var n = a.GetName().Name;
      if (!paths.ContainsKey(n)) paths[n] = a.Location;
    }

    internal static string CSharpName(Type t)
    {
      if (t.IsArray) return CSharpName(t.GetElementType()) + "[" + new string(',', t.GetArrayRank() - 1) + "]";
      if (t.IsGenericParameter) return t.Name;
      var prefix = t.IsNested ? CSharpName(t.DeclaringType) + "." : "global::" + (string.IsNullOrEmpty(t.Namespace) ? "" : t.Namespace + ".");
      var n = Md.TypeName(t);
      if (!t.IsGenericType) return prefix + n;
      var args = t.GetGenericArguments();
      if (t.IsNested) args = args.Skip(t.DeclaringType.GetGenericArguments().Length).ToArray();
      return args.Length == 0 ? prefix + n : prefix + n + "<" + string.Join(", ", args.Select(CSharpName)) + ">";
    }
  }
}
