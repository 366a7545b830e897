// Stand-in for the .NET Framework's System.Activities (WF 4.5), written for this project: execution contexts, instances, bookmarks.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace System.Activities
{
  public enum ActivityInstanceState { Executing, Closed, Canceled, Faulted }

  public delegate void CompletionCallback(NativeActivityContext context, ActivityInstance completedInstance);
  public delegate void CompletionCallback<TResult>(NativeActivityContext context, ActivityInstance completedInstance, TResult result);
  public delegate void FaultCallback(NativeActivityFaultContext faultContext, Exception propagatedException, ActivityInstance propagatedFrom);
  public delegate void BookmarkCallback(NativeActivityContext context, Bookmark bookmark, object value);

  public enum BookmarkResumptionResult { Success, NotFound, NotReady }

  public class Bookmark : IEquatable<Bookmark>
  {
    internal ActivityInstance Owner;
    internal BookmarkCallback Callback;
    public Bookmark(string name) { Name = name; }
    internal Bookmark() { }
    public string Name { get; private set; }
    public bool Equals(Bookmark other) { return ReferenceEquals(this, other) || (other != null && Name != null && Name == other.Name); }
    public override bool Equals(object obj) { return Equals(obj as Bookmark); }
    public override int GetHashCode() { return Name == null ? base.GetHashCode() : Name.GetHashCode(); }
    public override string ToString() { return Name ?? "(unnamed)"; }
  }

  // Where arguments, variables and delegate arguments of one activity instance keep their values.
  internal sealed class Env
  {
    internal readonly Env Parent;
    readonly Dictionary<object, Location> map = new Dictionary<object, Location>();
    internal Env(Env parent) { Parent = parent; }
    internal void Add(object key, Location l) { map[key] = l; }
    internal Location Find(object key)
    {
      Location l;
      for (var e = this; e != null; e = e.Parent) if (e.map.TryGetValue(key, out l)) return l;
      return null;
    }
  }

  public sealed class ActivityInstance
  {
    internal Executor Executor;
    internal ActivityInstance Parent;
    internal Env ArgEnv, Env;
    internal readonly List<ActivityInstance> Children = new List<ActivityInstance>();
    internal Action<ActivityInstance> OnComplete;
    internal FaultCallback OnFault;
    internal Location ResultLocation;
    internal bool Started, CancelRequested, MarkedCanceled, AsyncPending;
    internal int Blocking;
    internal AsyncCodeActivityContext AsyncContext;
    internal object Tag;
    internal Location DelegateResult;
    internal IDictionary<string, object> Inputs;

    public Activity Activity { get; internal set; }
    public string Id { get; internal set; }
    public ActivityInstanceState State { get; internal set; }
    public override string ToString() { return Activity.DisplayName + " #" + Id; }
  }

  public class ActivityContext
  {
    internal readonly ActivityInstance Instance;
    internal readonly Env Scope;
    internal ActivityContext(ActivityInstance inst, Env scope) { Instance = inst; Scope = scope; }
    internal Executor Executor { get { return Instance.Executor; } }

    public string ActivityInstanceId { get { return Instance.Id; } }
    public Guid WorkflowInstanceId { get { return Executor.Id; } }

    public T GetExtension<T>() where T : class { return Executor.GetExtension<T>(Instance); }

    /// <summary>
    /// A null argument gives default(T) here, while the real ActivityContext.GetValue&lt;T&gt;
    /// throws ArgumentNullException. A null argument passed to SetValue&lt;T&gt; is skipped
    /// silently, as in the real class.
    /// </summary>
    public T GetValue<T>(InArgument<T> argument) { return argument == null ? default(T) : argument.Get(this); }
    public void SetValue<T>(OutArgument<T> argument, T value) { if (argument != null) argument.Set(this, value); }
    public void SetValue(Argument argument, object value) { argument.Set(this, value); }

    internal Location Find(object key, bool required)
    {
      var l = Scope.Find(key);
      if (l == null && required) throw new InvalidOperationException("'" + ((key as LocationReference)?.Name ?? key.ToString()) + "' is not in scope here.");
      return l;
    }

    // An argument's location; an argument that no activity declared is evaluated where it is used.
    internal Location GetLocation(Argument a)
    {
      var l = Scope.Find(a);
      if (l != null) return l;
      if (a.Expression == null) return Location.Create(a.ArgumentType, null);
      return a.Direction == ArgumentDirection.In
        ? Location.Create(a.ArgumentType, Executor.Evaluate(a.Expression, this))
        : Executor.EvaluateReference(a.Expression, this);
    }
  }

  public class CodeActivityContext : ActivityContext
  {
    internal CodeActivityContext(ActivityInstance inst) : base(inst, inst.Env) { }
  }

  public sealed class AsyncCodeActivityContext : CodeActivityContext
  {
    internal AsyncCodeActivityContext(ActivityInstance inst) : base(inst) { }
    public object UserState { get; set; }
    public bool IsCancellationRequested { get { return Instance.CancelRequested; } }
    public void MarkCanceled() { Instance.MarkedCanceled = true; }
  }

  public class NativeActivityContext : ActivityContext
  {
    internal NativeActivityContext(ActivityInstance inst) : base(inst, inst.Env) { }

    public bool IsCancellationRequested { get { return Instance.CancelRequested; } }
    public void MarkCanceled() { Instance.MarkedCanceled = true; }
    public void CancelChildren() { Executor.CancelChildren(Instance); }
    public ReadOnlyCollection<ActivityInstance> GetChildren() { return Instance.Children.ToList().AsReadOnly(); }

    public ActivityInstance ScheduleActivity(Activity activity) { return ScheduleActivity(activity, (CompletionCallback)null, null); }
    public ActivityInstance ScheduleActivity(Activity activity, CompletionCallback onCompleted) { return ScheduleActivity(activity, onCompleted, null); }
    public ActivityInstance ScheduleActivity(Activity activity, FaultCallback onFaulted) { return ScheduleActivity(activity, null, onFaulted); }
    public ActivityInstance ScheduleActivity(Activity activity, CompletionCallback onCompleted, FaultCallback onFaulted)
    {
      return Executor.Schedule(Instance, activity, Instance.Env, Wrap(onCompleted), onFaulted);
    }

    public ActivityInstance ScheduleAction(ActivityAction activityAction, CompletionCallback onCompleted = null, FaultCallback onFaulted = null)
    {
      return ScheduleDelegate(activityAction, new object[0], Wrap(onCompleted), onFaulted);
    }
    public ActivityInstance ScheduleAction<T>(ActivityAction<T> activityAction, T argument, CompletionCallback onCompleted = null, FaultCallback onFaulted = null)
    {
      return ScheduleDelegate(activityAction, new object[] { argument }, Wrap(onCompleted), onFaulted);
    }
    public ActivityInstance ScheduleAction<T1, T2>(ActivityAction<T1, T2> activityAction, T1 argument1, T2 argument2, CompletionCallback onCompleted = null, FaultCallback onFaulted = null)
    {
      return ScheduleDelegate(activityAction, new object[] { argument1, argument2 }, Wrap(onCompleted), onFaulted);
    }
    public ActivityInstance ScheduleFunc<T, TResult>(ActivityFunc<T, TResult> activityFunc, T argument, CompletionCallback<TResult> onCompleted = null, FaultCallback onFaulted = null)
    {
      return ScheduleDelegate(activityFunc, new object[] { argument }, Wrap(onCompleted), onFaulted);
    }
    public ActivityInstance ScheduleFunc<T1, T2, TResult>(ActivityFunc<T1, T2, TResult> activityFunc, T1 argument1, T2 argument2, CompletionCallback<TResult> onCompleted = null, FaultCallback onFaulted = null)
    {
      return ScheduleDelegate(activityFunc, new object[] { argument1, argument2 }, Wrap(onCompleted), onFaulted);
    }

    ActivityInstance ScheduleDelegate(ActivityDelegate d, object[] values, Action<ActivityInstance> onCompleted, FaultCallback onFaulted)
    {
      // A null action or func makes this return null and schedule nothing. The real ScheduleAction
      // and ScheduleFunc throw ArgumentNullException instead. A delegate with no Handler returns
      // null in both.
      d = d == null ? null : d.Resolve(Instance);
      if (d == null || d.Handler == null) return null;
      var env = new Env(Instance.Env);
      var args = d.Arguments();
      Location result = null;
      for (var i = 0; i < args.Count; i++)
      {
        var a = args[i];
        var loc = Location.Create(a.Type, i < values.Length ? values[i] : null);
        if (a.Direction == ArgumentDirection.Out) result = loc;
        env.Add(a, loc);
      }
      var inst = Executor.Schedule(Instance, d.Handler, env, onCompleted, onFaulted);
      inst.DelegateResult = result;
      return inst;
    }

    Action<ActivityInstance> Wrap(CompletionCallback cb)
    {
      if (cb == null) return null;
      var self = Instance;
      return i => cb(new NativeActivityContext(self), i);
    }

    Action<ActivityInstance> Wrap<T>(CompletionCallback<T> cb)
    {
      if (cb == null) return null;
      var self = Instance;
      return i =>
      {
        var l = i.DelegateResult;
        cb(new NativeActivityContext(self), i, l == null || i.State != ActivityInstanceState.Closed ? default(T) : (T)l.Value);
      };
    }

    public Bookmark CreateBookmark() { return CreateBookmark(null, null); }
    public Bookmark CreateBookmark(string name, BookmarkCallback callback)
    {
      // A null name gives an unnamed bookmark here. The real CreateBookmark(string,
      // BookmarkCallback) rejects a null or empty name with an exception.
      var b = name == null ? new Bookmark() : new Bookmark(name);
      b.Owner = Instance; b.Callback = callback;
      Executor.AddBookmark(b);
      return b;
    }
    public void RemoveAllBookmarks() { Executor.RemoveBookmarks(Instance); }
  }

  public sealed class NativeActivityFaultContext : NativeActivityContext
  {
    internal NativeActivityFaultContext(ActivityInstance inst) : base(inst) { }
    internal bool Handled;
    public void HandleFault() { Handled = true; }
  }
}
