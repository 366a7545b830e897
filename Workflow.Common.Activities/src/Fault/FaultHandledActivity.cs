/*
 * Runs its Body, if one is set, with a fault callback that passes any exception propagated from
 * the body to the IFaultService workflow extension. If the service reports the exception as
 * handled, the fault is marked handled and the workflow carries on. Otherwise the callback only
 * logs the exception with the workflow and activity instance ids, and the fault keeps propagating
 * to the parent activities.
 */
using System;
using System.Activities;
using System.ComponentModel;

namespace Workflow.Common.Activities.Fault
{
  public class FaultHandledActivity : System.Activities.NativeActivity
  {
    private static readonly ProjectBase.Tools.Logging.Wrapper.ILogger Logger = ProjectBase.Logging.LoggerHelper.LoggerFactory.GetLogger(typeof(FaultHandledActivity));

    [DefaultValue(null)]
    public Activity Body { get; set; }

    protected override void Execute(NativeActivityContext context)
    {
      if (this.Body != null)
      {
        context.ScheduleActivity(this.Body, new FaultCallback(this.MyFaultCallback));
      }
    }

    public void MyFaultCallback(NativeActivityFaultContext faultContext, Exception propagatedException, ActivityInstance propagatedFrom)
    {
      var faultService = faultContext.GetExtension<IFaultService>();
      var handled = faultService.HandleException(propagatedException, propagatedFrom, faultContext);
      if (handled)
      {
        faultContext.HandleFault();
        return;
      }

      Logger.LogErrorFormat("Unhandled exception for workflow id '{0}' in activity id '{1}' '{2}' {3}", faultContext.WorkflowInstanceId, faultContext.ActivityInstanceId, propagatedFrom.Activity.DisplayName, propagatedException);
    }
  }
}
