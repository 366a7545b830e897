/*
 * Sends a caught exception to an optional handler. When ExceptionAction and its Handler are both
 * set, the handler is invoked with the Exception argument. Otherwise that exception is thrown
 * again, so it keeps propagating to the enclosing activity.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.ServiceModel;

namespace Workflow.Common.Activities.Fault
{
    public sealed class ExceptionHandlingActivity : Activity
    {
        public ActivityAction<Exception> ExceptionAction { get; set; }
        public InArgument<Exception> Exception { get; set; }

        public ExceptionHandlingActivity() {

            Implementation = () => new Sequence()
         {
             Activities =
             {
                 new If()
                 {
                     // Checking Handler as well as ExceptionAction means an action object with no
                     // body counts as no handler and leads to the rethrow.
                     Condition = new InArgument<bool>(context => ( ExceptionAction!= null) && (ExceptionAction.Handler != null)),
                     Then = new InvokeAction<Exception>
                                {
                                    Argument = new InArgument<Exception>(context => Exception.Get(context)),
                                    Action = ExceptionAction,
                                },
                     Else = new Throw()
                            {
                                Exception = new InArgument<Exception>(context => Exception.Get(context))
                            }
                 }
             }
         };
        }

       
    }
}
