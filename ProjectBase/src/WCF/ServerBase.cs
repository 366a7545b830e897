/*
 * Wraps one ServiceHost supplied by a derived class and drives its open, close and dispose
 * lifecycle, logging through a logger that is required. A subclass must call SetHost once, with a
 * host still in the Created state, before Start or BaseAddresses will work. Start opens the host
 * once and Stop closes it, or aborts it once it has faulted. Dispose stops the host and logs
 * communication errors instead of throwing them. Host faults are logged and then passed on to
 * subscribers through the Faulted event.
 */
using System;
using System.ServiceModel;
using ProjectBase.Tools.Logging;

namespace ProjectBase.WCF
{
    /// <summary>
    /// This class is a base class for WCF servers
    /// </summary>
    public abstract class ServerBase: IDisposable
    {      
        /// <summary>
        /// Assigned only by SetHost, and never replaced once set.
        /// </summary>
        ServiceHost _host;
        readonly Logger _logger;
        /// <summary>
        /// Records whether Start succeeded, apart from the host's state; after a host fault it
        /// stays true until Stop runs.
        /// </summary>
        bool _started;
        
        /// <summary>
        /// ServerBase Contructor
        /// Note: to start a server, inherits classes need to set the host by calling SetHost
        /// </summary>
        /// <param name="logger">Must not be null</param>
        protected ServerBase(Logger logger)
        {            
            if (Object.ReferenceEquals(logger, null))
            {
                throw new ArgumentNullException("logger");
            }

            _logger = logger;
        }

        /// <summary>
        /// Exposes the ServiceHost
        /// </summary>
        protected ServiceHost Host
        {
            get { return _host; }
        }

        /// <summary>
        /// Raised when the ServiceHost faults
        /// </summary>
        public event EventHandler Faulted;

        /// <summary>
        /// Determines if the server has been started
        /// </summary>
        public bool IsStarted
        {
            get
            {   
                // Reads the live host state, so it turns false after a fault or close even while
                // _started is still true.
                return _host != null && _host.State == CommunicationState.Opened;
            }
        }

        /// <summary>
        /// Base addresses of the server
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Uri> BaseAddresses
        {
            get
            {
                CheckHostIsSet();
                return _host.BaseAddresses;
            }
        }

        /// <summary>
        /// Logger fo the server
        /// </summary>
        protected Logger Logger
        {
            get
            {
                return _logger;
            }
        }
        /// <summary>
        /// Starts the server
        /// </summary>
        public virtual void Start()
        {
            CheckHostIsSet();

            // A second Start without a Stop in between throws. _started is set only after Open
            // returns, so a failed Open leaves the server not started.
            if (_started)
            {
                string message = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Server has already been started");
                throw new InvalidOperationException(message);
            }            
                
            _host.Open();
            _started = true;
        }


        /// <summary>
        /// Stops the server at the next call opportunity
        /// </summary>
        public virtual void Stop()
        {
            // Stop does nothing to the host when none is set, Start never ran, or the host is
            // already closed; a faulted host, which cannot close, is aborted. It always clears
            // _started, so repeated calls are allowed.
            if (_host != null && _started  && _host.State != CommunicationState.Closed )
            {
                if (_host.State == CommunicationState.Faulted)
                    _host.Abort();
                else
                    _host.Close();
            }

            _started = false;
        }

        /// <summary>
        /// Disposes the server
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is done.
            if (disposing)
            {
                // Only CommunicationException and its subtypes are caught and logged; any other
                // exception from Stop escapes Dispose.
                try
                {
                    Stop();
                }
                catch (CommunicationException ex)
                {
                    string message = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Could not stop the server when disposing: {0}", ex);
                    _logger.LogError(message);
                }
            }
        }

        protected void SetHost(ServiceHost host)
        {
            // The already-set check runs first, so a second call throws InvalidOperationException
            // even when host is null.
            if (_host != null)
                throw new InvalidOperationException("The host has already been set.");

            if (host == null)
            {
                throw new ArgumentNullException("host");
            }
            
            if (host.State != CommunicationState.Created)
            {
                string message = string.Format(System.Globalization.CultureInfo.InvariantCulture, "The state of the provided host is not valid: '{0}'. Should be '{1}'",host.State, CommunicationState.Created);
                throw new ArgumentException(message, "host");
            }

            _host = host;
            // The handler is attached once, together with the host, because SetHost cannot run
            // twice.
            _host.Faulted += new EventHandler(host_Faulted);
        }

        private void host_Faulted(object sender, EventArgs e)
        {
            string message = string.Format(System.Globalization.CultureInfo.InvariantCulture, "SeviceHost faulted");
            _logger.LogError(message);

            // The check means a fault with no subscribers is only logged.
            if (Faulted != null)
            {
                Faulted(this, EventArgs.Empty);
            }

        }

        private void CheckHostIsSet()
        {
            if (_host == null)
                throw new InvalidOperationException("The host has not been set. The method SetHost must be called first.");
        }

    }
}
