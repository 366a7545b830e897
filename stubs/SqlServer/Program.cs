// Stand-in for SQL Server: `SqlServer.exe <port> [data folder]` listens on 127.0.0.1:<port>; each catalog is
// a SQLite file <data folder>/<catalog>.db (data folder defaults to the current directory).
using System;
using System.IO;
using System.Threading;

namespace SqlServer
{
  static class Program
  {
    static void Main(string[] args)
    {
      var server = new TdsServer(args.Length > 1 ? args[1] : Directory.GetCurrentDirectory(), Console.Out);
      server.Start(int.Parse(args[0]));
      Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}", server.Port);
      var stop = new ManualResetEvent(false);
      Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
      stop.WaitOne();
      server.Stop();
    }
  }
}
