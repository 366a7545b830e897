// Stand-in for the gateway: a small HTTP server on 127.0.0.1 (port from its argument) serving
// the registration, listening and reporting routes that the gateway clients call, in ServiceStack's JSON.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Gateway.ListeningService.Model;
using Gateway.RegistrationService.Model;
using Gateway.ReportingService.Model;
using ServiceStack.Text;

namespace Gateway
{
    public class AgentEntry
    {
        public RegisterAgentRequest Registration { get; set; }
        public bool IsUp { get; set; }
    }

    public sealed class GatewayServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly TextWriter _log;

        public readonly ConcurrentDictionary<Guid, AgentEntry> Agents = new ConcurrentDictionary<Guid, AgentEntry>();
        public readonly ConcurrentQueue<NewEvent> Events = new ConcurrentQueue<NewEvent>();
        public readonly ConcurrentQueue<ReportingInfo> Reports = new ConcurrentQueue<ReportingInfo>();

        public GatewayServer(int port, TextWriter log)
        {
            _log = log;
            _listener.Prefixes.Add(string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port));
            // the host service calls http://localhost:<port>/ (Mono's listener matches the Host header against the prefixes)
            _listener.Prefixes.Add(string.Format(CultureInfo.InvariantCulture, "http://localhost:{0}/", port));
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            int status = 200;
            object response;
            string note;
            try
            {
                response = Dispatch(request.HttpMethod, segments, body, out note);
                if (response == null) { status = 404; note = "unknown route or agent"; }
            }
            catch (Exception ex)
            {
                status = 400; note = ex.Message; response = null;
            }
            if (response == null)
                response = new { ResponseStatus = new { ErrorCode = status == 404 ? "NotFound" : "BadRequest", Message = note } };
            lock (_log) _log.WriteLine("{0:HH:mm:ss.fff} {1} {2} -> {3} {4} {5}", DateTime.Now, request.HttpMethod, path, status, note, body);

            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.SerializeToString(response, response.GetType()));
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client gave up, or the gateway was stopped while it answered: the reply is dropped
            }
        }

        private object Dispatch(string method, string[] segments, string body, out string note)
        {
            note = "";
            if (segments.Length == 0) return null;
            var resource = segments[0].ToLowerInvariant();
            if (method == "POST" && segments.Length == 1)
            {
                switch (resource)
                {
                    case "agents":
                        var registration = JsonSerializer.DeserializeFromString<RegisterAgentRequest>(body);
                        var id = Guid.NewGuid();
                        Agents[id] = new AgentEntry { Registration = registration, IsUp = true };
                        note = "registered " + registration.Name + " as " + id;
                        return new RegisterAgentResponse { Id = id };
                    case "events":
                        var newEvent = JsonSerializer.DeserializeFromString<NewEvent>(body);
                        Events.Enqueue(newEvent);
                        note = "listener " + newEvent.ListenerName + " for " + newEvent.WorkflowInstanceKey;
                        return new NewEventResponse();
                    case "report":
                        var report = JsonSerializer.DeserializeFromString<ReportingInfo>(body);
                        Reports.Enqueue(report);
                        note = "report from " + report.AgentName;
                        return new ReportingInfoResponse();
                }
                return null;
            }
            Guid agentId;
            if (resource != "agents" || segments.Length != 2 || !Guid.TryParse(segments[1], out agentId)) return null;
            AgentEntry agent;
            if (!Agents.TryGetValue(agentId, out agent)) return null;
            if (method == "POST")
            {
                var update = JsonSerializer.DeserializeFromString<UpdateAgentRequest>(body);
                agent.IsUp = update.IsUp;
                note = agent.Registration.Name + " IsUp=" + update.IsUp;
                return new UpdateAgentResponse();
            }
            if (method == "DELETE" && Agents.TryRemove(agentId, out agent))
            {
                note = "deleted " + agent.Registration.Name;
                return new DeleteAgentResponse();
            }
            return null;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = int.Parse(args[0], CultureInfo.InvariantCulture);
            using (new GatewayServer(port, Console.Out))
            {
                Console.WriteLine("Gateway stand-in listening on http://127.0.0.1:{0}/", port);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
