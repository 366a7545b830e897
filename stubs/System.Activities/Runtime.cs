// Stand-in for the .NET Framework's System.Activities (WF 4.5), written for this project: the scheduler that runs one
// workflow instance (a work queue pumped by one thread at a time), WorkflowInvoker and WorkflowApplication.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace System.Activities
{
  public enum UnhandledExceptionAction { Abort, Cancel, Terminate }

  public class WorkflowInstanceExtensionManager
  {
    internal readonly List<Func<object>> Items = new List<Func<object>>();
    public virtual void Add(object singletonExtension) { if (singletonExtension == null) throw new ArgumentNullException("singletonExtension"); Items.Add(() => singletonExtension); }
  }

  internal sealed class Executor
  {
    readonly object sync = new object();
    readonly Queue<Action> queue = new Queue<Action>();
    readonly List<Bookmark> bookmarks = new List<Bookmark>();
    internal readonly AutoResetEvent Signal = new AutoResetEvent(false);
    readonly List<object> extensions;
    bool pumping;
    Thread pumpThread;
    int ids;

    internal readonly Guid Id;
    internal readonly Activity Root;
    internal ActivityInstance RootInstance;
    internal bool Async, Done;
    internal Action<ActivityInstanceState, IDictionary<string, object>, Exception> Finished;
    internal Func<Exception, UnhandledExceptionAction> Unhandled;
    internal Action<Exception> Aborted;

    internal Executor(Guid id, Activity root, WorkflowInstanceExtensionManager ext)
    {
      Id = id; Root = root;
      extensions = ext.Items.Select(f => f()).ToList();
    }

    internal void Start(IDictionary<string, object> inputs)
    {
      RootInstance = new ActivityInstance { Executor = this, Activity = Root, ArgEnv = new Env(null), Inputs = inputs, Id = "1" };
      ids = 1;
      Post(RootInstance, () => StartInstance(RootInstance));
    }

    internal T GetExtension<T>(ActivityInstance inst) where T : class
    {
      return extensions.OfType<T>().FirstOrDefault();
    }

    // ---- the work queue
    internal void Post(ActivityInstance inst, Action action)
    {
      lock (sync)
      {
        if (Done) return;
        queue.Enqueue(() => RunItem(inst, action));
        if (Async && !pumping) ThreadPool.QueueUserWorkItem(_ => Pump());
      }
      Signal.Set();
    }

    internal void Pump()
    {
      lock (sync)
      {
        if (pumping) return;
        pumping = true; pumpThread = Thread.CurrentThread;
      }
      while (true)
      {
        Action a;
        lock (sync)
        {
          if (queue.Count == 0 || Done) { pumping = false; pumpThread = null; queue.Clear(); Monitor.PulseAll(sync); break; }
          a = queue.Dequeue();
        }
        a();
      }
    }

    void RunItem(ActivityInstance inst, Action action)
    {
      if (Done || inst.State != ActivityInstanceState.Executing) return;
      try { action(); }
      catch (Exception e) { Fault(inst, e); return; }
      TryComplete(inst);
    }

    // ---- instances
    internal ActivityInstance Schedule(ActivityInstance parent, Activity activity, Env argEnv, Action<ActivityInstance> onComplete, FaultCallback onFault)
    {
      if (activity == null) throw new ArgumentNullException("activity");
      var inst = new ActivityInstance { Executor = this, Activity = activity, Parent = parent, ArgEnv = argEnv, OnComplete = onComplete, OnFault = onFault, Id = Interlocked.Increment(ref ids).ToString() };
      parent.Children.Add(inst);
      Post(inst, () => StartInstance(inst));
      return inst;
    }

    void StartInstance(ActivityInstance inst)
    {
      inst.Started = true;
      if (inst.CancelRequested) { inst.MarkedCanceled = true; return; }
      Bind(inst);
      inst.Activity.InternalExecute(inst);
    }

    void Bind(ActivityInstance inst)
    {
      var md = inst.Activity.Metadata;
      inst.Env = new Env(inst.ArgEnv);
      var ctx = new ActivityContext(inst, inst.ArgEnv);
      foreach (var ra in md.Args)
      {
        var arg = ra.Current;
        Location loc;
        object input;
        if (inst.Inputs != null && ra.Direction != ArgumentDirection.Out && inst.Inputs.TryGetValue(ra.Name, out input)) loc = Location.Create(ra.Type, input);
        else if (arg == null || arg.Expression == null) loc = Location.Create(ra.Type, null);
        else if (ra.Direction == ArgumentDirection.In) loc = Location.Create(ra.Type, Evaluate(arg.Expression, ctx));
        else loc = EvaluateReference(arg.Expression, ctx);
        inst.Env.Add(ra, loc);
        if (arg != null) inst.Env.Add(arg, loc);
        if (ra == md.Result) inst.ResultLocation = loc;
      }
      var vctx = new ActivityContext(inst, inst.Env);
      foreach (var v in md.AllVariables)
        inst.Env.Add(v, Location.Create(v.Type, v.Default == null ? null : Evaluate(v.Default, vctx)));
    }

    // An instance for evaluating an expression activity synchronously where it is used.
    internal ActivityInstance StartTransient(Activity activity, ActivityContext ctx)
    {
      var inst = new ActivityInstance { Executor = this, Activity = activity, Parent = ctx.Instance, ArgEnv = ctx.Scope, Id = ctx.Instance.Id, Started = true };
      Bind(inst);
      return inst;
    }

    internal object Evaluate(ActivityWithResult expression, ActivityContext ctx) { return expression.Evaluate(ctx); }

    internal Location EvaluateReference(ActivityWithResult expression, ActivityContext ctx)
    {
      var l = expression.Evaluate(ctx) as Location;
      if (l == null) throw new InvalidOperationException("Expression '" + expression.DisplayName + "' does not give a location.");
      return l;
    }

    void TryComplete(ActivityInstance inst)
    {
      if (inst.State != ActivityInstanceState.Executing || !inst.Started) return;
      if (inst.Children.Count > 0 || inst.Blocking > 0 || inst.AsyncPending) return;
      Complete(inst, inst.CancelRequested && inst.MarkedCanceled ? ActivityInstanceState.Canceled : ActivityInstanceState.Closed);
    }

    void Complete(ActivityInstance inst, ActivityInstanceState state)
    {
      inst.State = state;
      RemoveBookmarks(inst);
      var p = inst.Parent;
      if (p == null) { Finish(state, state == ActivityInstanceState.Closed ? Outputs() : null, null); return; }
      p.Children.Remove(inst);
      if (state == ActivityInstanceState.Canceled && p.CancelRequested) p.MarkedCanceled = true;
      var cb = inst.OnComplete;
      Post(p, cb == null ? (Action)(() => { }) : () => cb(inst));
    }

    IDictionary<string, object> Outputs()
    {
      var d = new Dictionary<string, object>();
      foreach (var ra in Root.Metadata.Args.Where(a => a.Direction != ArgumentDirection.In))
      {
        var l = RootInstance.Env == null ? null : RootInstance.Env.Find(ra);
        if (l != null) d[ra.Name] = l.Value;
      }
      return d;
    }

    void Finish(ActivityInstanceState state, IDictionary<string, object> outputs, Exception ex)
    {
      lock (sync) { if (Done) return; Done = true; queue.Clear(); bookmarks.Clear(); Monitor.PulseAll(sync); }
      Signal.Set();
      var f = Finished;
      if (f != null) f(state, outputs, ex);
    }

    void AbortTree(ActivityInstance inst)
    {
      foreach (var c in inst.Children.ToList()) AbortTree(c);
      inst.Children.Clear();
      if (inst.AsyncPending) { inst.AsyncPending = false; try { inst.CancelRequested = true; inst.Activity.InternalCancel(inst); } catch (Exception) { } }
      if (inst.State == ActivityInstanceState.Executing) inst.State = ActivityInstanceState.Faulted;
      RemoveBookmarks(inst);
    }

    internal void Fault(ActivityInstance inst, Exception ex)
    {
      var source = inst;
      for (var c = inst; c.Parent != null; c = c.Parent)
      {
        var p = c.Parent;
        if (c.OnFault == null || p.State != ActivityInstanceState.Executing) continue;
        var fctx = new NativeActivityFaultContext(p);
        try { c.OnFault(fctx, ex, source); }
        catch (Exception e2) { AbortTree(c); p.Children.Remove(c); Fault(p, e2); return; }
        if (fctx.Handled)
        {
          foreach (var k in c.Children.ToList()) AbortTree(k);
          c.Children.Clear();
          if (c.AsyncPending) AbortTree(c);
          Complete(c, ActivityInstanceState.Faulted);
          return;
        }
      }
      AbortTree(RootInstance);
      var action = Unhandled == null ? UnhandledExceptionAction.Terminate : Unhandled(ex);
      if (action == UnhandledExceptionAction.Abort)
      {
        lock (sync) { Done = true; queue.Clear(); Monitor.PulseAll(sync); }
        Signal.Set();
        if (Aborted != null) Aborted(ex);
      }
      else Finish(action == UnhandledExceptionAction.Cancel ? ActivityInstanceState.Canceled : ActivityInstanceState.Faulted, null, ex);
    }

    internal void Cancel(ActivityInstance inst)
    {
      if (inst == null || inst.State != ActivityInstanceState.Executing || inst.CancelRequested) return;
      inst.CancelRequested = true;
      Post(inst, () => { if (inst.Started) inst.Activity.InternalCancel(inst); });
    }

    internal void CancelChildren(ActivityInstance inst) { foreach (var c in inst.Children.ToList()) Cancel(c); }

    // ---- bookmarks
    internal void AddBookmark(Bookmark b)
    {
      lock (sync)
      {
        if (b.Name != null && bookmarks.Any(x => x.Name == b.Name)) throw new InvalidOperationException("A bookmark named '" + b.Name + "' already exists.");
        bookmarks.Add(b);
        b.Owner.Blocking++;
      }
    }

    internal bool RemoveBookmark(Bookmark b)
    {
      lock (sync)
      {
        var found = bookmarks.FirstOrDefault(x => x.Equals(b));
        if (found == null) return false;
        bookmarks.Remove(found);
        found.Owner.Blocking--;
        return true;
      }
    }

    internal void RemoveBookmarks(ActivityInstance inst)
    {
      List<Bookmark> mine;
      lock (sync) mine = bookmarks.Where(x => x.Owner == inst).ToList();
      foreach (var b in mine) RemoveBookmark(b);
    }

    internal BookmarkResumptionResult ResumeBookmark(Bookmark bookmark, object value, bool wait)
    {
      Bookmark b;
      lock (sync)
      {
        while (true)
        {
          if (Done) return BookmarkResumptionResult.NotFound;
          b = bookmarks.FirstOrDefault(x => x.Equals(bookmark));
          if (b != null) break;
          // a running instance may be about to create it: wait until it has no more work
          if (!wait || RootInstance == null || Thread.CurrentThread == pumpThread || (!pumping && queue.Count == 0)) return BookmarkResumptionResult.NotFound;
          Monitor.Wait(sync, 50);
        }
        bookmarks.Remove(b);
        var owner = b.Owner;
        Post(owner, () =>
        {
          owner.Blocking--;
          if (b.Callback != null) b.Callback(new NativeActivityContext(owner), b, value);
        });
      }
      return BookmarkResumptionResult.Success;
    }
  }

  public sealed class WorkflowInvoker
  {
    readonly Activity workflow;

    public WorkflowInvoker(Activity workflow)
    {
      if (workflow == null) throw new ArgumentNullException("workflow");
      this.workflow = workflow;
      Extensions = new WorkflowInstanceExtensionManager();
    }

    public WorkflowInstanceExtensionManager Extensions { get; private set; }

    public IDictionary<string, object> Invoke() { return Invoke((IDictionary<string, object>)null); }

    public IDictionary<string, object> Invoke(IDictionary<string, object> inputs)
    {
      var ex = new Executor(Guid.NewGuid(), workflow, Extensions);
      IDictionary<string, object> outputs = null;
      Exception error = null;
      ex.Finished = (state, o, e) => { outputs = o; error = e; };
      ex.Start(inputs);
      while (true)
      {
        ex.Pump();
        if (ex.Done) break;
        ex.Signal.WaitOne();
      }
      if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
      if (outputs == null) throw new OperationCanceledException("The workflow was canceled.");
      return outputs;
    }

    public static IDictionary<string, object> Invoke(Activity workflow) { return new WorkflowInvoker(workflow).Invoke(); }

    public static IDictionary<string, object> Invoke(Activity workflow, IDictionary<string, object> inputs) { return new WorkflowInvoker(workflow).Invoke(inputs); }

    public static TResult Invoke<TResult>(Activity<TResult> workflow) { return (TResult)new WorkflowInvoker(workflow).Invoke()["Result"]; }
  }

  public sealed class WorkflowApplicationCompletedEventArgs : EventArgs
  {
    internal WorkflowApplicationCompletedEventArgs() { }
    public ActivityInstanceState CompletionState { get; internal set; }
    public Exception TerminationException { get; internal set; }
  }

  public sealed class WorkflowApplicationUnhandledExceptionEventArgs : EventArgs
  {
    internal WorkflowApplicationUnhandledExceptionEventArgs() { }
    public Exception UnhandledException { get; internal set; }
  }

  public sealed class WorkflowApplicationAbortedEventArgs : EventArgs
  {
    internal WorkflowApplicationAbortedEventArgs() { }
    public Exception Reason { get; internal set; }
  }

  /// <summary>
  /// This stub has no Idle, PersistableIdle, Unloaded or InstanceStore members, so an instance
  /// can't be persisted or unloaded; the WF 4.5 class has all of them.
  /// </summary>
  public sealed class WorkflowApplication
  {
    readonly Activity workflow;
    readonly IDictionary<string, object> inputs;
    Executor executor;

    public WorkflowApplication(Activity workflowDefinition) : this(workflowDefinition, null) { }

    public WorkflowApplication(Activity workflowDefinition, IDictionary<string, object> inputs)
    {
      if (workflowDefinition == null) throw new ArgumentNullException("workflowDefinition");
      workflow = workflowDefinition;
      this.inputs = inputs;
      Id = Guid.NewGuid();
      Extensions = new WorkflowInstanceExtensionManager();
    }

    public Guid Id { get; private set; }
    public WorkflowInstanceExtensionManager Extensions { get; private set; }
    public Action<WorkflowApplicationCompletedEventArgs> Completed { get; set; }
    public Func<WorkflowApplicationUnhandledExceptionEventArgs, UnhandledExceptionAction> OnUnhandledException { get; set; }
    public Action<WorkflowApplicationAbortedEventArgs> Aborted { get; set; }

    public void Run()
    {
      lock (this)
      {
        // A second Run is silently ignored here, even after the workflow has completed; WF 4.5
        // throws WorkflowApplicationCompletedException once the instance has completed.
        if (executor != null) return;
        var ex = new Executor(Id, workflow, Extensions) { Async = true };
        ex.Finished = (state, outputs, error) =>
        {
          var c = Completed;
          // The outputs passed in are dropped, because these event args have no Outputs property;
          // in WF 4.5 the event args carry the root's output values.
          if (c != null) c(new WorkflowApplicationCompletedEventArgs { CompletionState = state, TerminationException = error });
        };
        ex.Unhandled = error =>
        {
          var h = OnUnhandledException;
          return h == null ? UnhandledExceptionAction.Terminate : h(new WorkflowApplicationUnhandledExceptionEventArgs { UnhandledException = error });
        };
        ex.Aborted = reason => { var a = Aborted; if (a != null) a(new WorkflowApplicationAbortedEventArgs { Reason = reason }); };
        executor = ex;
        ex.Start(inputs);
      }
    }

    public BookmarkResumptionResult ResumeBookmark(string bookmarkName, object value)
    {
      var ex = executor;
      return ex == null ? BookmarkResumptionResult.NotReady : ex.ResumeBookmark(new Bookmark(bookmarkName), value, true);
    }

    public void Cancel()
    {
      var ex = executor;
      // Cancel only posts the request and returns at once, and it does nothing before Run; the WF
      // 4.5 Cancel waits, up to a timeout, for the cancellation to finish.
      if (ex != null && ex.RootInstance != null) ex.Post(ex.RootInstance, () => ex.Cancel(ex.RootInstance));
    }
  }
}
