/*
 * Wraps a delegate as a notification sender: each WorkflowEnvironment passed to SendNotification
 * goes straight to the callback given at construction, which the agent manager sets to its gateway
 * registration method.
 */
using ProjectBase.Notification;

namespace Workflow.Hosting
{
   internal class AsyncRegistrationSender : NotificationSender<WorkflowEnvironment,INotificationService>
   {
      public const string NotificationName = "Workflow.Hosting.RegistrationSender";

      private readonly System.Action<WorkflowEnvironment> _send;
      public AsyncRegistrationSender(INotificationService service, System.Action<WorkflowEnvironment> send)
         : base(service, NotificationName)
      {
         _send = send;
      }

      protected override void SendNotification(WorkflowEnvironment notification)
      {
         _send(notification);
      }
   }
}
