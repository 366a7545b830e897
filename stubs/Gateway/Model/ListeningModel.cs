// Stand-in for the gateway's listening service DTOs (Gateway.ListeningService.Model), from their callers.
using System.Collections.Generic;
using ServiceStack;

namespace Gateway.ListeningService.Model
{
    [Route("/events", "POST")]
    public class NewEvent : IReturn<NewEventResponse>
    {
        public string ListenerName { get; set; }
        public string WorkflowInstanceKey { get; set; }
        public IDictionary<string, string> Criteria { get; set; }
        public string CallbackUrl { get; set; }
        public string CallbackOperation { get; set; }
    }

    public class NewEventResponse
    {
    }
}
