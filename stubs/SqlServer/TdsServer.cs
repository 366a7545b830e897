// Stand-in for SQL Server: a TDS 7.4 listener on 127.0.0.1 (prelogin without encryption, login, SQL batches
// and sp_executesql RPCs). Statements run against a SQLite file per catalog (see SqliteBackend).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
  public class TdsServer
  {
    readonly string dataDir;
    readonly TextWriter log;
    TcpListener listener;

    public TdsServer(string dataDir, TextWriter log = null)
    {
      this.dataDir = dataDir;
      this.log = log ?? TextWriter.Null;
    }

    public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

    public void Start(int port)
    {
      listener = new TcpListener(IPAddress.Loopback, port);
      listener.Start();
      new Thread(Accept) { IsBackground = true }.Start();
    }

    public void Stop()
    {
      listener.Stop();
    }

    void Accept()
    {
      try
      {
        while (true)
        {
          var client = listener.AcceptTcpClient();
          new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
      }
      catch (SocketException) { }
      catch (ObjectDisposedException) { }
    }

    void Serve(TcpClient client)
    {
      SqliteBackend db = null;
      try
      {
        using (client)
        {
          var stream = client.GetStream();
          byte type;
          byte[] msg;
          while ((msg = ReadMessage(stream, out type)) != null)
          {
            var reply = new TdsWriter();
            switch (type)
            {
              case 0x12: // PRELOGIN
                reply.PreLogin();
                break;
              case 0x10: // LOGIN7
                var catalog = ReadLoginString(msg, 68);
                var user = ReadLoginString(msg, 40);
                log.WriteLine("login {0} to {1}", user, catalog);
                // Any user and password are accepted, and SQLite creates a catalog file that does
                // not exist yet, while SQL Server authenticates the login and refuses an unknown
                // database.
                db = new SqliteBackend(Path.Combine(dataDir, (catalog.Length == 0 ? "master" : catalog) + ".db"));
                reply.LoginAck(catalog);
                break;
              case 0x01: // SQL batch
                var sql = Encoding.Unicode.GetString(msg, AllHeadersLength(msg), msg.Length - AllHeadersLength(msg));
                log.WriteLine("batch: {0}", sql);
                db.Run(sql, new Dictionary<string, object>(), reply, false);
                break;
              case 0x03: // RPC
                Rpc(msg, db, reply);
                break;
              case 0x0E: // transaction manager request: begin/commit/rollback
                db.Transaction(BitConverter.ToUInt16(msg, AllHeadersLength(msg)), reply);
                break;
              case 0x06: // attention
                // Only the acknowledging DONE is sent; unlike SQL Server, nothing is cancelled, as
                // each request has finished before the next message is read.
                reply.Done(0xFD, 0x20, 0);
                break;
              default:
                reply.Error(50000, "unsupported TDS message type " + type);
                reply.Done(0xFD, 0x02, 0);
                break;
            }
            reply.Send(stream);
          }
        }
      }
      catch (IOException) { }
      catch (Exception e) { log.WriteLine(e); }
      finally { if (db != null) db.Dispose(); }
    }

    void Rpc(byte[] msg, SqliteBackend db, TdsWriter reply)
    {
      var r = new TdsReader(msg, AllHeadersLength(msg));
      var nameLength = r.UShort();
      // Only sp_executesql by its special id 10 is run, where SQL Server also runs named
      // procedures.
      if (nameLength != 0xFFFF || r.UShort() != 10)
      {
        reply.Error(2812, "only sp_executesql is served");
        reply.Done(0xFE, 0x02, 0);
        return;
      }
      r.UShort(); // option flags
      string sql = null;
      var parameters = new Dictionary<string, object>();
      while (r.More)
      {
        var name = r.BVarChar();
        r.Byte(); // status
        var value = r.TypedValue();
        if (sql == null) sql = (string)value;
        else if (name.Length > 0 && name != "@params") parameters[name] = value;
      }
      log.WriteLine("rpc: {0} ({1} parameters)", sql, parameters.Count);
      db.Run(sql, parameters, reply, true);
    }

    static int AllHeadersLength(byte[] msg)
    {
      return msg.Length >= 4 ? BitConverter.ToInt32(msg, 0) : 0;
    }

    static string ReadLoginString(byte[] msg, int at)
    {
      int offset = BitConverter.ToUInt16(msg, at), chars = BitConverter.ToUInt16(msg, at + 2);
      return Encoding.Unicode.GetString(msg, offset, chars * 2);
    }

    static byte[] ReadMessage(Stream stream, out byte type)
    {
      type = 0;
      var body = new MemoryStream();
      var header = new byte[8];
      while (true)
      {
        if (!ReadFull(stream, header, 8)) return null;
        type = header[0];
        var length = (header[2] << 8 | header[3]) - 8;
        var data = new byte[length];
        if (!ReadFull(stream, data, length)) return null;
        body.Write(data, 0, length);
        if ((header[1] & 0x01) != 0) return body.ToArray();
      }
    }

    static bool ReadFull(Stream stream, byte[] buffer, int count)
    {
      for (int read = 0, n; read < count; read += n)
        if ((n = stream.Read(buffer, read, count - read)) == 0) return false;
      return true;
    }
  }
}
