/*
 * Base for request-reply receive activities. It waits for a ResumeRequest correlated to the
 * running instance, converts the request's OperationParameters through ConvertAction, stores the
 * result in Result, and answers with a newly constructed ResumeResponse. Subclasses set the
 * contract, operation, correlation query and instance-creation flag through the protected
 * properties; the runtime then builds the body lazily through CreateBody. The whole sequence runs
 * inside a TryCatchActivity that is given ExceptionAction.
 */
using System;
using System.Activities;
using System.Activities.Expressions;
using System.Activities.Statements;
using Workflow.Client;
using System.ServiceModel;
using System.ServiceModel.Activities;
using Workflow.Common.Activities.Fault;

namespace Workflow.Common.Activities.Reception
{
    public class ReceiveActivity<T> : Activity
    {
        /// <summary>
        /// The constructor is protected, so only subclasses, which fill in the protected settings,
        /// can be created.
        /// </summary>
        protected ReceiveActivity()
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

        protected string ServiceContractName
        {
            get;
            set;
        }

        protected string OperationName
        {
            get;
            set;
        }

        protected string Action
        {
            get;
            set;
        }

        protected QueryCorrelationInitializer CorrelationInitializers
        {
            get;
            set;
        }

        protected MessageQuerySet CorrelatesOn
        {
            get;
            set;
        }

        protected bool CanCreateInstance
        {
            get;
            set;
        }

        /// <summary>
        /// The incoming message is read with XmlSerializer as a ResumeRequest into the request
        /// variable. CorrelatesWith ties it to the CorrelationHandle argument, and CorrelatesOn
        /// supplies the query that extracts the key used to route the message.
        /// </summary>
        private Receive CreateReceive(Variable<ResumeRequest> request)
        {
            var receive = new Receive
            {
                OperationName = OperationName,
                ServiceContractName = ServiceContractName,
                CanCreateInstance = CanCreateInstance,
                Content = new ReceiveMessageContent
                {
                    DeclaredMessageType = typeof(ResumeRequest),
                    Message = new OutArgument<ResumeRequest>(ctx => request.Get(ctx))
                },
                SerializerOption = System.ServiceModel.Activities.SerializerOption.XmlSerializer,
                CorrelatesOn = CorrelatesOn,
                CorrelatesWith = new InArgument<CorrelationHandle>(ctx => CorrelationHandle.Get(ctx))
            };

            // Initializers and Action are added only when set; otherwise the Receive keeps its own
            // defaults.
            if (CorrelationInitializers != null)
            {
                receive.CorrelationInitializers.Add(CorrelationInitializers);
            }

            if (Action != null)
            {
                receive.Action = Action;
            }

            return receive;
        }



        private Activity CreateSequence()
        {

            var request = new Variable<ResumeRequest>();
            // Each run of the sequence starts with a fresh ResumeResponse, which is what the reply
            // sends back.
            var response = new Variable<ResumeResponse>(ctx => new ResumeResponse());
            var result = new Variable<T>();

            var sequence = new Sequence
            {
                Variables =
                {
                    request,
                    response,
                    result
                }
            };

            var rcv = CreateReceive(request);

            sequence.Activities.Add(rcv);
            // ConvertAction writes into the local result variable first. Result is assigned only
            // after conversion completes, so a conversion that throws leaves Result untouched.
            sequence.Activities.Add(new InvokeFunc<OperationParameters, T>
            {
                Func = ConvertAction,
                Argument = new InArgument<OperationParameters>(ctx => request.Get(ctx).OperationParameters),
                Result = new OutArgument<T>(ctx => result.Get(ctx))
            });

            sequence.Activities.Add(new Assign
            {
                To = new OutArgument<T>(ctx => Result.Get(ctx)),
                Value = new InArgument<T>(ctx => result.Get(ctx))
            });

            // PersistBeforeSend makes the workflow persist before the reply goes out. By the time
            // the caller sees the reply, the instance state, including Result, has been saved.
            sequence.Activities.Add(new SendReply
            {
                Request = rcv,
                Content = new SendMessageContent()
                {
                    Message = new InArgument<ResumeResponse>(ctx => response.Get(ctx))
                },
                PersistBeforeSend = true
            });

            return sequence;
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
