// Stand-in for the .NET Framework's System.Activities (WF 4.5), written for this project: expression activities
// (literals, lambdas, C# text expressions) and the XAML helpers for them.
using System.Activities.Expressions;
using System.Activities.XamlIntegration;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Markup;

namespace System.Activities.Expressions
{
  /// <summary>
  /// Any T is accepted in this stub, whereas WF 4.5 rejects literal types other than value types
  /// and string when it validates the workflow.
  /// </summary>
  public sealed class Literal<T> : CodeActivity<T>
  {
    public Literal() { }
    public Literal(T value) { Value = value; }
    public T Value { get; set; }
    protected override T Execute(CodeActivityContext context) { return Value; }
    internal override object Evaluate(ActivityContext ctx) { return Value; }
    public override string ToString() { return Value == null ? "null" : Value.ToString(); }
  }

  public sealed class LambdaValue<TResult> : CodeActivity<TResult>
  {
    readonly Func<ActivityContext, TResult> func;
    public LambdaValue(Expression<Func<ActivityContext, TResult>> lambdaValue) { func = lambdaValue.Compile(); }
    protected override TResult Execute(CodeActivityContext context) { return func(context); }
    internal override object Evaluate(ActivityContext ctx) { return func(ctx); }
  }

  // `ctx => x.Get(ctx)` used as a reference: the location of x where the expression is evaluated.
  public sealed class LambdaReference<T> : CodeActivity<Location<T>>
  {
    readonly Func<object> target;

    public LambdaReference(Expression<Func<ActivityContext, T>> locationExpression)
    {
      var body = locationExpression.Body;
      if (body.NodeType == ExpressionType.Convert) body = ((UnaryExpression)body).Operand;
      var call = body as MethodCallExpression;
      // Only a body of the form x.Get(ctx) is accepted, possibly wrapped in a conversion, and this
      // is checked in the constructor; the WF 4.5 class also accepts field, property and
      // array-index forms of a location.
      if (call == null || call.Method.Name != "Get" || call.Object == null)
        throw new NotSupportedException("Only 'ctx => x.Get(ctx)' can be used as a reference: " + locationExpression);
      target = Expression.Lambda<Func<object>>(Expression.Convert(call.Object, typeof(object))).Compile();
    }

    protected override Location<T> Execute(CodeActivityContext context) { return (Location<T>)Evaluate(context); }
    internal override object Evaluate(ActivityContext ctx)
    {
      var t = target();
      var arg = t as Argument;
      return arg != null ? ctx.GetLocation(arg) : ctx.Find(t, true);
    }
  }

  internal sealed class LocationValue<T> : CodeActivity<T>
  {
    readonly LocationReference reference;
    internal LocationValue(LocationReference reference) { this.reference = reference; }
    protected override T Execute(CodeActivityContext context) { return (T)Evaluate(context); }
    internal override object Evaluate(ActivityContext ctx) { return ctx.Find(reference, true).Value; }
  }

  internal sealed class LocationRef<T> : CodeActivity<Location<T>>
  {
    readonly LocationReference reference;
    internal LocationRef(LocationReference reference) { this.reference = reference; }
    protected override Location<T> Execute(CodeActivityContext context) { return (Location<T>)Evaluate(context); }
    internal override object Evaluate(ActivityContext ctx) { return ctx.Find(reference, true); }
  }

  [TypeConverter(typeof(AssemblyReferenceConverter))]
  public class AssemblyReference
  {
    public AssemblyName AssemblyName { get; set; }
    public Assembly Assembly { get; set; }

    internal Assembly Resolve()
    {
      if (Assembly != null || AssemblyName == null) return Assembly;
      try { return Assembly = Assembly.Load(AssemblyName); } catch (Exception) { return null; }
    }
  }

