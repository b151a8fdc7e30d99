// Stand-in for SQL Server (TDS over loopback, SQLite behind): runs the statements of one client connection on its database's SQLite file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
    /// <summary>A result column as SQL Server would type it: i int, l bigint, d decimal(p,s), f float, b bit, t datetime, s nvarchar(max).</summary>
    sealed class Column
    {
        public string Name;
        public char Kind;
        public byte Precision, Scale;
    }

    /// <summary>What one statement gave: a result set (Columns != null) and/or a row count (-1: none), and the TDS command code.</summary>
    sealed class StatementResult
    {
        public Column[] Columns;
        public List<object[]> Rows;
        public long Count = -1;
        public ushort CurCmd;
    }

    sealed class SqliteExecutor : IDisposable
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly SqliteConnection conn;
        Dictionary<string, int> decimalColumns;
        long schemaVersion = -1;

        public SqliteExecutor(string file)
        {
            // WAL: readers go on while another connection holds a transaction.
            conn = new SqliteConnection("Data Source=" + file + ";Version=3;Journal Mode=WAL");
            conn.Open();
            Scalar("PRAGMA busy_timeout = 20000");
        }

        public void Dispose() => conn.Dispose();   // an open transaction is rolled back by SQLite

        // Like SQL Server, a transaction holds no lock until it runs a statement: BEGIN IMMEDIATE waits for the first one.
        bool beginPending;
        public void Begin() => beginPending = true;
        public void Commit() { if (!beginPending) Scalar("COMMIT"); beginPending = false; }
        public void Rollback()
        {
            if (beginPending) { beginPending = false; return; }
            try { Scalar("ROLLBACK"); }
            catch (SqliteException) { }   // nothing left to roll back
        }

        /// <summary>Runs each statement of a T-SQL batch, adding its result to results; throws on the first failing statement.</summary>
        public void Execute(string batch, IList<KeyValuePair<string, object>> parameters, List<StatementResult> results)
        {
            if (beginPending) { beginPending = false; Scalar("BEGIN IMMEDIATE"); }
            foreach (string statement in TSql.Split(batch))
            {
                string sql = TSql.Rewrite(statement);
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    foreach (var p in parameters.Where(p => Regex.IsMatch(sql, Regex.Escape(p.Key) + @"(?![\w@#$])", RegexOptions.IgnoreCase)))
                        cmd.Parameters.Add(new SqliteParameter(p.Key, ToSqlite(p.Value)));
                    string verb = Regex.Match(sql, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
                    var result = new StatementResult();
                    using (SqliteDataReader r = cmd.ExecuteReader())
                    {
                        if (r.FieldCount > 0)
                            ReadRows(r, sql, result);
                        else if (verb == "INSERT" || verb == "UPDATE" || verb == "DELETE")
                        {
                            result.Count = Math.Max(0, r.RecordsAffected);
                            result.CurCmd = (ushort)(verb == "INSERT" ? 0xC3 : verb == "UPDATE" ? 0xC5 : 0xC4);
                        }
                    }
                    results.Add(result);
                }
            }
        }

        void ReadRows(SqliteDataReader r, string sql, StatementResult result)
        {
            int n = r.FieldCount;
            var rows = new List<object[]>();
            while (r.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                    row[i] = r.IsDBNull(i) ? null : Raw(r, i);
                rows.Add(row);
            }

            List<string> items = TSql.SelectItems(sql);
            var cols = new Column[n];
            for (int i = 0; i < n; i++)
            {
                string decl = r.GetDataTypeName(i);
                cols[i] = !string.IsNullOrEmpty(decl) ? FromDeclared(decl)
                        : Inferred(rows.Select(row => row[i]), items != null && items.Count == n ? DecimalScale(items[i]) : -1);
                cols[i].Name = r.GetName(i);
                foreach (object[] row in rows)
                    row[i] = Convert(row[i], cols[i]);
            }
            result.Columns = cols;
            result.Rows = rows;
            result.Count = rows.Count;
            result.CurCmd = 0xC1;
        }

        /// <summary>The stored value; Mono.Data.Sqlite converts by declared type, text it can't convert is taken as text.</summary>
        static object Raw(SqliteDataReader r, int i)
        {
            try { return r.GetValue(i); }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                try { return r.GetString(i); }
                catch (InvalidCastException) { throw new InvalidOperationException("Column " + r.GetName(i) + " holds a value that does not fit its type " + r.GetDataTypeName(i)); }
            }
        }

        static Column FromDeclared(string decl)
        {
            Match m = Regex.Match(decl, @"^\s*(\w+)\s*(?:\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?");
            switch (m.Groups[1].Value.ToUpperInvariant())
            {
                case "INT": case "INTEGER": case "SMALLINT": case "TINYINT": return new Column { Kind = 'i' };
                case "BIGINT": return new Column { Kind = 'l' };
                case "DECIMAL": case "NUMERIC":
                    return new Column { Kind = 'd', Precision = m.Groups[2].Success ? byte.Parse(m.Groups[2].Value) : (byte)18, Scale = m.Groups[3].Success ? byte.Parse(m.Groups[3].Value) : (byte)0 };
                case "MONEY": return new Column { Kind = 'd', Precision = 19, Scale = 4 };
                case "SMALLMONEY": return new Column { Kind = 'd', Precision = 10, Scale = 4 };
                case "FLOAT": case "REAL": case "DOUBLE": return new Column { Kind = 'f' };
                case "BIT": return new Column { Kind = 'b' };
                case "DATETIME": case "DATE": case "SMALLDATETIME": case "DATETIME2": return new Column { Kind = 't' };
                default: return new Column { Kind = 's' };
            }
        }

        /// <summary>An expression's type by its values, as SQL Server would give it: decimal when it is built on a DECIMAL column (SUM, ISNULL, arithmetic), else int, bigint, float or nvarchar.</summary>
        static Column Inferred(IEnumerable<object> values, int decimalScale)
        {
            var present = values.Where(v => v != null).ToList();
            if (present.Any(v => v is string || v is byte[]) || (present.Count == 0 && decimalScale < 0))
                return new Column { Kind = 's' };
            if (decimalScale >= 0)
                return new Column { Kind = 'd', Precision = 38, Scale = (byte)decimalScale };
            if (present.Any(v => v is double))
                return new Column { Kind = 'f' };
            return new Column { Kind = present.All(v => System.Convert.ToInt64(v) >= int.MinValue && System.Convert.ToInt64(v) <= int.MaxValue) ? 'i' : 'l' };
        }

        /// <summary>The largest scale of the DECIMAL columns a select item is built on, -1 if none (or it is a COUNT).</summary>
        int DecimalScale(string item)
        {
            item = Regex.Replace(item, @"'[^']*'|\s+AS\s+\[?\w+\]?\s*$", " ", RegexOptions.IgnoreCase);
            if (Regex.IsMatch(item, @"\bCOUNT\s*\(", RegexOptions.IgnoreCase))
                return -1;
            Dictionary<string, int> decimals = DecimalColumns();
            int scale = -1;
            foreach (Match m in Regex.Matches(item, @"[A-Za-z_]\w*"))
                if (decimals.TryGetValue(m.Value, out int s))
                    scale = Math.Max(scale, s);
            return scale;
        }

        /// <summary>Name -> scale of every DECIMAL/NUMERIC/MONEY column in the database, re-read when the schema changes.</summary>
        Dictionary<string, int> DecimalColumns()
        {
            long version = (long)Scalar("PRAGMA schema_version");
            if (version == schemaVersion)
                return decimalColumns;
            var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var tables = new List<string>();
            using (var cmd = new SqliteCommand("SELECT name FROM sqlite_master WHERE type IN ('table','view')", conn))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) tables.Add(r.GetString(0));
            foreach (string table in tables)
                using (var cmd = new SqliteCommand("PRAGMA table_info(\"" + table + "\")", conn))
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        Column c = FromDeclared(r.IsDBNull(2) ? "" : r.GetString(2));
                        if (c.Kind == 'd')
                            map[r.GetString(1)] = Math.Max(c.Scale, map.TryGetValue(r.GetString(1), out int s) ? s : 0);
                    }
            schemaVersion = version;
            return decimalColumns = map;
        }

        /// <summary>A stored value as the .NET type the column's kind gives (SQL Server's conversion of '' for int, bit and datetime).</summary>
        static object Convert(object v, Column c)
        {
            if (v == null)
                return null;
            string text = v as string;
            bool empty = text != null && text.Trim() == "";
            switch (c.Kind)
            {
                case 'i': return empty ? 0 : text != null ? int.Parse(text.Trim(), Inv) : System.Convert.ToInt32(v, Inv);
                case 'l': return empty ? 0L : text != null ? long.Parse(text.Trim(), Inv) : System.Convert.ToInt64(v, Inv);
                case 'd': return Math.Round(text != null ? decimal.Parse(text.Trim(), NumberStyles.Float, Inv) : System.Convert.ToDecimal(v, Inv), c.Scale);
                case 'f': return text != null ? double.Parse(text.Trim(), Inv) : System.Convert.ToDouble(v, Inv);
                case 'b': return text != null ? text.Trim() == "1" || text.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) : System.Convert.ToBoolean(v, Inv);
                case 't': return empty ? new DateTime(1900, 1, 1) : text != null ? DateTime.Parse(text, Inv) : System.Convert.ToDateTime(v, Inv);
                default: return v is double d ? d.ToString("R", Inv) : v is DateTime t ? ToText(t) : System.Convert.ToString(v, Inv);
            }
        }

        /// <summary>A parameter value as SQLite stores it: bit as 0/1, decimal as integer or real, datetime as text.</summary>
        static object ToSqlite(object v)
        {
            switch (v)
            {
                case null: return DBNull.Value;
                case bool b: return b ? 1L : 0L;
                case decimal m: return m == decimal.Truncate(m) && Math.Abs(m) <= long.MaxValue ? (object)(long)m : (double)m;
                case DateTime t: return ToText(t);
                default: return v;
            }
        }

        /// <summary>The one text form of stored dates (the same as SQLite's datetime()).</summary>
        static string ToText(DateTime t) => t.ToString(t.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff", Inv);

        object Scalar(string sql)
        {
            using (var cmd = new SqliteCommand(sql, conn))
                return cmd.ExecuteScalar();
        }
    }
}
