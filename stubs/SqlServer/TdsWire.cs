// Stand-in for SQL Server: the TDS tokens this listener reads (RPC parameters) and writes (login, results, errors).
using System;
using System.IO;
using System.Text;

namespace SqlServer
{
  public enum ColumnType { Int, BigInt, Bit, Float, DateTime, Decimal, NVarChar }

  class TdsWriter
  {
    readonly MemoryStream buffer = new MemoryStream();
    byte packetType = 0x04;

    void B(int b) { buffer.WriteByte((byte)b); }
    void Bytes(byte[] b) { buffer.Write(b, 0, b.Length); }
    void UShort(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
    void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
    void BVarChar(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS

    public void PreLogin()
    {
      // options: VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS, terminator
      byte[][] data = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
      int offset = data.Length * 5 + 1;
      for (int i = 0; i < data.Length; i++)
      {
        B(i); B(offset >> 8); B(offset); B(0); B(data[i].Length);
        offset += data[i].Length;
      }
      B(0xFF);
      foreach (var d in data) Bytes(d);
    }

    void EnvChange(int type, string newValue, string oldValue)
    {
      B(0xE3); UShort(3 + 2 * (newValue.Length + oldValue.Length)); B(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void Transaction(int type, long id)
    {
      var d = BitConverter.GetBytes(id);
      B(0xE3); UShort(11); B(type);
      if (type == 8) { B(8); Bytes(d); B(0); } else { B(0); B(8); Bytes(d); }
    }

    public void LoginAck(string catalog)
    {
      EnvChange(1, catalog, "master");
      B(0xE3); UShort(8); B(7); B(5); Bytes(Collation); B(0); // SQL collation
      // Packet size stays 4096 whatever the client asked for in its login, unlike SQL Server,
      // which applies the requested size.
      EnvChange(4, "4096", "4096");
      var prog = "Microsoft SQL Server";
      B(0xAD); UShort(1 + 4 + 1 + 2 * prog.Length + 4);
      B(1); B(0x74); B(0); B(0); B(4); BVarChar(prog); B(11); B(0); B(0x0C); B(0x38);
      Done(0xFD, 0, 0);
    }

    public void Error(int number, string message)
    {
      var server = "SqlServer";
      B(0xAA); UShort(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4);
      // Severity is always 16 and state and line are always 1, where SQL Server sends the real
      // values for each error.
      Int(number); B(1); B(16); UsVarChar(message); BVarChar(server); B(0); Int(1);
    }

    public void Done(int token, int status, long count, int command = 0xC1)
    {
      B(token); UShort(status); UShort(command); Bytes(BitConverter.GetBytes(count));
    }

    public void ReturnStatus(int value) { B(0x79); Int(value); }

    public void Columns(string[] names, ColumnType[] types)
    {
      B(0x81); UShort(names.Length);
      for (int i = 0; i < names.Length; i++)
      {
        Int(0); UShort(0x09); // user type; flags: nullable, updatable unknown
        switch (types[i])
        {
          case ColumnType.Int: B(0x26); B(4); break;
          case ColumnType.BigInt: B(0x26); B(8); break;
          case ColumnType.Bit: B(0x68); B(1); break;
          case ColumnType.Float: B(0x6D); B(8); break;
          case ColumnType.DateTime: B(0x6F); B(8); break;
          // Every decimal column is announced as precision 38 and scale 4, not with the column's
          // declared precision and scale as SQL Server does.
          case ColumnType.Decimal: B(0x6A); B(17); B(38); B(DecimalScale); break;
          // Text columns are all announced as nvarchar(4000) in one fixed collation, whatever
          // their declared length.
          default: B(0xE7); UShort(8000); Bytes(Collation); break;
        }
        BVarChar(names[i]);
      }
    }

    public const int DecimalScale = 4;

    public void Row(ColumnType[] types, object[] values)
    {
      B(0xD1);
      for (int i = 0; i < types.Length; i++)
      {
        var v = values[i];
        if (v == null || v is DBNull)
        {
          if (types[i] == ColumnType.NVarChar) UShort(0xFFFF); else B(0);
          continue;
        }
        switch (types[i])
        {
          case ColumnType.Int: B(4); Int(Convert.ToInt32(v)); break;
          case ColumnType.BigInt: B(8); Bytes(BitConverter.GetBytes(Convert.ToInt64(v))); break;
          case ColumnType.Bit: B(1); B(Convert.ToBoolean(v) ? 1 : 0); break;
          case ColumnType.Float: B(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); break;
          case ColumnType.DateTime:
            var t = Convert.ToDateTime(v);
            B(8); Int((t.Date - new DateTime(1900, 1, 1)).Days); Int((int)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3));
            break;
          case ColumnType.Decimal:
            var d = Math.Round(Convert.ToDecimal(v) * 10000m);
            B(17); B(d < 0 ? 0 : 1);
            var bits = decimal.GetBits(Math.Abs(d));
            Int(bits[0]); Int(bits[1]); Int(bits[2]); Int(0);
            break;
          default:
            var s = Encoding.Unicode.GetBytes(Convert.ToString(v));
            UShort(s.Length); Bytes(s);
            break;
        }
      }
    }

    public void Send(Stream stream)
    {
      var data = buffer.ToArray();
      int at = 0, id = 1;
      do
      {
        var n = Math.Min(4096 - 8, data.Length - at);
        var last = at + n == data.Length;
        var header = new byte[] { packetType, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0 };
        stream.Write(header, 0, 8);
        stream.Write(data, at, n);
        at += n;
      } while (at < data.Length);
    }
  }

  class TdsReader
  {
    readonly byte[] m;
    int at;

    public TdsReader(byte[] message, int start) { m = message; at = start; }
    public bool More { get { return at < m.Length; } }
    public byte Byte() { return m[at++]; }
    public ushort UShort() { at += 2; return BitConverter.ToUInt16(m, at - 2); }
    byte[] Take(int n) { var b = new byte[n]; Array.Copy(m, at, b, 0, n); at += n; return b; }
    public string BVarChar() { int n = Byte(); return Encoding.Unicode.GetString(Take(2 * n)); }

    static ulong Le(byte[] b)
    {
      ulong v = 0;
      for (int i = b.Length - 1; i >= 0; i--) v = v << 8 | b[i];
      return v;
    }

    public object TypedValue()
    {
      var type = Byte();
      int len;
      switch (type)
      {
        case 0x26: // INTN
          Byte(); len = Byte();
          if (len == 0) return null;
          var raw = Le(Take(len));
          return len == 1 ? (object)(byte)raw : len == 2 ? (object)(short)raw : len == 4 ? (object)(int)raw : (long)raw;
        case 0x68: // BITN
          Byte(); len = Byte();
          return len == 0 ? null : (object)(Byte() != 0);
        case 0x6D: // FLTN
          Byte(); len = Byte();
          if (len == 0) return null;
          var f = Take(len);
          return len == 4 ? BitConverter.ToSingle(f, 0) : BitConverter.ToDouble(f, 0);
        case 0x6A: case 0x6C: // DECIMALN, NUMERICN
          Byte(); Byte(); int scale = Byte(); len = Byte();
          if (len == 0) return null;
          var positive = Byte() == 1;
          var mant = Take(len - 1);
          var words = new int[4];
          for (int i = 0; i < mant.Length && i < 12; i++) words[i / 4] |= mant[i] << (8 * (i % 4));
          return new decimal(words[0], words[1], words[2], !positive, (byte)scale);
        case 0x6F: // DATETIMEN
          Byte(); len = Byte();
          if (len == 0) return null;
          if (len == 4) return new DateTime(1900, 1, 1).AddDays(UShort()).AddMinutes(UShort());
          var days = BitConverter.ToInt32(Take(4), 0);
          var ticks = BitConverter.ToUInt32(Take(4), 0);
          return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks / 0.3));
        case 0x2A: // DATETIME2N
          int scale2 = Byte(); len = Byte();
          if (len == 0) return null;
          var time = (long)Le(Take(len - 3));
          for (int i = scale2; i < 7; i++) time *= 10;
          return new DateTime(1, 1, 1).AddDays(Le(Take(3))).AddTicks(time);
        case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR, NCHAR, VARCHAR, CHAR
          var max = UShort(); Take(5);
          var bytes = max == 0xFFFF ? Plp() : Short();
          if (bytes == null) return null;
          // Non-Unicode strings are read as UTF-8 here, while SQL Server decodes them with the
          // code page of their collation.
          return type >= 0xE7 ? Encoding.Unicode.GetString(bytes) : Encoding.UTF8.GetString(bytes);
        case 0xA5: case 0xAD: // VARBINARY, BINARY
          return UShort() == 0xFFFF ? Plp() : Short();
        case 0x24: // GUIDN
          Byte(); len = Byte();
          return len == 0 ? null : (object)new Guid(Take(16));
        default:
          // Other types, such as date, time or money, are refused, though SQL Server accepts them
          // as parameters.
          throw new NotSupportedException("TDS type 0x" + type.ToString("X2"));
      }
    }

    byte[] Short()
    {
      var n = UShort();
      return n == 0xFFFF ? null : Take(n);
    }

    byte[] Plp()
    {
      var total = BitConverter.ToUInt64(Take(8), 0);
      if (total == ulong.MaxValue) return null;
      var result = new MemoryStream();
      for (int n; (n = BitConverter.ToInt32(Take(4), 0)) != 0; ) result.Write(Take(n), 0, n);
      return result.ToArray();
    }
  }
}
