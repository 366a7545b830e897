/*
 * Compiles the C# text expressions of an activity tree and attaches the compiled root to the
 * activity, so its expressions are evaluated through generated code. The generated type is named
 * after the activity's runtime type. For example, My.Flows.Order yields the root
 * Order_CompiledExpressionRoot in namespace My.Flows. If compilation fails, every compiler message
 * is appended, indexed and without separators, into the text of a single Exception.
 */
using System;
using System.Activities;
using System.Activities.Expressions;
using System.Activities.XamlIntegration;
using System.Linq;
using System.Text;

namespace Workflow.Common.Activities.Helpers
{

  public class CompileHelper
  {
    public static void CompileExpressions(Activity activity)
    {
      var className = activity.GetType().ToString();
      var rootName = className.Split('.').Last() + "_CompiledExpressionRoot";
      var nameSpace = string.Join(".", className.Split('.').Reverse().Skip(1).Reverse());

      var settings = new TextExpressionCompilerSettings
      {
        Activity = activity,
        Language = "C#",
        ActivityName = rootName,
        ActivityNamespace = nameSpace,
        RootNamespace = "CSharpExpression",
        GenerateAsPartialClass = false,
        AlwaysGenerateSource = true,
        ForImplementation = false
      };

      var results = new TextExpressionCompiler(settings).Compile();
      if (results.HasErrors)
      {
        var messages = new StringBuilder();
        messages.AppendFormat("Compilation of activity '{0}' failed:", className);
        for (var i = 0; i < results.CompilerMessages.Count; i++)
        {
          messages.AppendFormat("CompilerMessages[{0}]: {1}", i, results.CompilerMessages[i].Message);
        }

        throw new Exception(messages.ToString());
      }

      // The generated root type is constructed with the activity itself and registered on it
      // through CompiledExpressionInvoker.
      var compiledExpressionRoot = Activator.CreateInstance(results.ResultType, activity) as ICompiledExpressionRoot;
      CompiledExpressionInvoker.SetCompiledExpressionRoot(activity, compiledExpressionRoot);
    }
  }
}
