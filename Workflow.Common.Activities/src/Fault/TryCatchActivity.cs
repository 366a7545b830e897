/*
 * Builds a TryCatch statement that runs Try and catches every Exception, handing it to
 * ExceptionHandlingActivity together with ExceptionAction. The constructor assigns CreateBody to
 * Implementation, so the tree is created when the runtime asks for the implementation, and Try and
 * ExceptionAction are read at that moment rather than at construction.
 */
using System;
using System.Activities;
using System.Activities.Statements;

namespace Workflow.Common.Activities.Fault
{
  /// <summary>
  /// A basic activity that implements the try catch logic.
  /// </summary>
  public class TryCatchActivity : Activity
  {
    public Activity Try { get; set; }

    public ActivityAction<Exception> ExceptionAction { get; set; }

    public TryCatchActivity()
    {
      Implementation = CreateBody;
    }

    /// <summary>
    /// Sealing the override keeps subclasses from replacing the implementation built by CreateBody.
    /// </summary>
    protected sealed override Func<Activity> Implementation
    {
      get
      {
        return base.Implementation;
      }
      set
      {
        base.Implementation = value;
      }
    }

    private Activity CreateBody()
    {
      // The same DelegateInArgument serves as the catch action's argument and as the handler's
      // Exception input, and this shared argument is what carries the caught exception into the
      // handler.
      var ex = new DelegateInArgument<Exception>();

      return new TryCatch()
        {
          Try = this.Try,
          Catches =
                  {
                    new Catch<Exception>()
                      {
                        Action = new ActivityAction<Exception>()
                                   {
                                     Argument = ex,
                                     Handler = new ExceptionHandlingActivity()
                                                 {
                                                   Exception = ex,
                                                   ExceptionAction = this.ExceptionAction
                                                 }
                                   }
                      }
                  }
        };
    }
  }
}
