/*
 * Builds an extension from a configuration and returns it as a plain object, so callers must cast
 * the result before using it.
 */
namespace Workflow.Common.Activities.Interfaces
{
    using ProjectBase.Configuration;

    public interface IWorkflowExtensionFactory
    {
        object GetExtension(GenericConfiguration configuration);
    }
}
