// Test stand-in for Microsoft SQL Server: rewrites the T-SQL that clients send into SQLite's dialect.
using System.Text;
using System.Text.RegularExpressions;
namespace SqlServer;

/// <summary>Token: w word, i quoted identifier ("x"), s string literal, n number, v @variable, p punctuation.</summary>
record struct Tok(char K, string S)
{
	public bool W(string w) => K == 'w' && S.Equals(w, StringComparison.OrdinalIgnoreCase);
	public bool P(string p) => K == 'p' && S == p;
	public bool Id => K is 'w' or 'i';
	public string U => K == 'i' ? S[1..^1].Replace("\"\"", "\"") : K == 's' ? S[1..^1].Replace("''", "'") : S;
}

/// <summary>A translated statement: SQLite text, or a statement the server handles itself (Special).</summary>
sealed class Tr { public List<Tok> T; public string Sql, Special, Arg; public List<string> Hints = []; public List<bool> NoName = []; public bool Browse; }

static class Sql
{
	static readonly StringComparer CI = StringComparer.OrdinalIgnoreCase;
	/// <summary>
	/// Table hints in this set are removed from the query, so they change nothing here, while SQL
	/// Server applies the locking or isolation that each one names.
	/// </summary>
	static readonly HashSet<string> TableHints = new(["NOLOCK", "READUNCOMMITTED", "UPDLOCK", "ROWLOCK", "HOLDLOCK", "TABLOCK", "TABLOCKX", "READPAST", "XLOCK", "NOWAIT"], CI);
	static readonly HashSet<string> Kw = new(["SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "ON", "SET", "VALUES", "WHEN", "THEN", "ELSE", "END", "CASE", "AS", "BY", "HAVING", "LIKE", "IN", "IS", "BETWEEN", "JOIN", "UNION", "ORDER", "GROUP", "INTO", "LIMIT"], CI);
	static readonly HashSet<string> StrFn = new(["UPPER", "LOWER", "LTRIM", "RTRIM", "TRIM", "SUBSTRING", "SUBSTR", "REPLACE", "TLEFT", "TRIGHT", "CHAR", "NCHAR", "TCONVERT", "CONCAT", "IFNULL"], CI);
	static readonly HashSet<string> JoinKw = new(["INNER", "LEFT", "RIGHT", "FULL", "OUTER", "CROSS", "JOIN"], CI);
	const string Now = "(CAST(sysnow() AS datetime))", Ident = "CAST(last_insert_rowid() AS numeric(38,0))";

	static Tok W(string s) => new('w', s);
	static Tok P(string s) => new('p', s);
	public static string Q(string n) => "\"" + n.Replace("\"", "\"\"") + "\"";
	static bool IsChar(string t) => Regex.IsMatch(t, "^n?(var)?char$|^n?text$|^sysname$", RegexOptions.IgnoreCase);

	/// <summary>Statements of a batch or script: split at GO lines, at ';' and (T-SQL needs no ';') before a statement keyword at depth 0.</summary>
	public static IEnumerable<List<Tok>> Split(string text)
	{
		foreach (var chunk in Regex.Split(text, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
		{
			var cur = new List<Tok>(); int d = 0;
			foreach (var t in Lex(chunk))
			{
				if (t.P(";") || d == 0 && cur.Count > 0 && StartsStatement(cur, t)) { if (cur.Count > 0) yield return cur; cur = []; if (t.P(";")) continue; }
				if (t.P("(")) d++; else if (t.P(")")) d--;
				cur.Add(t);
			}
			if (cur.Count > 0) yield return cur;
		}
	}

	static bool StartsStatement(List<Tok> cur, Tok t)
	{
		string first = cur[0].S.ToUpperInvariant(), w = t.K == 'w' ? t.S.ToUpperInvariant() : "";
		var prev = cur[^1]; bool Has(string x) => Find(cur, 0, cur.Count, x) >= 0;
		return w switch
		{
			"SELECT" => !(prev.W("UNION") || prev.W("ALL") || prev.W("EXCEPT") || prev.W("INTERSECT")) && first is not ("WITH" or "CREATE") && !(first == "INSERT" && !Has("VALUES")),
			"SET" => first != "ALTER" && !(first == "UPDATE" && !Has("SET")),
			"INSERT" or "UPDATE" or "DELETE" => !(prev.W("ON") || prev.W("FOR") || prev.W("AFTER") || prev.P(",")) && first != "WITH",
			"BEGIN" or "COMMIT" or "ROLLBACK" or "CREATE" or "DROP" or "ALTER" or "TRUNCATE" or "EXEC" or "EXECUTE" or "DECLARE" or "PRINT" or "BACKUP" => true,
			_ => false
		};
	}

	public static List<Tok> Lex(string s)
	{
		var r = new List<Tok>(); int i = 0, n = s.Length;
		while (i < n)
		{
			char c = s[i]; int st = i;
			if (char.IsWhiteSpace(c)) { i++; continue; }
			if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
			if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; continue; }
			if (c is 'N' or 'n' && i + 1 < n && s[i + 1] == '\'') { st = ++i; c = '\''; }
			if (c == '\'')
			{
				for (i++; i < n; i++) if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') i++; else break; }
				i = Math.Min(i + 1, n); r.Add(new('s', s[st..i])); continue;
			}
			if (c is '[' or '"' or '`')
			{
				int e = s.IndexOf(c == '[' ? ']' : c, i + 1); if (e < 0) e = n;
				r.Add(new('i', Q(s[(i + 1)..e]))); i = Math.Min(e + 1, n); continue;
			}
			if (char.IsDigit(c) || c == '.' && i + 1 < n && char.IsDigit(s[i + 1]))
			{
				if (c == '0' && i + 1 < n && s[i + 1] is 'x' or 'X')
				{ for (i += 2; i < n && Uri.IsHexDigit(s[i]); i++) { } r.Add(new('n', "X'" + s[(st + 2)..i] + "'")); continue; }
				while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
				if (i + 1 < n && s[i] is 'e' or 'E' && (char.IsDigit(s[i + 1]) || s[i + 1] is '-' or '+')) for (i += 2; i < n && char.IsDigit(s[i]); i++) { }
				r.Add(new('n', s[st..i])); continue;
			}
			if (char.IsLetter(c) || c is '_' or '@' or '#')
			{
				for (i++; i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '#' or '$'); i++) { }
				var w = s[st..i]; r.Add(c == '@' ? new('v', w) : c == '#' ? new('i', Q(w)) : W(w)); continue;
			}
			if (i + 1 < n && s.Substring(i, 2) is "<=" or ">=" or "<>" or "!=" or "||" or "==") { r.Add(P(s.Substring(i, 2))); i += 2; continue; }
			r.Add(P(c.ToString())); i++;
		}
		return r;
	}

	public static string Join(List<Tok> t)
	{
		var sb = new StringBuilder();
		for (int i = 0; i < t.Count; i++)
		{
			if (i > 0 && !t[i].P(".") && !t[i - 1].P(".") && !t[i].P(",") && !t[i].P(")") && !t[i - 1].P("(")) sb.Append(' ');
			sb.Append(t[i].S);
		}
		return sb.ToString();
	}

	static int Close(List<Tok> t, int i)
	{
		for (int d = 0; i < t.Count; i++) if (t[i].P("(")) d++; else if (t[i].P(")") && --d == 0) return i;
		return t.Count - 1;
	}

	/// <summary>First word among w at paren depth 0 in [i, end), or -1.</summary>
	static int Find(List<Tok> t, int i, int end, params string[] w)
	{
		for (int d = 0; i < end; i++)
			if (t[i].P("(")) d++; else if (t[i].P(")")) d--; else if (d == 0 && t[i].K == 'w' && w.Any(t[i].W)) return i;
		return -1;
	}

	/// <summary>Comma-separated ranges at depth 0 in [a, b).</summary>
	static List<(int a, int b)> Items(List<Tok> t, int a, int b)
	{
		var r = new List<(int, int)>(); int d = 0, s = a;
		for (int i = a; i < b; i++) if (t[i].P("(")) d++; else if (t[i].P(")")) d--; else if (d == 0 && t[i].P(",")) { r.Add((s, i)); s = i + 1; }
		r.Add((s, b)); return r;
	}

	static void Splice(List<Tok> t, int i, int n, string sql) { t.RemoveRange(i, n); t.InsertRange(i, Lex(sql)); }
	static List<Tok> Range(List<Tok> t, int a, int b) => t.GetRange(a, b - a);

	public static Tr Translate(List<Tok> t)
	{
		var r = new Tr { T = t };
		for (int i = 0; i + 1 < t.Count; i++) if (t[i].Id && t[i].U.Equals("dbo", StringComparison.OrdinalIgnoreCase) && t[i + 1].P(".")) t.RemoveRange(i--, 2);
		string w0 = t[0].K == 'w' ? t[0].S.ToUpperInvariant() : "", w1 = t.Count > 1 ? t[1].S.ToUpperInvariant() : "";
		switch (w0)
		{
			case "SET" when t.Count > 1 && t[1].K == 'w': r.Special = "set"; r.Arg = string.Join(" ", t.Select(x => x.S.ToUpperInvariant())); return r;
			case "BEGIN" when w1 is "TRAN" or "TRANSACTION": r.Special = "begin"; return r;
			case "COMMIT": r.Special = "commit"; return r;
			case "ROLLBACK": r.Special = "rollback"; r.Arg = t.Count > 2 ? t[2].U : null; return r;
			case "SAVE": r.Special = "save"; r.Arg = t[^1].U; return r;
			case "BACKUP": { int k = Find(t, 0, t.Count, "DISK"); r.Special = "backup"; r.Arg = k > 0 && k + 2 < t.Count ? (t[k + 2].K == 'v' ? t[k + 2].S : t[k + 2].U) : null; return r; }
			// PRINT and USE do nothing here, whereas SQL Server returns PRINT text as an
			// informational message and USE switches the current database.
			case "PRINT" or "USE": r.Special = "nop"; return r;
			// EXEC always fails in this stub, whereas SQL Server runs the stored procedure.
			case "EXEC" or "EXECUTE": throw new SqlError(2812, "stored procedure not supported: " + (t.Count > 1 ? t[1].U : ""));
			// TRUNCATE becomes a plain DELETE, so an IDENTITY column keeps counting from its last
			// value, whereas SQL Server's TRUNCATE TABLE resets it to the seed.
			case "TRUNCATE": t.RemoveRange(0, 2); t.InsertRange(0, [W("DELETE"), W("FROM")]); break;
			// Constraint changes, CHECK/NOCHECK and ALTER COLUMN are accepted and ignored, unlike
			// SQL Server, which changes the table.
			case "ALTER" when Find(t, 0, t.Count, "CONSTRAINT", "CHECK", "NOCHECK") >= 0 || t.Count > 3 && t[3].W("ALTER"): r.Special = "nop"; return r;
			case "DROP" when w1 == "INDEX" && Find(t, 0, t.Count, "ON") is var on && on > 0: t.RemoveRange(on, t.Count - on); break;
		}

		for (int i = 0; i < t.Count; i++)
		{
			var k = t[i]; bool call = i + 1 < t.Count && t[i + 1].P("(");
			string u = k.S.ToUpperInvariant();
			if (k.K == 'v')
			{
				var rep = u switch { "@@IDENTITY" => Ident, "@@ROWCOUNT" => "changes()", _ => null };
				if (rep != null) Splice(t, i, 1, rep);
				continue;
			}
			if (k.P("(") && i > 0)
			{
				int c = Close(t, i);
				if (c - i == 2 && t[i + 1].W("max")) t[i + 1] = new('n', "-1");
				else if (c > i + 1 && Range(t, i + 1, c).All(x => x.P(",") || x.K == 'w' && TableHints.Contains(x.S)))
				{ bool with = t[i - 1].W("WITH"); t.RemoveRange(with ? i - 1 : i, c - i + (with ? 2 : 1)); i -= with ? 2 : 1; }
				continue;
			}
			if (k.K != 'w') continue;
			switch (u)
			{
				case "ISNULL" when call: t[i] = W("IFNULL"); break;
				case "LEN" when call: t[i] = W("LENGTH"); break;
				case "LEFT" or "RIGHT" when call: t[i] = W("t" + u.ToLowerInvariant()); break;
				case "GETDATE" or "SYSDATETIME" or "GETUTCDATE" when call: Splice(t, i, 3, u == "GETUTCDATE" ? Now.Replace("()", "(1)") : Now); break;
				case "CURRENT_TIMESTAMP": Splice(t, i, 1, Now); break;
				case "SCOPE_IDENTITY" when call: Splice(t, i, 3, Ident); break;
				case "IDENT_CURRENT" when call:
					var n = Regex.Replace(t[i + 2].U, @"^(\[?dbo\]?\.)|[\[\]]", "", RegexOptions.IgnoreCase).Replace("'", "''");
					Splice(t, i, Close(t, i + 1) - i + 1, $"CAST(IFNULL((SELECT seq FROM sqlite_sequence WHERE name = '{n}' COLLATE NOCASE), 1) AS numeric(38,0))");
					break;
				case "DATEADD" or "DATEDIFF" or "DATEPART" when call && t[i + 2].K == 'w': t[i + 2] = new('s', $"'{t[i + 2].S}'"); break;
				case "CONVERT" when call:
					{
						int c = Close(t, i + 1); var its = Items(t, i + 2, c);
						var e = new List<Tok> { W("CAST"), P("(") };
						if (its.Count > 2) { e.AddRange([W("tconvert"), P("(")]); e.AddRange(Range(t, its[1].a, its[2].b)); e.Add(P(")")); }
						else e.AddRange(Range(t, its[1].a, its[1].b));
						e.Add(W("AS")); e.AddRange(Range(t, its[0].a, its[0].b)); e.Add(P(")"));
						t.RemoveRange(i, c - i + 1); t.InsertRange(i, e);
						break;
					}
				case "INSERT" when i + 1 < t.Count && !t[i + 1].W("INTO"): t.Insert(i + 1, W("INTO")); break;
				case "INFORMATION_SCHEMA" when i + 2 < t.Count && t[i + 1].P("."):
					Splice(t, i, 3, t[i + 2].W("COLUMNS")
						? "(SELECT m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table')"
						: "(SELECT name COLLATE NOCASE AS TABLE_NAME FROM sqlite_master WHERE type IN ('table', 'view'))");
					break;
				// Every collation name becomes NOCASE if it contains _CI and BINARY otherwise, so
				// the accent, kana and width sensitivity of SQL Server collations is lost.
				case "COLLATE" when i + 1 < t.Count: t[i + 1] = W(t[i + 1].U.Contains("_CI", StringComparison.OrdinalIgnoreCase) || t[i + 1].W("NOCASE") ? "NOCASE" : "BINARY"); break;
			}
		}
		if (t.Count > 2 && t[^2].W("FOR") && t[^1].W("BROWSE")) { t.RemoveRange(t.Count - 2, 2); r.Browse = true; }
		// A trailing OPTION(...) query-hint clause is removed and has no effect here, unlike SQL
		// Server, which applies those hints.
		if (Find(t, 0, t.Count, "OPTION") is var opt && opt > 0 && opt + 1 < t.Count && t[opt + 1].P("(") && Close(t, opt + 1) == t.Count - 1) t.RemoveRange(opt, t.Count - opt);

		// TOP n -> LIMIT n at the end of the (sub)query
		for (int i = 1; i + 1 < t.Count; i++)
			if (t[i].W("TOP") && (t[i - 1].W("SELECT") || t[i - 1].W("DISTINCT") || t[i - 1].W("ALL")))
			{
				int e = t[i + 1].P("(") ? Close(t, i + 1) : i + 1; var lim = Range(t, i + 1, e + 1);
				t.RemoveRange(i, e - i + 1);
				int j = i; for (int d = 0; j < t.Count; j++) if (t[j].P("(")) d++; else if (t[j].P(")") && d-- == 0) break;
				t.Insert(j, W("LIMIT")); t.InsertRange(j + 1, lim);
			}

		// '+' in an expression with a string operand joins strings
		var plus = new List<(int i, int seg)>(); var str = new HashSet<int>(); var stack = new Stack<int>(); int sg = 0, nx = 1;
		for (int i = 0; i < t.Count; i++)
		{
			var k = t[i];
			if (k.P("(")) { stack.Push(sg); sg = nx++; }
			else if (k.P(")")) sg = stack.Count > 0 ? stack.Pop() : 0;
			else if (k.P("+")) plus.Add((i, sg));
			else if (k.K == 's' || k.K == 'w' && i + 1 < t.Count && t[i + 1].P("(") && (StrFn.Contains(k.S) || k.W("CAST") && IsChar(t[Close(t, i + 1) - 1].S) || k.W("CAST") && t[Close(t, i + 1) - 1].P(")") && IsChar(t[Close(t, i + 1) - 4].S))) str.Add(sg);
			else if (k.K == 'p' && k.S is "," or "=" or "<" or ">" or "<=" or ">=" or "<>" or "!=" || k.K == 'w' && Kw.Contains(k.S)) sg = nx++;
		}
		foreach (var (i, s) in plus) if (str.Contains(s)) t[i] = P("||");

		string extra = "";
		if (w0 == "UPDATE") UpdateFrom(t);
		else if (w0 == "DELETE") DeleteFrom(t);
		else if (w0 == "CREATE" && w1 == "TABLE") extra = CreateTable(t);
		else if (w0 == "CREATE" && Find(t, 0, t.Count, "INDEX") > 0)
		{
			// CLUSTERED and NONCLUSTERED are removed, so no index sets the order in which rows are
			// stored, as a SQL Server clustered index does.
			t.RemoveAll(x => x.W("CLUSTERED") || x.W("NONCLUSTERED"));
			int on = Find(t, 0, t.Count, "ON"), c = Close(t, on + 2); t.RemoveRange(c + 1, t.Count - c - 1);
		}
		else if (w0 == "ALTER" && t.Count > 4 && t[3].W("ADD"))
		{
			string ident = null, ts = null; long seed = 1; var head = Join(Range(t, 0, 4));
			r.Sql = string.Join(";\n", Items(t, 4, t.Count).Select(x => head + " " + Join(ColDef(Range(t, x.a, x.b), ref ident, ref ts, ref seed))));
			return r;
		}
		SelectList(t, r);
		// CAST(x AS type): keep the T-SQL type (a hint for the result column) but give SQLite an affinity it converts well to
		for (int i = 0; i + 1 < t.Count; i++)
			if (t[i].W("CAST") && t[i + 1].P("("))
			{
				int c = Close(t, i + 1), a = -1;
				for (int j = i + 2, d = 0; j < c; j++) if (t[j].P("(")) d++; else if (t[j].P(")")) d--; else if (d == 0 && t[j].W("AS")) a = j;
				if (a < 0 || a + 1 >= c) continue;
				var m = t[a + 1].S.ToLowerInvariant() switch
				{
					"datetime" or "smalldatetime" or "date" or "datetime2" or "time" or "datetimeoffset" or "uniqueidentifier" => "TEXT",
					"varbinary" or "binary" or "image" or "timestamp" or "rowversion" => "BLOB",
					_ => null
				};
				if (m != null) { t.RemoveRange(a + 1, c - a - 1); t.Insert(a + 1, W(m)); }
			}
		r.Sql = Join(t) + extra;
		return r;
	}

	/// <summary>Result-column type hints from the outer select list: CAST/CONVERT type, COUNT → int, aggregate of a column → "?column".</summary>
	static void SelectList(List<Tok> t, Tr r)
	{
		int s = Find(t, 0, t.Count, "SELECT");
		if (s < 0 || s > 0 && !t[0].W("WITH")) return;
		int i = s + 1; if (i < t.Count && (t[i].W("DISTINCT") || t[i].W("ALL"))) i++;
		int end = Find(t, i, t.Count, "FROM", "WHERE", "GROUP", "ORDER", "UNION", "HAVING", "INTO", "LIMIT", "EXCEPT", "INTERSECT");
		foreach (var (a, b) in Items(t, i, end < 0 ? t.Count : end))
		{
			if (b - a > 2 && t[a].K is 'w' or 'i' or 's' && t[a + 1].P("="))
			{ var n = new Tok('i', Q(t[a].U)); t.RemoveRange(a, 2); t.Insert(b - 2, W("AS")); t.Insert(b - 1, n); }
			var it = Range(t, a, b);
			if (it.Count > 0 && it[^1].P("*")) return;
			int e = it.Count;
			if (e > 2 && it[e - 2].W("AS")) e -= 2;
			else if (e > 1 && (it[e - 1].K == 'i' || it[e - 1].K == 'w' && !it[e - 1].W("END")) && (it[e - 2].K != 'p' || it[e - 2].P(")"))) e--;
			var core = it.GetRange(0, e); string hint = null;
			r.NoName.Add(e == it.Count && !(e == 1 && it[0].Id || e == 3 && it[1].P(".") && it[2].Id));
			while (core.Count > 2 && core[0].P("(") && Close(core, 0) == core.Count - 1) core = core[1..^1];
			while (core.Count >= 3 && core[0].K == 'w' && core[1].P("(") && Close(core, 1) == core.Count - 1)
			{
				var f = core[0].S.ToUpperInvariant();
				if (f is "DATEADD" or "TCONVERT") { hint = f == "DATEADD" ? "datetime" : null; break; }
				if (f == "CAST") { int x = core.FindLastIndex(y => y.W("AS")); hint = string.Concat(core.Skip(x + 1).SkipLast(1).Select(y => y.S)); break; }
				if (f is "COUNT" or "COUNT_BIG") { hint = f == "COUNT" ? "int" : "bigint"; break; }
				if (f is not ("SUM" or "MIN" or "MAX" or "AVG" or "IFNULL" or "COALESCE" or "ABS" or "ROUND")) break;
				var args = Items(core, 2, core.Count - 1); core = Range(core, args[0].a, args[0].b);
			}
			if (hint == null && core.Count is 1 or 3 && core[^1].Id && (core.Count == 1 || core[1].P("."))) hint = "?" + core[^1].U;
			r.Hints.Add(hint);
		}
	}

	/// <summary>FROM-clause items: (join prefix start, table ref start, ON index or -1, end).</summary>
	static List<(int j, int r, int on, int e)> FromItems(List<Tok> t, int a, int end)
	{
		var items = new List<(int, int, int, int)>(); int j = a, rr = a, on = -1;
		for (int i = a, d = 0; i <= end; i++)
		{
			if (i == end || d == 0 && (t[i].P(",") || t[i].K == 'w' && JoinKw.Contains(t[i].S)))
			{
				if (i > rr) items.Add((j, rr, on, i));
				if (i == end) break;
				j = i; while (i < end && (t[i].P(",") || t[i].K == 'w' && JoinKw.Contains(t[i].S))) i++;
				rr = i--; on = -1; continue;
			}
			if (t[i].P("(")) d++; else if (t[i].P(")")) d--; else if (d == 0 && t[i].W("ON")) on = i;
		}
		return items;
	}

	static int Match(List<Tok> t, List<(int j, int r, int on, int e)> items, string target)
	{
		for (int x = 0; x < items.Count; x++)
		{
			var (_, r, on, e) = items[x]; int last = (on < 0 ? e : on) - 1;
			bool alias = last > r && t[last].Id && !t[last - 1].P(".");
			if (t[alias ? last : r].U.Equals(target, StringComparison.OrdinalIgnoreCase)) return x;
		}
		return -1;
	}

	/// <summary>UPDATE a SET c = e FROM T a JOIN ... [WHERE w] → UPDATE T SET c = j.v FROM (SELECT a.rowid AS rid, e AS v FROM T a JOIN ... [WHERE w]) j WHERE T.rowid = j.rid.</summary>
	static void UpdateFrom(List<Tok> t)
	{
		int set = Find(t, 0, t.Count, "SET"); if (set < 0) return;
		int from = Find(t, set, t.Count, "FROM"), where = from < 0 ? -1 : Find(t, from, t.Count, "WHERE");
		var items = from < 0 ? [] : FromItems(t, from + 1, where < 0 ? t.Count : where); int m = Match(t, items, t[1].U);
		var its = Items(t, set + 1, from < 0 ? (Find(t, set, t.Count, "WHERE") is var w && w > 0 ? w : t.Count) : from);
		if (m < 0) { for (int x = its.Count - 1; x >= 0; x--) if (t[its[x].a + 1].P(".")) t.RemoveRange(its[x].a, 2); return; }
		string real = t[items[m].r].S, sel = $"SELECT {Q(t[1].U)}.rowid AS __rid";
		var sb = new StringBuilder($"UPDATE {real} SET ");
		for (int x = 0; x < its.Count; x++)
		{
			int eq = t.FindIndex(its[x].a, y => y.P("="));
			sb.Append($"{(x > 0 ? ", " : "")}{t[eq - 1].S} = __j.__{x}"); sel += $", {Join(Range(t, eq + 1, its[x].b))} AS __{x}";
		}
		sb.Append($" FROM ({sel} FROM {Join(Range(t, from + 1, t.Count))}) AS __j WHERE {real}.rowid = __j.__rid");
		t.Clear(); t.AddRange(Lex(sb.ToString()));
	}

	/// <summary>DELETE [FROM] a FROM T a JOIN ... → DELETE FROM T WHERE rowid IN (SELECT a.rowid FROM T a JOIN ...).</summary>
	static void DeleteFrom(List<Tok> t)
	{
		int i = t.Count > 1 && t[1].W("FROM") ? 2 : 1;
		if (i + 1 >= t.Count || !t[i].Id || !t[i + 1].W("FROM")) return;
		int where = Find(t, i + 2, t.Count, "WHERE");
		var items = FromItems(t, i + 2, where < 0 ? t.Count : where); int m = Match(t, items, t[i].U);
		if (m < 0) return;
		var sql = $"DELETE FROM {t[items[m].r].S} WHERE rowid IN (SELECT {Q(t[i].U)}.rowid FROM {Join(Range(t, i + 2, t.Count))})";
		t.Clear(); t.AddRange(Lex(sql));
	}

	/// <summary>Column definition: IDENTITY → INTEGER PRIMARY KEY AUTOINCREMENT, text → COLLATE NOCASE, timestamp noted.</summary>
	static List<Tok> ColDef(List<Tok> c, ref string ident, ref string ts, ref long seed)
	{
		if (c.Count < 2) return c;
		if (c[1].K == 'i') c[1] = W(c[1].U);
		int te = c.Count > 2 && c[2].P("(") ? Close(c, 2) + 1 : 2; bool id = false;
		string ty = c[1].S.ToLowerInvariant();
		for (int i = te; i < c.Count; i++)
		{
			if (c[i].W("IDENTITY"))
			{
				int e = i; if (i + 1 < c.Count && c[i + 1].P("(")) { e = Close(c, i + 1); long.TryParse(c[i + 2].S, out seed); }
				c.RemoveRange(i--, e - i); id = true;
			}
			else if (c[i].W("CLUSTERED") || c[i].W("NONCLUSTERED") || c[i].W("ROWGUIDCOL") || c[i].W("SPARSE")) c.RemoveAt(i--);
			else if (c[i].W("NOT") && i + 2 < c.Count && c[i + 1].W("FOR")) c.RemoveRange(i--, 3);
			else if (c[i].W("PERSISTED")) c[i] = W("STORED");
			else if (c[i].W("DEFAULT") && i + 2 < c.Count && c[i + 1].K == 'w' && c[i + 2].P("(")) { c.Insert(Close(c, i + 2) + 1, P(")")); c.Insert(i + 1, P("(")); }
		}
		if (id)
		{
			ident = c[0].U;
			int pk = c.FindIndex(x => x.W("PRIMARY")); if (pk > 0) c.RemoveRange(pk, 2);
			c.RemoveRange(1, te - 1); c.InsertRange(1, Lex("INTEGER PRIMARY KEY AUTOINCREMENT"));
		}
		else if (ty is "timestamp" or "rowversion")
		{
			ts = c[0].U; int nn = c.FindIndex(x => x.W("NOT")); if (nn > 0 && c[nn + 1].W("NULL")) c.RemoveRange(nn, 2);
		}
		else if ((IsChar(ty) || ty == "uniqueidentifier") && !c.Any(x => x.W("COLLATE"))) c.InsertRange(te, [W("COLLATE"), W("NOCASE")]);
		// money and decimal get REAL affinity, so that whole amounts are not stored (and divided) as integers
		else if (ty is "money" or "smallmoney" or "decimal" or "numeric") c.Insert(2, W("float"));
		return c;
	}

	static string CreateTable(List<Tok> t)
	{
		string name = t[2].U; bool temp = name.StartsWith('#');
		int open = 3, close = Close(t, open);
		var items = Items(t, open + 1, close).Select(x => Range(t, x.a, x.b)).ToList();
		string ident = null, ts = null; long seed = 1;
		var cons = new List<List<Tok>>(); var defs = new List<List<Tok>>();
		foreach (var it in items)
			if (it.Count > 0 && it[0].K == 'w' && it[0].S.ToUpperInvariant() is "CONSTRAINT" or "PRIMARY" or "UNIQUE" or "FOREIGN" or "CHECK") cons.Add(it);
			else defs.Add(ColDef(it, ref ident, ref ts, ref seed));
		for (int x = 0; x < cons.Count; x++)
		{
			var c = cons[x];
			c.RemoveAll(y => y.W("CLUSTERED") || y.W("NONCLUSTERED"));
			int w = c.FindIndex(y => y.W("WITH")); if (w > 0 && w + 1 < c.Count && c[w + 1].P("(")) c.RemoveRange(w, Close(c, w + 1) - w + 1);
			if (c.Count > 2 && c[^2].W("ON") && !(c[^1].W("DELETE") || c[^1].W("UPDATE"))) c.RemoveRange(c.Count - 2, 2);
			int pk = c.FindIndex(y => y.W("PRIMARY"));
			if (ident != null && pk >= 0)
			{
				var keys = Range(c, pk + 3, Close(c, pk + 2)).Where(y => y.Id && !y.W("ASC") && !y.W("DESC")).ToList();
				if (keys.Count == 1 && keys[0].U.Equals(ident, StringComparison.OrdinalIgnoreCase)) { cons.RemoveAt(x--); continue; }
				c.RemoveAt(pk); c[pk] = W("UNIQUE");
			}
		}
		if (ident != null)
			foreach (var d in defs.Where(d => !d[0].U.Equals(ident, StringComparison.OrdinalIgnoreCase)))
				if (d.FindIndex(y => y.W("PRIMARY")) is var p && p > 0) { d.RemoveAt(p); d[p] = W("UNIQUE"); }
		var nt = new List<Tok> { W("CREATE") }; if (temp) nt.Add(W("TEMP"));
		nt.AddRange([W("TABLE"), t[2], P("(")]);
		foreach (var d in defs.Concat(cons)) { if (nt.Count > 4 + (temp ? 1 : 0)) nt.Add(P(",")); nt.AddRange(d); }
		nt.Add(P(")")); t.Clear(); t.AddRange(nt);
		var sb = new StringBuilder();
		if (ident != null && seed != 1) sb.Append($";\nINSERT INTO sqlite_sequence(name, seq) VALUES ('{name.Replace("'", "''")}', {seed - 1})");
		if (ts != null)
		{
			string q = Q(name), set = $"UPDATE __ts SET v = v + 1; UPDATE {q} SET {Q(ts)} = (SELECT unhex(printf('%016X', v)) FROM __ts) WHERE rowid = NEW.rowid; END";
			sb.Append(";\nCREATE TABLE IF NOT EXISTS __ts(v INTEGER); INSERT INTO __ts SELECT 0 WHERE NOT EXISTS (SELECT 1 FROM __ts)");
			sb.Append($";\nCREATE TRIGGER {Q(name + "__tsi")} AFTER INSERT ON {q} BEGIN {set};\nCREATE TRIGGER {Q(name + "__tsu")} AFTER UPDATE ON {q} BEGIN {set}");
		}
		return sb.ToString();
	}
}
