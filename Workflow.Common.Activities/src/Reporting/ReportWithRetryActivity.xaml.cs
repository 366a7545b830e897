namespace Workflow.Common.Activities.Reporting
{
    public partial class ReportWithRetryActivity
    {
    }
}
