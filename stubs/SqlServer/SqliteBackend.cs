// Stand-in for SQL Server: runs the T-SQL a client sends against a SQLite file (one per catalog), after
// translating the few T-SQL forms SQLite reads otherwise ([dbo]., TOP (n), N'..', insert/delete without into/from,
// scope_identity(), @@ROWCOUNT), and writes the results as TDS tokens.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
  class SqliteBackend : IDisposable
  {
    readonly string path;
    SqliteConnection connection;
    SqliteTransaction transaction;
    long transactionId;

    public SqliteBackend(string path) { this.path = path; }

    SqliteConnection Connection
    {
      get
      {
        if (connection == null)
        {
          connection = new SqliteConnection("Data Source=" + path + ";Version=3");
          connection.Open();
        }
        return connection;
      }
    }

    public void Dispose()
    {
      if (connection != null) connection.Dispose();
    }

    public void Transaction(int request, TdsWriter reply)
    {
      if (request == 5) // begin
      {
        transaction = Connection.BeginTransaction();
        reply.Transaction(8, ++transactionId);
      }
      else if (transaction != null) // 7 commit, 8 rollback
      {
        if (request == 7) transaction.Commit(); else transaction.Rollback();
        transaction = null;
        reply.Transaction(request == 7 ? 9 : 10, transactionId);
      }
      reply.Done(0xFD, 0, 0);
    }

    public void Run(string sql, IDictionary<string, object> parameters, TdsWriter reply, bool rpc)
    {
      var done = rpc ? 0xFF : 0xFD;
      try
      {
        foreach (var statement in Translate(sql))
        {
          // SET statements get only a DONE and are never run, unlike SQL Server, which applies the
          // session option.
          if (Regex.IsMatch(statement, @"^\s*set\s", RegexOptions.IgnoreCase))
          {
            reply.Done(done, 0x01, 0);
            continue;
          }
          using (var command = new SqliteCommand(statement, Connection, transaction))
          {
            foreach (var p in parameters)
              if (Regex.IsMatch(statement, Regex.Escape(p.Key) + @"\b"))
                command.Parameters.AddWithValue(p.Key, p.Value is decimal ? Convert.ToDouble(p.Value) : p.Value ?? DBNull.Value);
            var verb = Regex.Match(statement, @"^\s*(insert|delete|update)", RegexOptions.IgnoreCase).Groups[1].Value.ToLowerInvariant();
            if (verb.Length > 0)
            {
              reply.Done(done, 0x11, command.ExecuteNonQuery(), verb == "insert" ? 0xC3 : verb == "delete" ? 0xC4 : 0xC5);
              continue;
            }
            using (var reader = command.ExecuteReader())
            {
              var rows = new List<object[]>();
              while (reader.Read())
              {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
              }
              var names = new string[reader.FieldCount];
              var types = new ColumnType[reader.FieldCount];
              for (int i = 0; i < names.Length; i++)
              {
                names[i] = reader.GetName(i);
                types[i] = TypeOf(reader.GetDataTypeName(i), rows.Select(r => r[i]).FirstOrDefault(v => !(v is DBNull)));
              }
              reply.Columns(names, types);
              foreach (var row in rows) reply.Row(types, row);
              reply.Done(done, 0x11, rows.Count);
            }
          }
        }
      }
      catch (SqliteException e)
      {
        // Every SQLite failure goes out as error 50000 at severity 16, whereas SQL Server reports
        // each failure under its own error number.
        reply.Error(50000, e.Message);
        reply.Done(done, 0x02, 0);
      }
      if (rpc)
      {
        reply.ReturnStatus(0);
        reply.Done(0xFE, 0, 0);
      }
      else reply.Done(0xFD, 0, 0);
    }

    /// <summary>
    /// Result column types are guessed from SQLite's declared type name and the first non-null
    /// value, where SQL Server reports each column's declared type.
    /// </summary>
    static ColumnType TypeOf(string declared, object sample)
    {
      var t = (declared ?? "").ToUpperInvariant();
      if (t.Contains("BIGINT")) return ColumnType.BigInt;
      if (t.Contains("BIT") || t.Contains("BOOL")) return ColumnType.Bit;
      if (t.Contains("DATE") || t.Contains("TIME")) return ColumnType.DateTime;
      if (t.Contains("DEC") || t.Contains("NUMERIC") || t.Contains("MONEY")) return ColumnType.Decimal;
      if (t.Contains("INT")) return sample is long && ((long)sample > int.MaxValue || (long)sample < int.MinValue) ? ColumnType.BigInt : ColumnType.Int;
      if (t.Contains("REAL") || t.Contains("FLOA") || t.Contains("DOUB")) return ColumnType.Float;
      if (t.Contains("CHAR") || t.Contains("TEXT") || sample is string) return ColumnType.NVarChar;
      if (sample is long) return ColumnType.Int;
      if (sample is double) return ColumnType.Float;
      return ColumnType.NVarChar;
    }

    // T-SQL text to SQLite statements (one result per statement).
    public static List<string> Translate(string sql)
    {
      sql = Regex.Replace(sql, @"\[dbo\]\.", "", RegexOptions.IgnoreCase);
      sql = Regex.Replace(sql, @"scope_identity\(\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
      sql = Regex.Replace(sql, @"@@ROWCOUNT", "changes()", RegexOptions.IgnoreCase);
      sql = Regex.Replace(sql, @"\binsert\s+(?!into\b)", "insert into ", RegexOptions.IgnoreCase);
      sql = Regex.Replace(sql, @"\bdelete\s+(?!from\b)", "delete from ", RegexOptions.IgnoreCase);
      sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
      Match top;
      while ((top = Regex.Match(sql, @"\bTOP\s*\(\s*(\d+)\s*\)\s*", RegexOptions.IgnoreCase)).Success)
      {
        int depth = 0, end = top.Index;
        for (; end < sql.Length; end++)
        {
          if (sql[end] == '(') depth++;
          else if (sql[end] == ')' && --depth < 0) break;
        }
        sql = sql.Substring(0, top.Index) + sql.Substring(top.Index + top.Length, end - top.Index - top.Length)
          + " LIMIT " + top.Groups[1].Value + sql.Substring(end);
      }
      var statements = new List<string>();
      var current = new StringBuilder();
      int level = 0;
      var keyword = new Regex(@"\G(insert|update|delete|select)\b", RegexOptions.IgnoreCase);
      for (int i = 0; i < sql.Length; i++)
      {
        var c = sql[i];
        if (c == '\'')
        {
          var close = sql.IndexOf('\'', i + 1);
          while (close >= 0 && close + 1 < sql.Length && sql[close + 1] == '\'') close = sql.IndexOf('\'', close + 2);
          if (close < 0) close = sql.Length - 1;
          current.Append(sql, i, close - i + 1);
          i = close;
          continue;
        }
        if (c == '(') level++;
        if (c == ')') level--;
        if (c == ';' && level == 0) { Flush(statements, current); continue; }
        if (level == 0 && (i == 0 || !char.IsLetterOrDigit(sql[i - 1]) && sql[i - 1] != '_' && sql[i - 1] != '@') && keyword.IsMatch(sql, i)
          && !Regex.IsMatch(current.ToString(), @"(^\s*|\b(union|all|except|intersect)\s*)$", RegexOptions.IgnoreCase))
          Flush(statements, current);
        current.Append(c);
      }
      Flush(statements, current);
      return statements;
    }

    static void Flush(List<string> statements, StringBuilder current)
    {
      if (current.ToString().Trim().Length > 0) statements.Add(current.ToString());
      current.Clear();
    }
  }
}
