/*
 * Resume receive bound to the resume-service contract. Unlike the Reception variant it sets no
 * operation name, so its creator must supply OperationName.
 */
using System.ServiceModel;
using System.ServiceModel.Activities;
using System.ServiceModel.Dispatcher;
using Workflow.Common.Activities.Reception;

namespace Workflow.Common.Activities.Listening
{
    public class ResumeActivity<T> : ResumeActivityBase<T>
    {
        public ResumeActivity()
        {
            ServiceContract = "{http://www.vendor.example/XMLSchema/Worflow}IWorkflowResumeService";
        }
    }

    public class ResumeActivity : ResumeActivity<object>
    {
    }
}
