/*
 * Reception receive fixed to the Cancel operation of the reception-service contract.
 */
namespace Workflow.Common.Activities.Reception
{
    public class CancelActivity<T> : ResumeActivityBase<T>
    {
        public CancelActivity()
        {
            OperationName = "Cancel";
            ServiceContract = "{http://www.vendor.example/XMLSchema/Worflow}IWorkflowReceptionService";
        }
    }
}
