// Stand-in part of System.ServiceModel.Activities, written for this project: one HttpListener per port for the
// whole process. Mono cannot bind one port from listeners in two AppDomains, so the listener lives in the
// process's first AppDomain and every WorkflowServiceHost, whatever its AppDomain, registers its path there.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;

namespace System.ServiceModel.Activities
{
    // Called across AppDomains with plain data: answers one SOAP request for its host.
    internal sealed class SoapEndpoint : MarshalByRefObject
    {
        private readonly WorkflowServiceHost _host;

        public SoapEndpoint(WorkflowServiceHost host)
        {
            _host = host;
        }

        public byte[] Handle(string action, byte[] body, out int status)
        {
            return _host.Handle(action, body, out status);
        }

        public bool IsAlive()
        {
            return true;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    internal sealed class HttpFront : MarshalByRefObject
    {
        private readonly Dictionary<int, HttpListener> _listeners = new Dictionary<int, HttpListener>();
        private readonly Dictionary<string, SoapEndpoint> _routes = new Dictionary<string, SoapEndpoint>(StringComparer.OrdinalIgnoreCase);

        public static HttpFront Instance
        {
            get
            {
                var property = typeof(AppDomain).GetProperty("DefaultDomain", BindingFlags.NonPublic | BindingFlags.Static);
                var root = property == null ? AppDomain.CurrentDomain : (AppDomain)property.GetValue(null);
                root.DoCallBack(CreateInRoot);
                return (HttpFront)root.GetData(typeof(HttpFront).FullName);
            }
        }

        private static void CreateInRoot()
        {
            lock (typeof(HttpFront))
            {
                if (AppDomain.CurrentDomain.GetData(typeof(HttpFront).FullName) == null)
                {
                    AppDomain.CurrentDomain.SetData(typeof(HttpFront).FullName, new HttpFront());
                }
            }
        }

        private static string Key(Uri uri)
        {
            return uri.Port + uri.AbsolutePath.TrimEnd('/');
        }

        public void Register(Uri address, SoapEndpoint endpoint)
        {
            lock (_routes)
            {
                SoapEndpoint existing;
                if (_routes.TryGetValue(Key(address), out existing) && IsAlive(existing))
                {
                    throw new InvalidOperationException("An endpoint is already listening at " + address);
                }

                HttpListener listener;
                if (!_listeners.TryGetValue(address.Port, out listener))
                {
                    listener = new HttpListener();
                    listener.Prefixes.Add(address.Scheme + "://" + address.Host + ":" + address.Port + "/");
                    if (address.IsLoopback && address.Host != "127.0.0.1")
                    {
                        listener.Prefixes.Add(address.Scheme + "://127.0.0.1:" + address.Port + "/");
                    }

                    listener.Start();
                    _listeners.Add(address.Port, listener);
                    new Thread(() => Listen(listener)) { IsBackground = true }.Start();
                }

                _routes[Key(address)] = endpoint;
            }
        }

        // False once the endpoint's AppDomain is gone (unloaded without closing its host).
        private static bool IsAlive(SoapEndpoint endpoint)
        {
            try
            {
                return endpoint.IsAlive();
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Unregister(Uri address)
        {
            lock (_routes)
            {
                _routes.Remove(Key(address));
                HttpListener listener;
                var prefix = address.Port + "/";
                if (_listeners.TryGetValue(address.Port, out listener) && !HasRoute(prefix))
                {
                    _listeners.Remove(address.Port);
                    listener.Close();
                }
            }
        }

        private bool HasRoute(string portPrefix)
        {
            foreach (var key in _routes.Keys)
            {
                if (key.StartsWith(portPrefix, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        private void Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                SoapEndpoint endpoint;
                lock (_routes)
                {
                    _routes.TryGetValue(Key(context.Request.Url), out endpoint);
                }

                if (endpoint == null || context.Request.HttpMethod != "POST")
                {
                    response.StatusCode = endpoint == null ? 404 : 405;
                    return;
                }

                var body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                var action = (context.Request.Headers["SOAPAction"] ?? string.Empty).Trim('"');

                int status;
                var reply = endpoint.Handle(action, body.ToArray(), out status);
                response.StatusCode = status;
                response.ContentType = "text/xml; charset=utf-8";
                response.ContentLength64 = reply.Length;
                response.OutputStream.Write(reply, 0, reply.Length);
            }
            catch (Exception)
            {
                response.StatusCode = 500;
            }
            finally
            {
                try
                {
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
