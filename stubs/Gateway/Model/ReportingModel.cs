// Stand-in for the gateway's reporting service DTOs (Gateway.ReportingService.Model), from their callers.
using System.Collections.Generic;
using ServiceStack;

namespace Gateway.ReportingService.Model
{
    [Route("/report", "POST")]
    public class ReportingInfo : IReturn<ReportingInfoResponse>
    {
        public string AgentName { get; set; }
        // ReportActivity sets a ProjectBase.Configuration.Dictionary here; it travels as a JSON map.
        public IDictionary<string, string> Info { get; set; }
    }

    public class ReportingInfoResponse
    {
    }
}
