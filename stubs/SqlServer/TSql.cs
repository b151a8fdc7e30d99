// Stand-in for SQL Server (TDS over loopback, SQLite behind): splits T-SQL batches and rewrites the T-SQL forms the repo's SQL uses into SQLite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServer
{
    static class TSql
    {
        const RegexOptions I = RegexOptions.IgnoreCase;

        /// <summary>Splits a batch into statements: at ';' and before each CREATE (schema files list CREATE TABLEs without ';').</summary>
        public static List<string> Split(string batch)
        {
            int[] d = Scan(batch);
            var statements = new List<string>();
            int start = 0;
            for (int i = 0; i <= batch.Length; i++)
            {
                bool end = i == batch.Length || (d[i] == 0 && batch[i] == ';');
                bool create = !end && i > start && d[i] == 0 && IsWord(batch, i, "CREATE");
                if (!end && !create)
                    continue;
                if (Enumerable.Range(start, i - start).Any(k => d[k] >= 0 && !char.IsWhiteSpace(batch[k])))
                    statements.Add(batch.Substring(start, i - start));
                start = create ? i : i + 1;
            }
            return statements;
        }

        /// <summary>One T-SQL statement in the forms the repo uses, as SQLite.</summary>
        public static string Rewrite(string sql)
        {
            string[] parts = Regex.Split(sql, @"('(?:[^']|'')*')");   // code at even indexes, string literals at odd ones
            for (int i = 0; i < parts.Length; i += 2)
            {
                // Table hints: "WITH (NOLOCK)", "WITH(NOLOCK)", the old "alias (NOLOCK)" form and "WITH (UPDLOCK, HOLDLOCK)"
                // (a transaction here holds SQLite's write lock from its first statement, which serializes as those locks would).
                string code = Regex.Replace(parts[i], @"\bWITH\s*\(\s*(?:NOLOCK|UPDLOCK\s*,\s*HOLDLOCK)\s*\)|\(\s*NOLOCK\s*\)", " ", I);
                // EP_PHARM.DBO.ACCSUB, [dbo].Pharm_User: the connection's database is the only one.
                code = Regex.Replace(code, @"(?:\[\w+\]\.|\b\w+\.)?(?:\[dbo\]|\bdbo)\.", "", I);
                code = Regex.Replace(code, @"\bISNULL\s*\(", "IFNULL(", I);
                parts[i] = Regex.Replace(code, @"\bGETDATE\s*\(\s*\)", "datetime('now','localtime')", I);
            }
            sql = string.Concat(parts);

            // CHARINDEX(find, text) -> INSTR(text, find)
            while (true)
            {
                int[] d = Scan(sql);
                Match m = Regex.Matches(sql, @"\bCHARINDEX\s*\(", I).Cast<Match>().FirstOrDefault(x => d[x.Index] >= 0);
                if (m == null)
                    break;
                int open = m.Index + m.Length - 1, close = open + 1;
                while (close < sql.Length && !(d[close] == d[open] && sql[close] == ')'))
                    close++;
                List<string> args = close < sql.Length ? SplitTop(sql, d, open + 1, close, d[open] + 1) : null;
                if (args?.Count != 2)
                    throw new FormatException("CHARINDEX needs two arguments here");
                sql = sql.Substring(0, m.Index) + "INSTR(" + args[1] + "," + args[0] + ")" + sql.Substring(close + 1);
            }

            // SELECT TOP n ... -> SELECT ... LIMIT n
            Match top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s+(\d+)\s", I);
            if (top.Success)
                sql = "SELECT " + sql.Substring(top.Length) + "\nLIMIT " + top.Groups[1].Value;

            // UPDATE A SET A.x = ..., A.y = ... FROM T AS A WHERE ... -> UPDATE T AS A SET x = ..., y = ... WHERE ...
            Match upd = Regex.Match(sql, @"^\s*UPDATE\s+(\w+)\s+SET\s", I);
            if (upd.Success)
            {
                int[] d = Scan(sql);
                int from = IndexOfWord(sql, d, "FROM", upd.Length);
                string alias = upd.Groups[1].Value;
                Match table = from < 0 ? Match.Empty : Regex.Match(sql.Substring(from), @"^FROM\s+(\w+)\s+(?:AS\s+)?(\w+)\b", I);
                if (table.Success && table.Groups[2].Value.Equals(alias, StringComparison.OrdinalIgnoreCase))
                {
                    IEnumerable<string> sets = SplitTop(sql, d, upd.Length, from, 0).Select(s => Regex.Replace(s, @"^\s*" + alias + @"\.", " ", I));
                    sql = "UPDATE " + table.Groups[1].Value + " AS " + alias + " SET" + string.Join(",", sets) + sql.Substring(from + table.Length);
                }
            }
            return sql;
        }

        /// <summary>The items of a SELECT's column list (null for other statements).</summary>
        public static List<string> SelectItems(string sql)
        {
            Match m = Regex.Match(sql, @"^\s*SELECT\s+(?:DISTINCT\s+)?", I);
            if (!m.Success)
                return null;
            int[] d = Scan(sql);
            int from = IndexOfWord(sql, d, "FROM", m.Length);
            return SplitTop(sql, d, m.Length, from < 0 ? sql.Length : from, 0);
        }

        /// <summary>Paren depth of each character; -1 inside string literals, [names] and comments.</summary>
        static int[] Scan(string s)
        {
            var d = new int[s.Length];
            int depth = 0;
            for (int i = 0; i < s.Length; i++)
            {
                int pair = Array.FindIndex(Quotes, q => string.CompareOrdinal(s, i, q[0], 0, q[0].Length) == 0);
                if (pair >= 0)
                {
                    int end = s.IndexOf(Quotes[pair][1], i + Quotes[pair][0].Length, StringComparison.Ordinal);
                    end = end < 0 ? s.Length : end + Quotes[pair][1].Length;
                    for (; i < end; i++) d[i] = -1;
                    i--;
                    continue;
                }
                if (s[i] == ')') depth--;
                d[i] = depth;
                if (s[i] == '(') depth++;
            }
            return d;
        }

        static readonly string[][] Quotes = { new[] { "'", "'" }, new[] { "[", "]" }, new[] { "--", "\n" }, new[] { "/*", "*/" } };

        static bool IsWord(string s, int i, string word)
        {
            int e = i + word.Length;
            return e <= s.Length && string.Compare(s, i, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0
                && (i == 0 || !IsNameChar(s[i - 1])) && (e == s.Length || !IsNameChar(s[e]));
        }

        static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '.';

        static int IndexOfWord(string s, int[] d, string word, int from)
        {
            for (int i = from; i < s.Length; i++)
                if (d[i] == 0 && IsWord(s, i, word))
                    return i;
            return -1;
        }

        /// <summary>s[from..to) split at its commas of the given paren depth.</summary>
        static List<string> SplitTop(string s, int[] d, int from, int to, int depth)
        {
            var parts = new List<string>();
            int start = from;
            for (int i = from; i <= to; i++)
                if (i == to || (s[i] == ',' && d[i] == depth))
                {
                    parts.Add(s.Substring(start, i - start));
                    start = i + 1;
                }
            return parts;
        }
    }
}
