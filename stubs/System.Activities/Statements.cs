// Stand-in for the .NET Framework's System.Activities (WF 4.5), written for this project: the built-in statements.
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Markup;

namespace System.Activities.Statements
{
  [ContentProperty("Activities")]
  public sealed class Sequence : NativeActivity
  {
    public Sequence() { Activities = new Collection<Activity>(); Variables = new Collection<Variable>(); }
    public Collection<Activity> Activities { get; private set; }
    public Collection<Variable> Variables { get; private set; }

    protected override void Execute(NativeActivityContext context) { Next(context, 0); }

    void Next(NativeActivityContext context, int index)
    {
      if (index >= Activities.Count) return;
      context.Instance.Tag = index;
      context.ScheduleActivity(Activities[index], OnCompleted);
    }

    void OnCompleted(NativeActivityContext context, ActivityInstance completed)
    {
      if (context.IsCancellationRequested) { context.MarkCanceled(); return; }
      Next(context, (int)context.Instance.Tag + 1);
    }
  }

  public sealed class If : NativeActivity
  {
    [RequiredArgument]
    public InArgument<bool> Condition { get; set; }
    public Activity Then { get; set; }
    public Activity Else { get; set; }

    protected override void Execute(NativeActivityContext context)
    {
      var next = Condition.Get(context) ? Then : Else;
      if (next != null) context.ScheduleActivity(next);
    }
  }

  public abstract class Catch
  {
    internal Catch() { }
    public abstract Type ExceptionType { get; }
    internal abstract ActivityDelegate Delegate { get; }
    internal abstract void Schedule(NativeActivityContext context, Exception exception, CompletionCallback onCompleted);
  }

  [ContentProperty("Action")]
  public sealed class Catch<TException> : Catch where TException : Exception
  {
    public ActivityAction<TException> Action { get; set; }
    public override Type ExceptionType { get { return typeof(TException); } }
    internal override ActivityDelegate Delegate { get { return Action; } }
    internal override void Schedule(NativeActivityContext context, Exception exception, CompletionCallback onCompleted)
    {
      if (Action != null && Action.Handler != null) context.ScheduleAction(Action, (TException)exception, onCompleted);
      else onCompleted(context, null);
    }
  }

  public sealed class TryCatch : NativeActivity
  {
    sealed class State { internal Catch Catch; internal Exception Exception; }

    public TryCatch() { Catches = new Collection<Catch>(); }
    /// <summary>
    /// There is no Finally activity here, unlike in the WF 4.5 TryCatch, so cleanup has to be
    /// placed after the TryCatch.
    /// </summary>
    public Activity Try { get; set; }
    public Collection<Catch> Catches { get; private set; }

    protected override void CacheMetadata(NativeActivityMetadata metadata)
    {
      base.CacheMetadata(metadata);
      foreach (var c in Catches) metadata.AddDelegate(c.Delegate);
    }

    protected override void Execute(NativeActivityContext context)
    {
      context.Instance.Tag = new State();
      if (Try != null) context.ScheduleActivity(Try, OnTryCompleted, OnTryFaulted);
    }

    void OnTryFaulted(NativeActivityFaultContext context, Exception exception, ActivityInstance source)
    {
      var match = Catches.Where(c => c.ExceptionType.IsInstanceOfType(exception))
        .OrderByDescending(c => Depth(c.ExceptionType)).FirstOrDefault();
      if (match == null) return;
      var s = (State)context.Instance.Tag;
      s.Catch = match; s.Exception = exception;
      context.HandleFault();
    }

    static int Depth(Type t) { var d = 0; for (; t != null; t = t.BaseType) d++; return d; }

    void OnTryCompleted(NativeActivityContext context, ActivityInstance completed)
    {
      var s = (State)context.Instance.Tag;
      if (s.Catch != null && !context.IsCancellationRequested) s.Catch.Schedule(context, s.Exception, (c, i) => Finish(c));
      else Finish(context);
    }

    void Finish(NativeActivityContext context)
    {
      if (context.IsCancellationRequested) context.MarkCanceled();
    }
  }

