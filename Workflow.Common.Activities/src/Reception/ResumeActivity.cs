/*
 * Reception receive fixed to the Resume operation of the reception-service contract; the
 * non-generic form yields object.
 */
using System.ServiceModel;
using System.ServiceModel.Activities;
using System.ServiceModel.Dispatcher;

namespace Workflow.Common.Activities.Reception
{
    public class ResumeActivity<T> : ResumeActivityBase<T>
    {
        public ResumeActivity()
        {
            OperationName = "Resume";
            ServiceContract = "{http://www.vendor.example/XMLSchema/Worflow}IWorkflowReceptionService";
        }
    }

    public class ResumeActivity : ResumeActivity<object>
    {
    }
}
