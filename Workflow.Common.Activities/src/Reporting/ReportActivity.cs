using System;
using System.Activities;
using System.Collections.Generic;
using ProjectBase.Configuration;
using Gateway.ReportingService.Model;

namespace Workflow.Common.Activities.Reporting
{
    public sealed class ReportActivity : CodeActivity
    {
        /// <summary>
        /// Specifies the name of the agent to send the report to.
        /// </summary>
        public InArgument<string> AgentName { get; set; }

        /// <summary>
        /// Specifies the information to send to the reporting service. It should be an instance of ProjectBase.Configuration.Dictionary.
        /// </summary>
        [RequiredArgument]
        public InArgument<ProjectBase.Configuration.Dictionary> Info { get; set; }

        /// <summary>
        /// Specifies the base Uri for the agent WCF service. If the property is not specified, the activity will use the information
        /// obtained from <see cref="IGatewayService.GatewayUri"/>.
        /// </summary>
        public InArgument<string> Uri { get; set; }

        protected override void Execute( CodeActivityContext context )
        {
            var agentName = context.GetValue( AgentName );
            ProjectBase.Configuration.Dictionary info = context.GetValue( Info );

            var message = new ReportingInfo
                          {
                              AgentName = agentName,
                              Info = info
                          };

            var gatewayService = context.GetExtension<IGatewayService>();
            if ( gatewayService == null ) {
                throw new InvalidOperationException( "Could not retrieve gateway service." );
            }

            var baseUri = context.GetValue( Uri );
            if ( baseUri == null ) {
                baseUri = gatewayService.GatewayUri.ToString();
            }

            using ( var proxy = gatewayService.CreateGatewayClient( baseUri ) ) {
                proxy.Post<ReportingInfoResponse, ReportingInfo>( message );
            }
        }

        protected override void CacheMetadata( CodeActivityMetadata metadata )
        {
            metadata.RequireExtension<IGatewayService>();

            base.CacheMetadata( metadata );
        }
    }
}