  internal sealed class AssemblyReferenceConverter : TypeConverter
  {
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) { return sourceType == typeof(string); }
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      return new AssemblyReference { AssemblyName = new AssemblyName((string)value) };
    }
  }

  // Namespaces and assemblies that C# expression text is compiled with (ActivityXamlServices reads them from the XAML).
  public static class TextExpression
  {
    // What XAML loaded through ActivityXamlServices.CreateReader imports.
    internal static readonly object Ambient = new object();
    static readonly ConditionalWeakTable<object, IList<string>> namespaces = new ConditionalWeakTable<object, IList<string>>();
    static readonly ConditionalWeakTable<object, IList<AssemblyReference>> references = new ConditionalWeakTable<object, IList<AssemblyReference>>();

    public static IList<string> GetNamespaces(object target) { return Get(namespaces, target); }
    public static void SetNamespaces(object target, IList<string> namespaceNames) { Set(namespaces, target, namespaceNames); }
    public static IList<AssemblyReference> GetReferences(object target) { return Get(references, target); }
    public static void SetReferences(object target, IList<AssemblyReference> references) { Set(TextExpression.references, target, references); }

    static IList<T> Get<T>(ConditionalWeakTable<object, IList<T>> table, object target)
    {
      IList<T> l;
      return table.TryGetValue(target, out l) ? l : new List<T>();
    }

    /// <summary>
    /// Setting adds the given items to those already attached to the target and drops duplicates,
    /// so the list can never be shortened or cleared; the WF 4.5 attached properties replace the
    /// list instead.
    /// </summary>
    static void Set<T>(ConditionalWeakTable<object, IList<T>> table, object target, IList<T> values)
    {
      var all = Get(table, target).Concat(values ?? new T[0]).Distinct().ToList();
      table.Remove(target);
      table.Add(target, all);
    }
  }

  // C# expression text: which compiled root runs it, and the locations it sees (computed once from the tree).
  internal interface ITextExpr
  {
    string Text { get; }
    bool IsReference { get; }
    Activity Owner { get; }
  }

  internal static class TextExprRuntime
  {
    static readonly Dictionary<Type, Type> compiledForType = new Dictionary<Type, Type>();

    internal static object Invoke(ITextExpr expr, ActivityWithResult self, ActivityContext ctx)
    {
      var owner = expr.Owner ?? ctx.Executor.Root;
      var forImpl = expr.Owner != null;
      ICompiledExpressionRoot root;
      IList<LocationReference> locations;
      lock (owner)
      {
        root = RootFor(owner, forImpl);
        var scopes = forImpl ? owner.exprScopes : owner.exprScopesPublic;
        if (scopes == null)
        {
          scopes = ExpressionWalker.Collect(owner, forImpl).ToDictionary(e => (object)e.Expression, e => e.Locations);
          if (forImpl) owner.exprScopes = scopes; else owner.exprScopesPublic = scopes;
        }
        if (!scopes.TryGetValue(self, out locations)) locations = new List<LocationReference>();
      }
      int id;
      if (!root.CanExecuteExpression(expr.Text, expr.IsReference, locations, out id))
        throw new InvalidOperationException("Expression '" + expr.Text + "' of '" + owner.DisplayName + "' was not compiled.");
      return root.InvokeExpression(id, locations, ctx);
    }

    static ICompiledExpressionRoot RootFor(Activity owner, bool forImpl)
    {
      var root = forImpl ? owner.compiledRootImpl : owner.compiledRoot;
      if (root != null) return root;
      if (forImpl && owner is ICompiledExpressionRoot) return (ICompiledExpressionRoot)owner;
      Type t = null;
      lock (compiledForType) if (forImpl) compiledForType.TryGetValue(owner.GetType(), out t);
      // When the owner has no compiled root yet, its C# expressions are compiled here on first
      // use, and for implementation expressions the result type is cached per owner type; WF 4.5
      // does not compile on demand and fails when it meets an uncompiled C# expression.
      if (t == null)
      {
        var results = new TextExpressionCompiler(new TextExpressionCompilerSettings
        {
          Activity = owner, Language = "C#", ForImplementation = forImpl,
          ActivityName = Md.TypeName(owner.GetType()) + "_CompiledExpressionRoot", ActivityNamespace = owner.GetType().Namespace ?? "CompiledExpressions"
        }).Compile();
        if (results.HasErrors)
          throw new InvalidOperationException("Compiling the expressions of '" + owner.DisplayName + "' failed: " + string.Join("; ", results.CompilerMessages.Select(m => m.Message)));
        t = results.ResultType;
        if (forImpl) lock (compiledForType) compiledForType[owner.GetType()] = t;
      }
      root = (ICompiledExpressionRoot)Activator.CreateInstance(t, owner);
      if (forImpl) owner.compiledRootImpl = root; else owner.compiledRoot = root;
      return root;
    }
  }

  // Walks an activity tree the way the runner nests scopes: arguments see the enclosing scope, variables and
  // delegate arguments add to it; the locations visible to each C# expression are listed outermost first.
  internal static class ExpressionWalker
  {
    internal sealed class Found
    {
      internal ActivityWithResult Expression;
      internal IList<LocationReference> Locations;
    }

    internal static List<Found> Collect(Activity owner, bool forImpl)
    {
      var found = new List<Found>();
      var seen = new HashSet<object>();
      var wanted = forImpl ? owner : null;
      if (forImpl)
      {
        var md = owner.Metadata;
        foreach (var ra in md.Args) { var a = ra.Current; if (a != null) Walk(a.Expression, new List<LocationReference>(), wanted, seen, found); }
        Walk(owner.Body, md.Args.Cast<LocationReference>().ToList(), wanted, seen, found);
      }
      else Walk(owner, new List<LocationReference>(), wanted, seen, found);
      return found;
    }

    static void Walk(Activity a, List<LocationReference> scope, Activity wanted, HashSet<object> seen, List<Found> found)
    {
      if (a == null || !seen.Add(a)) return;
      var t = a as ITextExpr;
      if (t != null)
      {
        if (t.Owner == wanted) found.Add(new Found { Expression = (ActivityWithResult)a, Locations = scope.ToList() });
        return;
      }
      var md = a.Metadata;
      foreach (var ra in md.Args) { var arg = ra.Current; if (arg != null) Walk(arg.Expression, scope, wanted, seen, found); }
      var inner = scope.Concat(md.AllVariables).ToList();
      foreach (var v in md.AllVariables) Walk(v.Default, inner, wanted, seen, found);
      foreach (var c in md.Children) Walk(c, inner, wanted, seen, found);
      foreach (var d in md.Delegates)
        if (d.RefName == null) Walk(d.Handler, inner.Concat(d.Arguments()).ToList(), wanted, seen, found);
    }
  }

  // Binds a delegate of the XAML to the property of that name on the root (x:Class) activity.
  public sealed class PropertyReferenceExtension<T> : MarkupExtension
  {
    public string PropertyName { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      var root = ActivityXamlServices.LoadingRoot;
      if (root == null) throw new InvalidOperationException("PropertyReferenceExtension is only known inside an x:Class activity.");
      if (typeof(ActivityDelegate).IsAssignableFrom(typeof(T)))
      {
        var d = (ActivityDelegate)Activator.CreateInstance(typeof(T));
        d.RefRoot = root; d.RefName = PropertyName;
        return d;
      }
      return root.GetType().GetProperty(PropertyName).GetValue(root);
    }
  }
}

