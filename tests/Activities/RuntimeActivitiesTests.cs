/*
 * Small activities defined here are composed into the activities under test and run with
 * WorkflowInvoker, or with WorkflowApplication where cancellation is needed. Fail always throws,
 * Record appends a value to the caller's list, FaultService records and answers, and Answer runs
 * the caller's task. Services the activities look up, such as IFaultService or the MEF-exported
 * logging extension, are added as invoker extensions before Invoke. Outcomes are read from the
 * recording lists, the returned results or the thrown exceptions.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Workflow.Common.Activities;
using Workflow.Common.Activities.Fault;
using Workflow.Common.Activities.Interfaces;
using Workflow.Common.Activities.Logging;
using Xunit;

namespace Tests.Activities
{
  /// <summary>The fault handling, task-based and no-execution activities of Workflow.Common.Activities, run by the stand-in runner.</summary>
  public class RuntimeActivitiesTests
  {
    /// <summary>
    /// Always throws InvalidOperationException carrying Message, so a test can tell which failure
    /// arrived by its text.
    /// </summary>
    internal sealed class Fail : CodeActivity
    {
      public string Message { get; set; }
      protected override void Execute(CodeActivityContext context) { throw new InvalidOperationException(Message); }
    }

    /// <summary>
    /// Appends the evaluated Value to the caller's Seen list. An empty list afterwards proves the
    /// activity never ran.
    /// </summary>
    internal sealed class Record : CodeActivity
    {
      public List<object> Seen { get; set; }
      public InArgument<object> Value { get; set; }
      protected override void Execute(CodeActivityContext context) { Seen.Add(Value.Get(context)); }
    }

    /// <summary>
    /// Records every exception it is shown and answers with Handles, so a test decides whether the
    /// fault counts as handled.
    /// </summary>
    private sealed class FaultService : IFaultService
    {
      public bool Handles;
      public readonly List<Exception> Seen = new List<Exception>();

      public bool HandleException(Exception ex, ActivityInstance activityInstance, NativeActivityFaultContext faultContext)
      {
        Seen.Add(ex);
        return Handles;
      }
    }

    /// <summary>
    /// Returns whatever task Work produces and passes the runtime's cancellation token straight
    /// through.
    /// </summary>
    private sealed class Answer : AsyncTaskCodeActivity<int>
    {
      public Func<CancellationToken, Task<int>> Work;
      protected override Task<int> ExecuteAsync(AsyncCodeActivityContext context, CancellationToken cancellationToken) { return Work(cancellationToken); }
    }

    [Fact]
    public void TryCatchActivityHandsTheExceptionToItsAction()
    {
      var seen = new List<object>();
      var exception = new DelegateInArgument<Exception>();
      // The Try sequence stops at Fail, so the second Record never runs. The handler Record reads
      // the caught exception through the DelegateInArgument, which makes the single entry in seen
      // the exception itself.
      var activity = new TryCatchActivity
      {
        Try = new Sequence { Activities = { new Fail { Message = "broken" }, new Record { Seen = seen, Value = new InArgument<object>(ctx => "not reached") } } },
        ExceptionAction = new ActivityAction<Exception> { Argument = exception, Handler = new Record { Seen = seen, Value = new InArgument<object>(ctx => exception.Get(ctx)) } }
      };

      WorkflowInvoker.Invoke(activity);

      var handled = Assert.IsType<InvalidOperationException>(Assert.Single(seen));
      Assert.Equal("broken", handled.Message);
    }

    [Fact]
    public void TryCatchActivityWithoutActionRethrows()
    {
      // With no ExceptionAction, the original exception reaches the caller of Invoke with its type
      // and message unchanged.
      var e = Assert.Throws<InvalidOperationException>(() => WorkflowInvoker.Invoke(new TryCatchActivity { Try = new Fail { Message = "again" } }));
      Assert.Equal("again", e.Message);
    }

    [Fact]
    public void FaultHandledActivityLetsTheFaultServiceDecide()
    {
      // First run: the service claims the fault, so Invoke returns normally.
      var handling = new FaultService { Handles = true };
      var invoker = new WorkflowInvoker(new FaultHandledActivity { Body = new Fail { Message = "handled" } });
      invoker.Extensions.Add(handling);
      invoker.Invoke();
      Assert.Equal("handled", Assert.Single(handling.Seen).Message);

      // Second run, with a fresh invoker: the service declines and the exception propagates out of
      // Invoke, yet the service was still consulted exactly once.
      var refusing = new FaultService { Handles = false };
      invoker = new WorkflowInvoker(new FaultHandledActivity { Body = new Fail { Message = "refused" } });
      invoker.Extensions.Add(refusing);
      Assert.Equal("refused", Assert.Throws<InvalidOperationException>(() => invoker.Invoke()).Message);
      Assert.Single(refusing.Seen);
    }

    [Fact]
    public void AsyncTaskCodeActivityReturnsItsTaskResult()
    {
      Assert.Equal(42, WorkflowInvoker.Invoke(new Answer { Work = async token => { await Task.Delay(20, token); return 42; } }));
    }

    [Fact]
    public void AsyncTaskCodeActivitySurfacesItsTaskException()
    {
      // The exception is thrown after an await, and Assert.Throws demands the exact type, so this
      // checks that it arrives unwrapped rather than as an AggregateException.
      var e = Assert.Throws<ArgumentException>(() => WorkflowInvoker.Invoke(new Answer { Work = async token => { await Task.Delay(10, token); throw new ArgumentException("bad input"); } }));
      Assert.Equal("bad input", e.Message);
    }

    [Fact]
    public void AsyncTaskCodeActivityIsCancelledThroughItsToken()
    {
      // started signals that the task is running, so Cancel is issued only once the delay is
      // waiting on the token.
      var started = new ManualResetEventSlim();
      var tokenCancelled = false;
      var app = new WorkflowApplication(new Answer
      {
        Work = async token =>
        {
          started.Set();
          // The five-minute delay cannot end within the test's waits. Only a cancelled token ends
          // it, and the catch records this before rethrowing.
          try { await Task.Delay(TimeSpan.FromMinutes(5), token); }
          catch (OperationCanceledException) { tokenCancelled = true; throw; }
          return 1;
        }
      });
      var completed = new ManualResetEventSlim();
      var state = ActivityInstanceState.Executing;
      app.Completed = e => { state = e.CompletionState; completed.Set(); };

      app.Run();
      Assert.True(started.Wait(TimeSpan.FromSeconds(10)));
      app.Cancel();

      // Both waits are bounded at ten seconds, so a hang fails the test instead of blocking it.
      Assert.True(completed.Wait(TimeSpan.FromSeconds(10)));
      Assert.Equal(ActivityInstanceState.Canceled, state);
      Assert.True(tokenCancelled);
    }

    [Fact]
    public void LogActivityWritesThroughTheLoggerFactoryFoundByMef()
    {
      // as WorkflowAgent does: the extension factories exported by the agent assembly, asked for their extension
      var container = new CompositionContainer(new AssemblyCatalog(typeof(LogActivity).Assembly));
      var invoker = new WorkflowInvoker(new LogActivity
      {
        LoggerName = "Workflow.Order", Message = "order 42 accepted",
        LogLevel = new InArgument<global::ProjectBase.Tools.Logging.Wrapper.LogLevel>(global::ProjectBase.Tools.Logging.Wrapper.LogLevel.Warn)
      });
      // Each exported factory is asked for its extension with null, and every extension it returns
      // is added.
      foreach (var factory in container.GetExportedValues<IWorkflowExtensionFactory>()) invoker.Extensions.Add(factory.GetExtension(null));
      // The MemoryAppender goes on the root of the log4net repository of LoggerHelper's assembly,
      // and the repository is flagged as configured before the activity logs.
      var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository(typeof(global::ProjectBase.Logging.LoggerHelper).Assembly);
      var appender = new log4net.Appender.MemoryAppender();
      hierarchy.Root.AddAppender(appender);
      hierarchy.Configured = true;
      // The appender is removed in finally whether or not the assertions pass, so it stops
      // collecting events of later tests that share this repository.
      try
      {
        invoker.Invoke();
        var logged = appender.GetEvents().Single(e => e.LoggerName == "Workflow.Order");
        Assert.Equal("WARN order 42 accepted", logged.Level.Name + " " + logged.RenderedMessage);
      }
      finally { hierarchy.Root.RemoveAppender(appender); }
    }

    [Fact]
    public void NoExecutionActivityNeverRunsItsBody()
    {
      var seen = new List<object>();
      // The empty list shows that Body was never scheduled, while Invoke itself still completes
      // without error.
      WorkflowInvoker.Invoke(new NoExecutionActivity { Body = new Record { Seen = seen, Value = new InArgument<object>(ctx => "ran") } });
      Assert.Empty(seen);
    }
  }
}
