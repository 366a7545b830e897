/*
 * Drives the retry activities with helper activities that fail or succeed by attempt number and
 * write into a list. Each test then compares the exact sequence of attempts and handler calls with
 * the Success and AttemptCount outputs. The report-with-retry tests pair FailingGateway, which
 * throws queued exceptions from the first client creations, with ReportLog, which captures the
 * activity's log4net lines about reporting. Elapsed-time checks confirm the delays between
 * attempts. The last test writes a xamlx with C# expressions to a temp file, loads it through
 * WorkflowAgent, runs its body and reads the result from Capture's static list.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using ProjectBase.Configuration;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using ProjectBase.Logging;
using Tests.Hosting;
using Workflow.Common.Activities;
using Workflow.Common.Activities.Hosting;
using Workflow.Common.Activities.Logging;
using Workflow.Common.Activities.Reporting;
using Workflow.Common.Activities.Statements;
using Xunit;

namespace Tests.Activities
{
  /// <summary>Collects what the xamlx of <see cref="XamlActivitiesTests"/> computes.</summary>
  public sealed class Capture : CodeActivity
  {
    /// <summary>
    /// Static so that the instance built from XAML can report back to the test. Entries accumulate
    /// across runs in one process, and every access takes the list's lock.
    /// </summary>
    public static readonly List<string> Values = new List<string>();
    public InArgument<string> Text { get; set; }
    protected override void Execute(CodeActivityContext context) { lock (Values) Values.Add(Text.Get(context)); }
  }

  /// <summary>The XAML activities of Workflow.Common.Activities (retry loops, report with retry) and a xamlx with C# expressions.</summary>
  public class XamlActivitiesTests
  {
    /// <summary>
    /// Logs "attempt n/of" and throws while n is below FailUntil. With FailUntil 3, attempts 1 and
    /// 2 throw and attempt 3 completes.
    /// </summary>
    internal sealed class Attempt : CodeActivity
    {
      public List<string> Log { get; set; }
      public int FailUntil { get; set; }
      public InArgument<int> Number { get; set; }
      public InArgument<int> Of { get; set; }

      protected override void Execute(CodeActivityContext context)
      {
        var number = Number.Get(context);
        Log.Add("attempt " + number + "/" + Of.Get(context));
        if (number < FailUntil) throw new InvalidOperationException("failure " + number);
      }
    }

    /// <summary>
    /// Logs the message of the exception it is handed, so the log shows which failure each handler
    /// call saw.
    /// </summary>
    internal sealed class Handler : CodeActivity
    {
      public List<string> Log { get; set; }
      public InArgument<Exception> Exception { get; set; }
      protected override void Execute(CodeActivityContext context) { Log.Add("handled " + Exception.Get(context).Message); }
    }

    /// <summary>
    /// Returns true once Number reaches From. With From 2, call 1 gives false and call 2 gives
    /// true.
    /// </summary>
    internal sealed class Succeeds : CodeActivity<bool>
    {
      public List<string> Log { get; set; }
      public int From { get; set; }
      public InArgument<int> Number { get; set; }

      protected override bool Execute(CodeActivityContext context)
      {
        Log.Add("call " + Number.Get(context));
        return Number.Get(context) >= From;
      }
    }

    // The log lines about reporting that reach log4net through the factory LoggingExtensionFactory exports.
    private sealed class ReportLog : IDisposable
    {
      /// <summary>
      /// This is the repository that LoggerHelper's assembly logs into, so lines from the logging
      /// extension arrive here.
      /// </summary>
      private readonly Hierarchy _hierarchy = (Hierarchy)LogManager.GetRepository(typeof(LoggerHelper).Assembly);
      private readonly MemoryAppender _appender = new MemoryAppender();

      public ReportLog()
      {
        _hierarchy.Root.AddAppender(_appender);
        // Root level All lets the INFO lines through, whatever level the root had before.
        _hierarchy.Root.Level = log4net.Core.Level.All;
        _hierarchy.Configured = true;
      }

      public List<string> Lines
      {
        // Formats each captured event as level name, a space and the rendered message. Only lines
        // mentioning "to report" or "reported (" are kept, and events logged before this appender
        // was attached are absent.
        get { return _appender.GetEvents().Select(e => e.Level.Name + " " + e.RenderedMessage).Where(l => l.Contains("to report") || l.Contains("reported (")).ToList(); }
      }

      /// <summary>
      /// Only the appender is detached. The root level and the Configured flag stay as set.
      /// </summary>
      public void Dispose() { _hierarchy.Root.RemoveAppender(_appender); }
    }

    // The gateway service whose first clients fail with the given exceptions.
    private sealed class FailingGateway : IGatewayService
    {
      private readonly GatewayService _gateway;
      private readonly Queue<Exception> _failures;

      public FailingGateway(Uri uri, params Exception[] failures)
      {
        _gateway = new GatewayService(uri);
        _failures = new Queue<Exception>(failures);
      }

      public Uri GatewayUri { get { return _gateway.GatewayUri; } }
      public IGatewayClient CreateGatewayClient() { return CreateGatewayClient(GatewayUri.ToString()); }

      /// <summary>
      /// While failures remain, each call throws the next queued exception and creates nothing.
      /// After that, every call goes to the real GatewayService. The parameterless overload goes
      /// through here, so both overloads consume failures.
      /// </summary>
      public IGatewayClient CreateGatewayClient(string uri)
      {
        if (_failures.Count > 0) throw _failures.Dequeue();
        return _gateway.CreateGatewayClient(uri);
      }
    }

    /// <summary>
    /// The action receives the attempt number and maxAttempts through the two DelegateInArguments,
    /// and the handler receives the exception of each failed attempt. Attempts are 30 ms apart.
    /// </summary>
    private static DoWhileException Retry(List<string> log, int failUntil, int maxAttempts)
    {
      var number = new DelegateInArgument<int>();
      var of = new DelegateInArgument<int>();
      var exception = new DelegateInArgument<Exception>();
      return new DoWhileException
      {
        MaxAttemptCount = maxAttempts,
        DelayBetweenAttempt = TimeSpan.FromMilliseconds(30),
        ExecuteAction = new ActivityAction<int, int> { Argument1 = number, Argument2 = of, Handler = new Attempt { Log = log, FailUntil = failUntil, Number = number, Of = of } },
        ExceptionHandler = new ActivityAction<Exception> { Argument = exception, Handler = new Handler { Log = log, Exception = exception } }
      };
    }

    [Fact]
    public void DoWhileExceptionRetriesItsActionWhileItThrows()
    {
      var log = new List<string>();
      var watch = Stopwatch.StartNew();

      // failUntil 3 with maxAttempts 5: attempts 1 and 2 throw and are each handled, attempt 3
      // succeeds, and no handler call follows the success.
      var outputs = WorkflowInvoker.Invoke(Retry(log, 3, 5));

      Assert.Equal(new[] { "attempt 1/5", "handled failure 1", "attempt 2/5", "handled failure 2", "attempt 3/5" }, log);
      Assert.Equal(true, outputs["Success"]);
      Assert.Equal(3, outputs["AttemptCount"]);
      // Two pauses of 30 ms separate the three attempts, so at least 60 ms must pass.
      Assert.True(watch.ElapsedMilliseconds >= 60, "two delays between attempts");
    }

    [Fact]
    public void DoWhileExceptionGivesUpAfterMaxAttemptCount()
    {
      var log = new List<string>();
      // failUntil 10 with maxAttempts 2: both attempts throw and the handler runs after each,
      // including the last. The loop then ends with Success false instead of an exception.
      var outputs = WorkflowInvoker.Invoke(Retry(log, 10, 2));
      Assert.Equal(new[] { "attempt 1/2", "handled failure 1", "attempt 2/2", "handled failure 2" }, log);
      Assert.Equal(false, outputs["Success"]);
      Assert.Equal(2, outputs["AttemptCount"]);
    }

    [Fact]
    public void DoUntilSuccessOrTimeoutCallsExecuteFuncUntilTrueOrAttemptsRunOut()
    {
      foreach (var from in new[] { 2, 9 })
      {
        var log = new List<string>();
        var number = new DelegateInArgument<int>();
        var result = new DelegateOutArgument<bool>();
        // Only Argument1 is bound, to the attempt number, and Result carries the return of
        // Succeeds back to the loop. PersistBetweenAttempt is set, and the run is still expected
        // to complete under WorkflowInvoker.
        var loop = new DoUntilSuccessOrTimeout
        {
          MaxAttemptCount = 3,
          DelayBetweenAttempt = TimeSpan.FromMilliseconds(10),
          PersistBetweenAttempt = true,
          ExecuteFunc = new ActivityFunc<int, int, bool> { Argument1 = number, Result = result, Handler = new Succeeds { Log = log, From = from, Number = number, Result = result } }
        };

        var outputs = WorkflowInvoker.Invoke(loop);

        // From 2 gives calls 1 and 2, Success true and AttemptCount 2. From 9 gives calls 1 to 3,
        // all false, Success false and AttemptCount 3.
        var calls = from == 2 ? 2 : 3;
        Assert.Equal(Enumerable.Range(1, calls).Select(i => "call " + i), log);
        Assert.Equal(from == 2, outputs["Success"]);
        Assert.Equal(calls, outputs["AttemptCount"]);
      }
    }

    /// <summary>
    /// Runs ReportWithRetryActivity with the given gateway and the logging extension as extensions.
    /// It passes the gateway's own address as Uri, a one-entry Info and 50 ms between attempts, and
    /// returns the out arguments.
    /// </summary>
    private static IDictionary<string, object> Report(IGatewayService gateway, int maxAttempts)
    {
      var invoker = new WorkflowInvoker(new ReportWithRetryActivity());
      invoker.Extensions.Add(gateway);
      invoker.Extensions.Add(new LoggingExtensionFactory().GetExtension(null));
      var info = new Dictionary();
      info.Add("level", "low");
      return invoker.Invoke(new Dictionary<string, object>
      {
        { "AgentName", "Stock" }, { "Info", info }, { "Uri", gateway.GatewayUri.ToString() },
        { "MaxAttemptCount", maxAttempts }, { "DelayBetweenAttempt", TimeSpan.FromMilliseconds(50) }
      });
    }

    [Fact]
    public void ReportWithRetryActivityRetriesAfterWebExceptionsAndLogsEachAttempt()
    {
      Uri uri;
      using (var gateway = Packs.Gateway(out uri))
      using (var log = new ReportLog())
      {
        var watch = Stopwatch.StartNew();

        // The first two client creations throw WebException, which the activity treats as expected
        // and retries. The third creation reaches the real gateway.
        Report(new FailingGateway(uri, new WebException("down"), new WebException("still down")), 3);

        // Three attempts have two 50 ms delays between them, hence at least 100 ms.
        Assert.True(watch.ElapsedMilliseconds >= 100, "two delays between attempts");
        Assert.Equal(new[]
        {
          "INFO Trying to report (1/3) to " + uri + "...", "INFO Got an expected exception while trying to report (down).",
          "INFO Trying to report (2/3) to " + uri + "...", "INFO Got an expected exception while trying to report (still down).",
          "INFO Trying to report (3/3) to " + uri + "...", "INFO Successfully reported (3/3) to " + uri + "."
        }, log.Lines);
        // The failed attempts posted nothing, so the gateway holds only the report from attempt 3.
        var report = Assert.Single(gateway.Reports);
        Assert.Equal("Stock", report.AgentName);
        Assert.Equal("low", report.Info["level"]);
      }
    }

    [Fact]
    public void ReportWithRetryActivityRethrowsAnUnexpectedException()
    {
      using (var log = new ReportLog())
      {
        // An InvalidOperationException is not retried: it leaves Invoke with its own type and
        // message. The address is never contacted, because the first client creation already
        // throws.
        var e = Assert.Throws<InvalidOperationException>(() => Report(new FailingGateway(new Uri("http://127.0.0.1:9/"), new InvalidOperationException("no client")), 3));
        Assert.Equal("no client", e.Message);
        // Two lines are logged, and the second is the ERROR line, which starts with the
        // exception's type and message.
        Assert.Equal(2, log.Lines.Count);
        Assert.StartsWith("ERROR Got an unexpected exception while trying to report: System.InvalidOperationException: no client", log.Lines[1]);
      }
    }

    /// <summary>
    /// Declares count with a default of 3 and assigns words through a C# expression that relies on
    /// the System.Linq import listed in TextExpression.Namespaces. Range(1, 3) gives w1-w2-w3, so
    /// Capture receives "W1-W2-W3 of 3". Doubled quotes are single quotes inside the verbatim
    /// string. The t prefix maps to Tests.Activities in assembly Tests, where Capture is declared.
    /// </summary>
    private const string Xamlx = @"<WorkflowService Name='Words' xmlns='http://schemas.microsoft.com/netfx/2009/xaml/servicemodel'
    xmlns:p='http://schemas.microsoft.com/netfx/2009/xaml/activities'
    xmlns:mca='clr-namespace:Microsoft.CSharp.Activities;assembly=System.Activities'
    xmlns:t='clr-namespace:Tests.Activities;assembly=Tests'
    xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>
  <p:Sequence>
    <p:TextExpression.Namespaces>
      <x:Array Type='x:String'><x:String>System.Linq</x:String></x:Array>
    </p:TextExpression.Namespaces>
    <p:Sequence.Variables>
      <p:Variable x:TypeArguments='x:Int32' Name='count'><p:Variable.Default><p:Literal x:TypeArguments='x:Int32' Value='3' /></p:Variable.Default></p:Variable>
      <p:Variable x:TypeArguments='x:String' Name='words' />
    </p:Sequence.Variables>
    <p:Assign>
      <p:Assign.To><p:OutArgument x:TypeArguments='x:String'><mca:CSharpReference x:TypeArguments='x:String'>words</mca:CSharpReference></p:OutArgument></p:Assign.To>
      <p:Assign.Value><p:InArgument x:TypeArguments='x:String'><mca:CSharpValue x:TypeArguments='x:String'>string.Join(""-"", Enumerable.Range(1, count).Select(i => ""w"" + i))</mca:CSharpValue></p:InArgument></p:Assign.Value>
    </p:Assign>
    <p:If Condition='True'>
      <p:If.Then>
        <t:Capture>
          <t:Capture.Text><p:InArgument x:TypeArguments='x:String'><mca:CSharpValue x:TypeArguments='x:String'>words.ToUpper() + "" of "" + count</mca:CSharpValue></p:InArgument></t:Capture.Text>
        </t:Capture>
      </p:If.Then>
    </p:If>
  </p:Sequence>
</WorkflowService>";

    [Fact]
    public void XamlxWithCSharpExpressionsIsLoadedCompiledAndRun()
    {
      // A fresh GUID in the file name keeps repeated runs from sharing a file, and the finally
      // block deletes it.
      var path = Path.Combine(Path.GetTempPath(), "words-" + Guid.NewGuid().ToString("N") + ".xamlx");
      File.WriteAllText(path, Xamlx);
      try
      {
        // Only the loaded service's Body, the Sequence, is run, without hosting the service.
        var service = WorkflowAgent.LoadWorkflowService(path);

        WorkflowInvoker.Invoke(service.Body);

        // Contains rather than equality, because Values is static and may hold entries from other
        // runs.
        lock (Capture.Values) Assert.Contains("W1-W2-W3 of 3", Capture.Values);
      }
      finally { File.Delete(path); }
    }
  }
}