  public sealed class Throw : CodeActivity
  {
    [RequiredArgument]
    public InArgument<Exception> Exception { get; set; }

    protected override void Execute(CodeActivityContext context)
    {
      var e = Exception.Get(context);
      if (e == null) throw new InvalidOperationException("Throw was given no exception.");
      throw e;
    }
  }

  public sealed class Assign : CodeActivity
  {
    [RequiredArgument]
    public OutArgument To { get; set; }
    [RequiredArgument]
    public InArgument Value { get; set; }

    protected override void Execute(CodeActivityContext context) { To.Set(context, Value.Get(context)); }
  }

  public sealed class InvokeAction : NativeActivity
  {
    public ActivityAction Action { get; set; }
    protected override void Execute(NativeActivityContext context) { context.ScheduleAction(Action); }
  }

  public sealed class InvokeAction<T> : NativeActivity
  {
    public InArgument<T> Argument { get; set; }
    public ActivityAction<T> Action { get; set; }
    protected override void Execute(NativeActivityContext context) { context.ScheduleAction(Action, Argument.Get(context)); }
  }

  public sealed class InvokeAction<T1, T2> : NativeActivity
  {
    public InArgument<T1> Argument1 { get; set; }
    public InArgument<T2> Argument2 { get; set; }
    public ActivityAction<T1, T2> Action { get; set; }
    protected override void Execute(NativeActivityContext context) { context.ScheduleAction(Action, Argument1.Get(context), Argument2.Get(context)); }
  }

  public sealed class InvokeFunc<T, TResult> : NativeActivity<TResult>
  {
    public InArgument<T> Argument { get; set; }
    public ActivityFunc<T, TResult> Func { get; set; }
    protected override void Execute(NativeActivityContext context) { context.ScheduleFunc(Func, Argument.Get(context), (c, i, r) => Result.Set(c, r)); }
  }

  public sealed class InvokeFunc<T1, T2, TResult> : NativeActivity<TResult>
  {
    public InArgument<T1> Argument1 { get; set; }
    public InArgument<T2> Argument2 { get; set; }
    public ActivityFunc<T1, T2, TResult> Func { get; set; }
    protected override void Execute(NativeActivityContext context)
    {
      context.ScheduleFunc(Func, Argument1.Get(context), Argument2.Get(context), (c, i, r) => Result.Set(c, r));
    }
  }

  [ContentProperty("Body")]
  public sealed class DoWhile : NativeActivity
  {
    [RequiredArgument]
    public Activity<bool> Condition { get; set; }
    public Activity Body { get; set; }

    protected override void Execute(NativeActivityContext context)
    {
      if (Body != null) context.ScheduleActivity(Body, OnBodyCompleted);
      else OnBodyCompleted(context, null);
    }

    void OnBodyCompleted(NativeActivityContext context, ActivityInstance completed)
    {
      if (context.IsCancellationRequested) { context.MarkCanceled(); return; }
      // The condition is evaluated inline as an expression; WF 4.5 schedules it as a child
      // activity and continues in that activity's completion callback.
      if ((bool)context.Executor.Evaluate(Condition, context)) Execute(context);
    }
  }

  public sealed class Delay : NativeActivity
  {
    [RequiredArgument]
    public InArgument<TimeSpan> Duration { get; set; }

    protected override void Execute(NativeActivityContext context)
    {
      var duration = Duration.Get(context);
      if (duration <= TimeSpan.Zero) return;
      var bookmark = context.CreateBookmark();
      var executor = context.Executor;
      // The wait is held only by an in-memory Timer, which is never persisted; WF 4.5 hands the
      // wait to a timer extension.
      context.Instance.Tag = new Timer(_ => executor.ResumeBookmark(bookmark, null, false), null, duration, Timeout.InfiniteTimeSpan);
    }

    protected override void Cancel(NativeActivityContext context)
    {
      var timer = context.Instance.Tag as Timer;
      if (timer != null) timer.Dispose();
      context.RemoveAllBookmarks();
      context.MarkCanceled();
    }
  }

  // Nothing is persisted by this runner.
  public sealed class Persist : NativeActivity
  {
    protected override void Execute(NativeActivityContext context) { }
  }
}
