using System.Collections.Generic;
using System.IO;
using Workflow.Common.Activities.Hosting;

namespace Workflow.Hosting
{
   /// <summary>
   /// Searches in directory for folder containing an xamlx file
   /// </summary>
   public sealed class DirectoryWorkflowAgentDiscoverer : IWorkflowAgentDiscoverer
   {
      private readonly string _directoryPath;

      public DirectoryWorkflowAgentDiscoverer(string directoryPath)
      {
         if (directoryPath == null)
         {
            throw new System.ArgumentNullException("directoryPath");
         }
         _directoryPath = directoryPath;
      }

      public IEnumerable<WorkflowPack> GetWorkflowPacks(bool generateMissingWorkflowIdentity)
      {
         var directory = new DirectoryInfo(_directoryPath);
         if (directory.Exists)
         {
            var subDirsWithXamlx = directory.GetFiles("*.xamlx", SearchOption.AllDirectories);
            foreach (var fileInfo in subDirsWithXamlx)
            {
               yield return WorkflowPack.Create(fileInfo, generateMissingWorkflowIdentity);
            }
         }
      }
   }

   /// <summary>
   /// Gives the list of the agents targetable by the workflow agent manager
   /// </summary>
   public interface IWorkflowAgentDiscoverer
   {
      IEnumerable<WorkflowPack> GetWorkflowPacks(bool generateMissingWorkflowIdentity);
   }
}
