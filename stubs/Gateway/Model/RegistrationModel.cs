// Stand-in for the gateway's registration service DTOs (Gateway.RegistrationService.Model), from their callers.
using System;
using ServiceStack;

namespace Gateway.RegistrationService.Model
{
    [Route("/agents", "POST")]
    public class RegisterAgentRequest : IReturn<RegisterAgentResponse>
    {
        public string Name { get; set; }
        public string RootUrl { get; set; }
        public string Version { get; set; }
    }

    public class RegisterAgentResponse
    {
        public Guid Id { get; set; }
    }

    [Route("/agents/{Id}", "POST")]
    public class UpdateAgentRequest : IReturn<UpdateAgentResponse>
    {
        public Guid Id { get; set; }
        public bool IsUp { get; set; }
    }

    public class UpdateAgentResponse
    {
    }

    public class DeleteAgentResponse
    {
    }
}