namespace Microsoft.CSharp.Activities
{
  using System;
  using System.Activities;
  [ContentProperty("ExpressionText")]
  public class CSharpValue<TResult> : CodeActivity<TResult>, ITextExpr
  {
    readonly Activity owner = ActivityXamlServices.LoadingRoot;
    public string ExpressionText { get; set; }
    string ITextExpr.Text { get { return ExpressionText; } }
    bool ITextExpr.IsReference { get { return false; } }
    Activity ITextExpr.Owner { get { return owner; } }
    protected override TResult Execute(CodeActivityContext context) { return (TResult)Evaluate(context); }
    internal override object Evaluate(ActivityContext ctx) { return TextExprRuntime.Invoke(this, this, ctx); }
  }

  [ContentProperty("ExpressionText")]
  public class CSharpReference<TResult> : CodeActivity<Location<TResult>>, ITextExpr
  {
    readonly Activity owner = ActivityXamlServices.LoadingRoot;
    public string ExpressionText { get; set; }
    string ITextExpr.Text { get { return ExpressionText; } }
    bool ITextExpr.IsReference { get { return true; } }
    Activity ITextExpr.Owner { get { return owner; } }
    protected override Location<TResult> Execute(CodeActivityContext context) { return (Location<TResult>)Evaluate(context); }
    internal override object Evaluate(ActivityContext ctx) { return TextExprRuntime.Invoke(this, this, ctx); }
  }
}
