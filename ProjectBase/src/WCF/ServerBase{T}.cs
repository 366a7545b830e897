using System;
using System.Linq;
using System.ServiceProcess;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ComponentModel;
using ProjectBase.Tools.Logging;
using System.ServiceModel.Description;
using System.Web.Hosting;
using System.Management;

namespace ProjectBase.WCF
{
    public class ServerBase<T> : ServerBase
        where T : class
    {
        /// <summary>
        /// The service instance
        /// </summary>
        private T _service;

        /// <summary>
        /// The base addresses
        /// </summary>
        private readonly Uri[] _baseAddresses;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerBase{T}"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="serviceInstance">The service instance.</param>
        /// <param name="baseAddresses">The base addresses.</param>
        /// <exception cref="ArgumentNullException">Will be thrown when <code>serviceInstance</code> is null.</exception>
        public ServerBase(Logger logger, T serviceInstance, params Uri[] baseAddresses) : base(logger)
        {
            if (serviceInstance == null) throw new ArgumentNullException("serviceInstance");
            this._service = serviceInstance;
            this._baseAddresses = baseAddresses;

            var host = _baseAddresses != null ? new ServiceHost(_service, _baseAddresses) : new ServiceHost(_service);
            if (host.Description.Endpoints.Count == 0)
            {
                // Mono's ServiceHostBase has no AddDefaultEndpoints: add its endpoints (BasicHttp for
                // http, NetTcp for net.tcp) here.
                foreach (var contract in typeof(T).GetInterfaces().Where(i => Attribute.IsDefined(i, typeof(ServiceContractAttribute))))
                {
                    foreach (var address in host.BaseAddresses)
                    {
                        var binding = address.Scheme == Uri.UriSchemeNetTcp ? (Binding)new NetTcpBinding() : new BasicHttpBinding();
                        host.AddServiceEndpoint(contract, binding, address);
                    }
                }
            }

            if (_service != null)
            {
                ServiceBehaviorAttribute b = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
                b.InstanceContextMode = InstanceContextMode.Single;
            }
            base.SetHost(host);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerBase{T}"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="serviceInstance">The service instance.</param>
        public ServerBase(Logger logger, T serviceInstance)
            : this(logger, serviceInstance, null)
        {
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            var disposable = _service as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            this._service = null;
        }

        #region Properties
        /// <summary>
        /// The service instance.
        /// </summary>
        public T Service
        {
            get { return _service; }
        }
        #endregion
    }
}
