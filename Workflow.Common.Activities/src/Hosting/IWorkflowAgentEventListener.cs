/*
 * Callback contract that tells a listener which workflow agent has faulted.
 */
namespace Workflow.Common.Activities.Hosting
{
    public interface IWorkflowAgentEventListener
    {
        void WorkflowAgentFaulted(WorkflowAgent agent);
    }
}
