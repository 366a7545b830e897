/*
 * Contract for handling an exception thrown while an activity runs; it gets the faulting activity
 * instance and its fault context, and returns a boolean.
 */
namespace Workflow.Common.Activities.Fault
{
    using System;
    using System.Activities;

    public interface IFaultService
    {
        bool HandleException(Exception ex, ActivityInstance activityInstance, NativeActivityFaultContext faultContext);
    }
}
