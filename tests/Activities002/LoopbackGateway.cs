using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests.Activities002
{
  /// <summary>
  /// A gateway endpoint on loopback for the tests: records each request ("METHOD /path body") and answers "{}",
  /// after Delay when one is set.
  /// </summary>
  public sealed class LoopbackGateway : IDisposable
  {
    private readonly HttpListener _listener = new HttpListener();

    public LoopbackGateway()
    {
      Uri = new Uri("http://127.0.0.1:" + FreePort() + "/");
      _listener.Prefixes.Add(Uri.AbsoluteUri);
      _listener.Start();
      new Thread(Serve) { IsBackground = true }.Start();
    }

    public Uri Uri { get; private set; }

    public TimeSpan Delay { get; set; }

    public BlockingCollection<string> Requests { get; } = new BlockingCollection<string>();

    public string Next()
    {
      string request;
      return Requests.TryTake(out request, TimeSpan.FromSeconds(10)) ? request : null;
    }

    public static int FreePort()
    {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      var port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    private void Serve()
    {
      while (_listener.IsListening)
      {
        HttpListenerContext context;
        try
        {
          context = _listener.GetContext();
        }
        catch (Exception)
        {
          return;
        }

        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
        Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body);
        Thread.Sleep(Delay);
        var reply = System.Text.Encoding.UTF8.GetBytes("{}");
        try
        {
          context.Response.ContentType = "application/json";
          context.Response.OutputStream.Write(reply, 0, reply.Length);
          context.Response.Close();
        }
        catch (Exception)
        {
        }
      }
    }

    public void Dispose()
    {
      _listener.Close();
    }
  }
}
