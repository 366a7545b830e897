// Stand-in for the .NET Framework's System.Activities (WF 4.5), written for this project: activity base classes and metadata.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace System.Activities
{
  public abstract class Activity
  {
    string displayName;
    Func<Activity> implementation;
    internal Activity body;
    internal bool bodyBuilt;
    internal Md md;
    internal string[] memberOrder;
    internal XamlIntegration.ICompiledExpressionRoot compiledRoot, compiledRootImpl;
    internal Dictionary<object, IList<LocationReference>> exprScopes, exprScopesPublic;

    public string DisplayName
    {
      get { return displayName ?? Md.TypeName(GetType()); }
      set { displayName = value; }
    }

    protected virtual Func<Activity> Implementation
    {
      get { return implementation; }
      set { implementation = value; }
    }

    internal void SetImplementation(Activity a) { implementation = () => a; body = null; bodyBuilt = false; }

    internal Activity Body
    {
      get
      {
        lock (this)
        {
          if (!bodyBuilt) { var f = Implementation; body = f == null ? null : f(); bodyBuilt = true; }
          return body;
        }
      }
    }

    protected virtual void CacheMetadata(ActivityMetadata metadata) { Md.Reflect(this, metadata.md); }

    internal virtual void OnCacheMetadata(Md m) { CacheMetadata(new ActivityMetadata(m)); }

    internal Md Metadata
    {
      get
      {
        lock (this)
        {
          if (md == null) { var m = new Md(this); OnCacheMetadata(m); m.Finish(); md = m; }
          return md;
        }
      }
    }

    internal virtual void InternalExecute(ActivityInstance inst)
    {
      var b = Body;
      if (b != null) inst.Executor.Schedule(inst, b, inst.Env, null, null);
    }

    internal virtual void InternalCancel(ActivityInstance inst) { inst.Executor.CancelChildren(inst); }

    public override string ToString() { return DisplayName; }
  }

  [System.ComponentModel.TypeConverter(typeof(ExpressionTextConverter))]
  public abstract class ActivityWithResult : Activity
  {
    internal ActivityWithResult() { }
    public Type ResultType { get { return ResultTypeCore; } }
    internal abstract Type ResultTypeCore { get; }

    // Evaluates an expression activity synchronously in the given context.
    internal virtual object Evaluate(ActivityContext ctx)
    {
      throw new NotSupportedException("Activity '" + DisplayName + "' cannot be used as an expression.");
    }
  }

  [System.ComponentModel.TypeConverter(typeof(ExpressionTextConverter))]
  public abstract class Activity<TResult> : ActivityWithResult
  {
    public OutArgument<TResult> Result { get; set; }
    internal override Type ResultTypeCore { get { return typeof(TResult); } }
  }

  public abstract class CodeActivity : Activity
  {
    protected abstract void Execute(CodeActivityContext context);
    /// <summary>
    /// Setting a body is ignored here, and likewise in the other code-based bases below, while WF's
    /// CodeActivity throws NotSupportedException when given a non-null value.
    /// </summary>
    protected sealed override Func<Activity> Implementation { get { return null; } set { } }
    protected virtual void CacheMetadata(CodeActivityMetadata metadata) { Md.Reflect(this, metadata.md); }
    internal override void OnCacheMetadata(Md m) { CacheMetadata(new CodeActivityMetadata(m)); }
    internal override void InternalExecute(ActivityInstance inst) { Execute(new CodeActivityContext(inst)); }
    internal override void InternalCancel(ActivityInstance inst) { }
  }

  public abstract class CodeActivity<TResult> : Activity<TResult>
  {
    protected abstract TResult Execute(CodeActivityContext context);
    protected sealed override Func<Activity> Implementation { get { return null; } set { } }
    protected virtual void CacheMetadata(CodeActivityMetadata metadata) { Md.Reflect(this, metadata.md); }
    internal override void OnCacheMetadata(Md m) { CacheMetadata(new CodeActivityMetadata(m)); }
    internal override void InternalExecute(ActivityInstance inst)
    {
      var r = Execute(new CodeActivityContext(inst));
      inst.ResultLocation.Value = r;
    }
    internal override void InternalCancel(ActivityInstance inst) { }

    internal override object Evaluate(ActivityContext ctx)
    {
      var inst = ctx.Executor.StartTransient(this, ctx);
      return Execute(new CodeActivityContext(inst));
    }
  }

  public abstract class NativeActivity : Activity
  {
    protected abstract void Execute(NativeActivityContext context);
    protected virtual void Cancel(NativeActivityContext context)
    {
      if (context.GetChildren().Count > 0) context.CancelChildren();
      else { context.RemoveAllBookmarks(); context.MarkCanceled(); }
    }
    protected sealed override Func<Activity> Implementation { get { return null; } set { } }
    protected virtual void CacheMetadata(NativeActivityMetadata metadata) { Md.Reflect(this, metadata.md); }
    internal override void OnCacheMetadata(Md m) { CacheMetadata(new NativeActivityMetadata(m)); }
    internal override void InternalExecute(ActivityInstance inst) { Execute(new NativeActivityContext(inst)); }
    internal override void InternalCancel(ActivityInstance inst) { Cancel(new NativeActivityContext(inst)); }
  }

  public abstract class NativeActivity<TResult> : Activity<TResult>
  {
    protected abstract void Execute(NativeActivityContext context);
    protected virtual void Cancel(NativeActivityContext context)
    {
      if (context.GetChildren().Count > 0) context.CancelChildren();
      else { context.RemoveAllBookmarks(); context.MarkCanceled(); }
    }
    protected sealed override Func<Activity> Implementation { get { return null; } set { } }
    protected virtual void CacheMetadata(NativeActivityMetadata metadata) { Md.Reflect(this, metadata.md); }
    internal override void OnCacheMetadata(Md m) { CacheMetadata(new NativeActivityMetadata(m)); }
    internal override void InternalExecute(ActivityInstance inst) { Execute(new NativeActivityContext(inst)); }
    internal override void InternalCancel(ActivityInstance inst) { Cancel(new NativeActivityContext(inst)); }
  }

  public abstract class AsyncCodeActivity<TResult> : Activity<TResult>
  {
    protected abstract IAsyncResult BeginExecute(AsyncCodeActivityContext context, AsyncCallback callback, object state);
    protected abstract TResult EndExecute(AsyncCodeActivityContext context, IAsyncResult result);
    protected virtual void Cancel(AsyncCodeActivityContext context) { }
    protected sealed override Func<Activity> Implementation { get { return null; } set { } }
    protected virtual void CacheMetadata(CodeActivityMetadata metadata) { Md.Reflect(this, metadata.md); }
    internal override void OnCacheMetadata(Md m) { CacheMetadata(new CodeActivityMetadata(m)); }
    internal override void InternalExecute(ActivityInstance inst) { AsyncRunner.Begin(inst, BeginExecute, (c, r) => EndExecute(c, r)); }
    internal override void InternalCancel(ActivityInstance inst) { AsyncRunner.Cancel(inst, Cancel); }
  }

  // Runs the Begin/End pair of an async code activity on the instance's scheduler.
  static class AsyncRunner
  {
    internal static void Begin(ActivityInstance inst, Func<AsyncCodeActivityContext, AsyncCallback, object, IAsyncResult> begin,
      Func<AsyncCodeActivityContext, IAsyncResult, object> end)
    {
      var ctx = new AsyncCodeActivityContext(inst);
      inst.AsyncContext = ctx;
      inst.AsyncPending = true;
      var ex = inst.Executor;
      AsyncCallback cb = r => ex.Post(inst, () =>
      {
        if (!inst.AsyncPending) return;
        inst.AsyncPending = false;
        inst.ResultLocation.Value = end(ctx, r);
      });
      var state = new object();
      if (begin(ctx, cb, state).AsyncState != state) throw new InvalidOperationException("BeginExecute must return an IAsyncResult whose AsyncState is the state object passed to it.");
    }

    internal static void Cancel(ActivityInstance inst, Action<AsyncCodeActivityContext> cancel)
    {
      if (inst.AsyncPending && inst.AsyncContext != null) cancel(inst.AsyncContext);
    }
  }

  public struct ActivityMetadata
  {
    internal Md md;
    internal ActivityMetadata(Md m) { md = m; }
  }

  public struct CodeActivityMetadata
  {
    internal Md md;
    internal CodeActivityMetadata(Md m) { md = m; }
    /// <summary>
    /// Does nothing in this stub, whereas WF records the requirement and refuses to run a workflow
    /// whose host does not supply the extension.
    /// </summary>
    public void RequireExtension<T>() where T : class { }
  }

  public struct NativeActivityMetadata
  {
    internal Md md;
    internal NativeActivityMetadata(Md m) { md = m; }
    public void AddArgument(RuntimeArgument argument) { md.Args.Add(argument); }
    public void Bind(Argument binding, RuntimeArgument argument) { argument.Bound = binding; }
    public void AddDelegate(ActivityDelegate activityDelegate) { if (activityDelegate != null) md.Delegates.Add(activityDelegate); }
  }

  // What the runner knows of an activity: arguments, children, delegates, variables (from its properties or CacheMetadata).
  internal sealed class Md
  {
    internal readonly Activity Owner;
    internal readonly List<RuntimeArgument> Args = new List<RuntimeArgument>();
    internal readonly List<Activity> Children = new List<Activity>();
    internal readonly List<ActivityDelegate> Delegates = new List<ActivityDelegate>();
    internal readonly List<Variable> Variables = new List<Variable>();
    internal readonly List<IEnumerable<Variable>> VariableSources = new List<IEnumerable<Variable>>();
    internal IEnumerable<Variable> AllVariables { get { return Variables.Concat(VariableSources.SelectMany(v => v)); } }
    internal RuntimeArgument Result;

    internal Md(Activity owner) { Owner = owner; }

    internal static string TypeName(Type t)
    {
      var n = t.Name;
      var i = n.IndexOf('`');
      return i < 0 ? n : n.Substring(0, i);
    }

    internal static void Reflect(Activity a, Md m)
    {
      foreach (var p in a.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
      {
        if (!p.CanRead || p.GetIndexParameters().Length > 0 || p.DeclaringType == typeof(Activity)) continue;
        var t = p.PropertyType;
        if (typeof(Argument).IsAssignableFrom(t))
        {
          var dir = Argument.DirectionOf(t);
          var cur = (Argument)p.GetValue(a);
          var argType = cur != null ? cur.ArgumentType : t.IsGenericType ? t.GetGenericArguments()[0] : typeof(object);
          if (p.GetValue(a) == null && p.CanWrite && t.IsGenericType) p.SetValue(a, Activator.CreateInstance(t));
          var prop = p;
          m.Args.Add(new RuntimeArgument(p.Name, argType, dir) { Getter = () => (Argument)prop.GetValue(a) });
        }
        else if (typeof(Activity).IsAssignableFrom(t)) { var c = (Activity)p.GetValue(a); if (c != null) m.Children.Add(c); }
        else if (typeof(ActivityDelegate).IsAssignableFrom(t)) { var d = (ActivityDelegate)p.GetValue(a); if (d != null) m.Delegates.Add(d); }
        else if (typeof(IEnumerable<Activity>).IsAssignableFrom(t)) { var l = (IEnumerable<Activity>)p.GetValue(a); if (l != null) m.Children.AddRange(l.Where(x => x != null)); }
        else if (typeof(IEnumerable<Variable>).IsAssignableFrom(t)) { var l = (IEnumerable<Variable>)p.GetValue(a); if (l != null) m.VariableSources.Add(l); }
      }
    }

    internal void Finish()
    {
      if (Owner.memberOrder != null)
      {
        var order = Owner.memberOrder;
        var sorted = Args.OrderBy(r => { var i = Array.IndexOf(order, r.Name); return i < 0 ? int.MaxValue : i; }).ToList();
        Args.Clear(); Args.AddRange(sorted);
      }
      if (!(Owner is ActivityWithResult)) return;
      Result = Args.FirstOrDefault(r => r.Name == "Result" && r.Direction == ArgumentDirection.Out);
      if (Result == null)
      {
        var p = Owner.GetType().GetProperty("Result", BindingFlags.Public | BindingFlags.Instance);
        var t = ((ActivityWithResult)Owner).ResultType;
        Args.Add(Result = new RuntimeArgument("Result", t, ArgumentDirection.Out) { Getter = () => (Argument)p.GetValue(Owner) });
      }
    }
  }
}
