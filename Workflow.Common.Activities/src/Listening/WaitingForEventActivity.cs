/*
 * Waits for an external event. The generic activity registers the event with the gateway, runs an
 * optional AfterEventRegistrationAction, then waits for a correlated resume message and converts
 * its OperationParameters into Result. The non-generic activity wraps the generic one for
 * Dictionary results and supplies the conversion through ConvertToDictionaryActivity. Both build
 * their bodies lazily through CreateBody and run them inside a TryCatchActivity that is given
 * ExceptionAction. Both forward their own arguments to inner activities through lambdas that read
 * them at run time.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.ServiceModel.Activities;
using Workflow.Client;
using Workflow.Common.Activities.Fault;
using ProjectBase.Configuration;

namespace Workflow.Common.Activities.Listening
{
    public class WaitingForEventActivity : Activity
    {
        public WaitingForEventActivity()
        {
            // Assigning the method group, not its result, delays building the body until the
            // runtime asks for it. As a result, the body captures property values set after
            // construction, such as those from an object initializer.
            Implementation = CreateBody;
        }

        /// <summary>
        /// Sealing the override stops subclasses from replacing the body built by CreateBody.
        /// </summary>
        protected sealed override Func<Activity> Implementation
        {
            get { return base.Implementation; }
            set { base.Implementation = value; }
        }
     
        public OutArgument<Dictionary> Result
        {
            get;
            set;
        }

        public InArgument<CorrelationHandle> CorrelationHandle
        {
            get;
            set;
        }

        public ActivityAction<Exception> ExceptionAction
        {
            get;
            set;
        }
        
        public InArgument<Dictionary> Criteria
        {
            get;
            set;
        }

        public InArgument<string> ListenerName
        {
            get;
            set;
        }

        public InArgument<string> WorkflowInstanceKey
        {
            get;
            set;
        }


        /// <summary>
        /// This is a plain string rather than an argument: it is read when the body is built and
        /// passed on as the resume operation name.
        /// </summary>
        public string OperationName { get; set; }


        private Activity CreateSequence()
        {
            // arg and res are the delegate's parameter and result slots. The ActivityFunc passes
            // its OperationParameters input in through arg, and whatever the handler writes to res
            // becomes the func's result.
            var arg = new DelegateInArgument<OperationParameters>("Argument");
            var res = new DelegateOutArgument<Dictionary>("Result");

            return new Sequence
            {
                Activities =
                {
                    new WaitingForEventActivity<Dictionary>
                    {
                        Criteria = new InArgument<Dictionary>(ctx => Criteria.Get(ctx)),
                        ListenerName = new InArgument<string>(ctx => ListenerName.Get(ctx)),
                        WorkflowInstanceKey = new InArgument<string>(ctx => WorkflowInstanceKey.Get(ctx)),
                        CorrelationHandle = new InArgument<CorrelationHandle>(ctx => CorrelationHandle.Get(ctx)),
                        Result = new OutArgument<Dictionary>(ctx => Result.Get(ctx)),
                        ConvertAction = new ActivityFunc<OperationParameters, Dictionary>
                        {
                            Handler = new ConvertToDictionaryActivity
                            {
                                Dictionary = new OutArgument<Dictionary>(ctx => res.Get(ctx)),
                                OperationParameters = new InArgument<OperationParameters>(ctx => arg.Get(ctx))
                            },
                            Result = res,
                            Argument = arg
                        },
                        OperationName = OperationName
                    }

                }
            };
        }

        private Activity CreateBody()
        {
            return new TryCatchActivity
            {
                Try = CreateSequence(),
                ExceptionAction = ExceptionAction
            };
        }

    }

    public class WaitingForEventActivity<T> : Activity
    {
        public WaitingForEventActivity()
        {
            Implementation = CreateBody;
        }

        protected sealed override Func<Activity> Implementation
        {
            get { return base.Implementation; }
            set { base.Implementation = value; }
        }

        public ActivityFunc<OperationParameters, T> ConvertAction
        {
            get;
            set;
        }

        public OutArgument<T> Result
        {
            get;
            set;
        }

        public InArgument<CorrelationHandle> CorrelationHandle
        {
            get;
            set;
        }

        public ActivityAction<Exception> ExceptionAction
        {
            get;
            set;
        }

        public InArgument<Dictionary> Criteria
        {
            get;
            set;
        }

        public InArgument<string> ListenerName
        {
            get;
            set;
        }

        public InArgument<string> WorkflowInstanceKey
        {
            get;
            set;
        }

        public ActivityAction AfterEventRegistrationAction
        {
            get;
            set;
        }

        public string OperationName { get; set; }
         

        private Activity CreateSequence()
        {
            // The variable's default reads OperationName when the sequence starts. The resume
            // receive below is given the same name, so the callback operation registered with the
            // gateway matches the operation being listened for.
            Variable<string> operation = new Variable<string>(ctx => OperationName);
         
            // The steps run in order: registration, then the optional after-registration action,
            // then the wait for the resume message. If registration throws, the receive is never
            // reached.
            return new Sequence
            {
                Variables = { operation },
                Activities =
                {
                    new RegisterEventActivity
                    {
                        Criteria = new InArgument<Dictionary>(ctx => Criteria.Get(ctx)),
                        ListenerName = new InArgument<string>(ctx => ListenerName.Get(ctx)),
                        WorkflowInstanceKey = new InArgument<string>(ctx => WorkflowInstanceKey.Get(ctx)),
                        OperationName = new InArgument<string>(ctx => operation.Get(ctx)) 
                    },
                    new InvokeAction
                    {
                        Action = AfterEventRegistrationAction
                    },
                    new ResumeActivity<T>
                    {
                        Result = new OutArgument<T>(ctx => Result.Get(ctx)),
                        ConvertAction = ConvertAction,
                        CorrelationHandle = new InArgument<CorrelationHandle>(ctx => CorrelationHandle.Get(ctx)),
                        OperationName = OperationName
                    }

                }
            };
        }

        private Activity CreateBody()
        {
            return new TryCatchActivity
            {
                Try = CreateSequence(),
                ExceptionAction = ExceptionAction
            };
        }
    }
}
