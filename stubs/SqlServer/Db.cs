// Test stand-in for Microsoft SQL Server: one SQLite file per database; runs the translated statements and writes TDS results.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;
namespace SqlServer;

sealed class Db : IDisposable
{
	public static string Dir;
	static readonly bool Log = Environment.GetEnvironmentVariable("SQLSERVER_LOG") == "1";
	static readonly object InitLock = new();
	readonly SqliteConnection c;
	readonly sqlite3 h;
	bool fmt, browse;
	int tran; long tranId;
	Dictionary<string, Dictionary<string, string>> cols; // table -> column -> declared type
	byte[] Desc => BitConverter.GetBytes(tranId);

	/// <summary>Opens database NAME; on first use creates it from rms.sql and Schema.sql beside the program.</summary>
	public static Db Open(string name)
	{
		if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) throw new SqlError(4060, $"Cannot open database \"{name}\".");
		var path = Path.Combine(Dir, name + ".db");
		// A database missing on disk is built here from the scripts and moved into place, where
		// SQL Server refuses to open one that does not exist (error 4060).
		lock (InitLock)
			if (!File.Exists(path))
			{
				var tmp = path + ".new"; File.Delete(tmp);
				using (var d = new Db(tmp))
					foreach (var f in new[] { "rms.sql", "Schema.sql" })
					{
						var p = Path.Combine(AppContext.BaseDirectory, f); if (!File.Exists(p)) continue;
						try { foreach (var st in Sql.Split(File.ReadAllText(p))) d.Run(st, new(), new Out(), 0xFD); }
						catch (Exception e) { throw new SqlError(50000, $"{f}: {e.Message}"); }
					}
				File.Move(tmp, path);
			}
		return new Db(path);
	}

	Db(string path)
	{
		c = new SqliteConnection($"Data Source={path};Pooling=False"); c.Open(); h = c.Handle;
		Exec0("PRAGMA journal_mode=WAL; PRAGMA busy_timeout=15000; PRAGMA foreign_keys=ON; PRAGMA synchronous=OFF");
		Fn.Register(c);
	}

	public void Dispose() { if (tran > 0) Reset(); c.Dispose(); }

	void Exec0(string sql) { if (raw.sqlite3_exec(h, sql, out var err) != 0) throw new SqlError(50000, err); }

	public void Reset() { if (tran > 0 && raw.sqlite3_get_autocommit(h) == 0) Exec0("ROLLBACK"); tran = 0; fmt = browse = false; }
	public void Begin(Out o) { if (tran++ == 0) { Exec0("BEGIN"); tranId++; o.EnvB(8, Desc, []); } }
	public void Save(string name) => Exec0("SAVEPOINT " + Sql.Q(name));
	public void Commit(Out o)
	{
		if (tran == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
		if (--tran == 0) { if (raw.sqlite3_get_autocommit(h) == 0) Exec0("COMMIT"); o.EnvB(9, [], Desc); }
	}
	public void Rollback(Out o, string save)
	{
		if (save != null) { Exec0("ROLLBACK TO " + Sql.Q(save)); return; }
		if (tran == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
		tran = 0; if (raw.sqlite3_get_autocommit(h) == 0) Exec0("ROLLBACK"); o.EnvB(10, [], Desc);
	}

	/// <summary>Runs a batch (or sp_executesql text with its parameters); an error ends the batch with an ERROR token.</summary>
	public void Batch(string text, Dictionary<string, object> prm, Out o, bool rpc)
	{
		int tok = rpc ? 0xFF : 0xFD, start = o.Len;
		// Any error ends the rest of the batch, whereas SQL Server goes on to the next statement
		// after many statement-level errors, such as a constraint violation.
		try { foreach (var st in Sql.Split(text)) Run(st, prm ?? new(StringComparer.OrdinalIgnoreCase), o, tok); }
		catch (Exception e) { o.Error(e is SqlError s ? s.Num : 50000, e.Message); o.Done(tok, 2, 0, 0); }
		if (rpc) { o.B(0x79); o.I32(0); o.Done(0xFE, 0, 0, 0); }
		else if (o.Len == start) o.Done(0xFD, 0, 0, 0);
	}

	void Run(List<Tok> toks, Dictionary<string, object> prm, Out o, int tok)
	{
		var r = Sql.Translate(toks);
		switch (r.Special)
		{
			case null: Exec(r, prm, o, tok); return;
			// Any other SET reaching this case is accepted without effect, unlike SQL Server,
			// where options such as DATEFIRST or XACT_ABORT apply.
			case "set":
				if (r.Arg.StartsWith("SET FMTONLY ")) fmt = r.Arg.EndsWith(" ON");
				else if (r.Arg.StartsWith("SET NO_BROWSETABLE ")) browse = r.Arg.EndsWith(" ON");
				break;
			case "begin": Begin(o); break;
			case "commit": Commit(o); break;
			case "rollback": Rollback(o, r.Arg); break;
			case "save": Save(r.Arg); break;
			case "backup":
				var p = r.Arg != null && r.Arg.StartsWith('@') ? prm.GetValueOrDefault(r.Arg) as string : r.Arg;
				if (string.IsNullOrEmpty(p)) throw new SqlError(3201, "BACKUP DATABASE needs TO DISK = 'path'");
				// Makes a SQLite copy of the file through VACUUM INTO, not a SQL Server backup,
				// and deletes an existing file first, where SQL Server by default appends.
				File.Delete(p); Exec0($"VACUUM INTO '{p.Replace("'", "''")}'");
				break;
		}
		o.Done(tok, 1, 0, 0);
	}

	SqlError Err(string sql = null)
	{
		int ext = raw.sqlite3_extended_errcode(h);
		// Unique-index and primary-key violations both give 2627, where SQL Server uses 2601 for a
		// unique index; any plain SQLite error, a missing table included, gives 102 rather than
		// SQL Server's 208.
		int num = ext switch { 2067 or 1555 => 2627, 787 => 547, 1299 => 515, 1 => 102, _ => 50000 };
		return new SqlError(num, raw.sqlite3_errmsg(h).utf8_to_string() + (sql != null ? " [" + sql + "]" : ""));
	}

	bool Step(sqlite3_stmt st) => raw.sqlite3_step(st) switch { 100 => true, 101 => false, _ => throw Err() };

	static object Get(sqlite3_stmt st, int i) => raw.sqlite3_column_type(st, i) switch
	{
		1 => raw.sqlite3_column_int64(st, i),
		2 => raw.sqlite3_column_double(st, i),
		3 => raw.sqlite3_column_text(st, i).utf8_to_string(),
		4 => raw.sqlite3_column_blob(st, i).ToArray(),
		_ => null
	};

	List<object[]> Rows(string sql)
	{
		var rows = new List<object[]>();
		if (raw.sqlite3_prepare_v2(h, sql, out var st) != 0) throw Err(sql);
		using (st) while (Step(st)) rows.Add(Enumerable.Range(0, raw.sqlite3_column_count(st)).Select(i => Get(st, i)).ToArray());
		return rows;
	}

	void Exec(Tr r, Dictionary<string, object> prm, Out o, int tok)
	{
		string sql = r.Sql;
		if (Log) Console.Error.WriteLine($"[{Path.GetFileName(c.DataSource)}] {sql}" + string.Concat(prm.Select(x => $" {x.Key}={x.Value ?? "NULL"}")));
		if (Regex.IsMatch(sql, @"^\s*(CREATE|DROP|ALTER)\b", RegexOptions.IgnoreCase)) cols = null;
		while (!string.IsNullOrWhiteSpace(sql))
		{
			if (raw.sqlite3_prepare_v2(h, sql, out var st, out var tail) != 0) throw Err(sql);
			var verb = Regex.Match(sql, @"^\s*(\w+)").Groups[1].Value.ToUpperInvariant();
			sql = tail;
			if (st == null || st.IsInvalid) continue;
			using (st)
			{
				for (int i = 1, n = raw.sqlite3_bind_parameter_count(st); i <= n; i++)
				{
					var name = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string();
					if (name == null || !prm.TryGetValue(name, out var v)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
					// Decimal values are bound as double, so digits beyond double precision are
					// lost, where SQL Server keeps decimal parameters exact.
					_ = v switch
					{
						null => raw.sqlite3_bind_null(st, i),
						bool b => raw.sqlite3_bind_int64(st, i, b ? 1 : 0),
						long l => raw.sqlite3_bind_int64(st, i, l),
						double d => raw.sqlite3_bind_double(st, i, d),
						decimal m => raw.sqlite3_bind_double(st, i, (double)m),
						DateTime t => raw.sqlite3_bind_text(st, i, Fn.Fmt(t)),
						Guid g => raw.sqlite3_bind_text(st, i, g.ToString().ToUpperInvariant()),
						byte[] y => raw.sqlite3_bind_blob(st, i, y),
						_ => raw.sqlite3_bind_text(st, i, Convert.ToString(v, CultureInfo.InvariantCulture))
					};
				}
				int nc = raw.sqlite3_column_count(st);
				if (nc == 0)
				{
					if (fmt && raw.sqlite3_stmt_readonly(st) == 0) { o.Done(tok, 1, 0, 0); continue; }
					while (Step(st)) { }
					int cmd = verb switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
					o.Done(tok, cmd == 0 ? 1 : 0x11, cmd, cmd == 0 ? 0 : raw.sqlite3_changes(h));
					continue;
				}
				var rows = new List<object[]>();
				while (Step(st)) { var row = new object[nc]; for (int i = 0; i < nc; i++) row[i] = Get(st, i); rows.Add(row); }
				var cs = new List<Col>();
				for (int i = 0; i < nc; i++)
				{
					var col = new Col { Name = i < r.NoName.Count && r.NoName[i] ? "" : raw.sqlite3_column_name(st, i).utf8_to_string() ?? "" };
					string decl = raw.sqlite3_column_decltype(st, i).utf8_to_string(), tbl = raw.sqlite3_column_table_name(st, i).utf8_to_string();
					if (tbl != null)
					{
						col.Table = tbl; col.Base = raw.sqlite3_column_origin_name(st, i).utf8_to_string();
						raw.sqlite3_table_column_metadata(h, null, tbl, col.Base, out string _, out string _, out int nn, out int pk, out int ai);
						col.Null = nn == 0 && ai == 0; col.Key = pk != 0; col.Ident = ai != 0;
					}
					// a NOT NULL column read through an outer join may still be null here
					if (rows.Any(x => x[i] == null)) col.Null = true;
					var hint = i < r.Hints.Count ? r.Hints[i] : null;
					if (hint != null && hint[0] == '?') hint = ColType(r.T, hint[1..]);
					SetType(col, decl ?? hint, rows, i);
					cs.Add(col);
				}
				o.Meta(cs);
				if (browse || r.Browse) o.Browse(cs);
				if (!fmt) foreach (var row in rows) { o.B(0xD1); for (int i = 0; i < nc; i++) o.Val(cs[i], row[i]); }
				o.Done(tok, 0x11, 0xC1, fmt ? 0 : rows.Count);
			}
		}
	}

	/// <summary>Declared type of a column named col in one of the tables that the statement names.</summary>
	string ColType(List<Tok> toks, string col)
	{
		if (cols == null)
		{
			cols = new(StringComparer.OrdinalIgnoreCase);
			foreach (var t in Rows("SELECT name FROM sqlite_master WHERE type IN ('table','view')"))
				cols[(string)t[0]] = Rows($"PRAGMA table_info({Sql.Q((string)t[0])})").GroupBy(x => (string)x[1], StringComparer.OrdinalIgnoreCase)
					.ToDictionary(g => g.Key, g => (string)g.First()[2], StringComparer.OrdinalIgnoreCase);
		}
		foreach (var t in toks)
			if (t.Id && cols.TryGetValue(t.U, out var d) && d.TryGetValue(col, out var ty)) return ty;
		return null;
	}

	static void SetType(Col c, string decl, List<object[]> rows, int i)
	{
		var m = Regex.Match((decl ?? "").ToLowerInvariant(), @"^\s*([a-z_0-9 ]*?)\s*(?:\(\s*(-?\d+|max)\s*(?:,\s*(\d+))?\s*\))?\s*$");
		string b = m.Groups[1].Value.Replace(" float", ""); int a1 = m.Groups[2].Value == "max" ? -1 : int.TryParse(m.Groups[2].Value, out var x) ? x : 0;
		int a2 = int.TryParse(m.Groups[3].Value, out var y) ? y : 0;
		(c.Kind, c.Size) = b switch
		{
			"int" or "integer" => (K.Int, 4), "bigint" => (K.Int, 8), "smallint" => (K.Int, 2), "tinyint" => (K.Int, 1),
			"bit" => (K.Bit, 1), "money" or "smallmoney" => (K.Money, 8), "decimal" or "numeric" => (K.Dec, 17),
			"float" or "double" or "double precision" => (K.Float, 8), "real" => (K.Float, 4),
			"datetime" or "smalldatetime" or "date" or "datetime2" => (K.Date, 8), "uniqueidentifier" => (K.Guid, 16),
			"timestamp" or "rowversion" => (K.Ts, 8),
			"varbinary" or "binary" => (K.Bin, a1 == 0 ? 8000 : a1), "image" or "blob" => (K.Bin, -1),
			"nvarchar" or "varchar" or "nchar" or "char" or "sysname" => (K.Str, a1 == 0 ? 4000 : a1),
			"text" or "ntext" or "xml" => (K.Str, -1),
			_ => Infer(rows, i)
		};
		if (c.Kind == K.Dec) { c.Prec = a1 > 0 ? a1 : 18; c.Scale = a2; }
		// Any string over 4000, declared or stored, is reported as max, so varchar(8000) reads as
		// varchar(max) here, unlike SQL Server.
		if (c.Kind is K.Str && (c.Size > 4000 || rows.Any(rw => rw[i] is string s && s.Length > 4000))) c.Size = -1;
		if (c.Kind is K.Bin && c.Size > 8000) c.Size = -1;
	}

	/// <summary>
	/// Guesses a type from the returned values when no declared type is known; an empty result
	/// gives a 4000-character string, unlike SQL Server, which reports the expression's own type.
	/// </summary>
	static (K, int) Infer(List<object[]> rows, int i)
	{
		bool str = false, dbl = false, lng = false, big = false, blob = false;
		foreach (var r in rows)
			switch (r[i]) { case string: str = true; break; case double: dbl = true; break; case byte[]: blob = true; break; case long l: lng = true; big |= l != (int)l; break; }
		return str ? (K.Str, 4000) : dbl ? (K.Float, 8) : lng ? (K.Int, big ? 8 : 4) : blob ? (K.Bin, -1) : (K.Str, 4000);
	}
}

/// <summary>SQL functions that SQLite lacks or that differ: T-SQL LIKE, date arithmetic, LEFT/RIGHT, CHARINDEX, NEWID, CONVERT styles.</summary>
static class Fn
{
	static readonly ConcurrentDictionary<string, Regex> Likes = new();
	/// <summary>Stored date text, rounded to SQL Server datetime's 1/300 s so that values read back compare equal.</summary>
	public static string Fmt(DateTime d) =>
		d.Date.AddMilliseconds(Math.Round(Math.Round(d.TimeOfDay.Ticks * 3 / 100000.0) * 10 / 3.0)).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

	public static void Register(SqliteConnection c)
	{
		void F(string name, Func<object[], object> f) => c.CreateFunction(name, (object[] a) =>
		{
			for (int i = 0; i < a.Length; i++) if (a[i] is DBNull) a[i] = null;
			return f(a);
		});
		F("like", a => a[0] == null || a[1] == null ? null : Like(Convert.ToString(a[0], CultureInfo.InvariantCulture), a.Length > 2 ? a[2] as string : null).IsMatch(Convert.ToString(a[1], CultureInfo.InvariantCulture)) ? 1L : 0L);
		F("dateadd", a => a[2] == null ? null : Fmt(Add(Part(a[0]), Convert.ToInt32(a[1]), Out.Date(a[2]))));
		F("datediff", a => a[1] == null || a[2] == null ? null : Diff(Part(a[0]), Out.Date(a[1]), Out.Date(a[2])));
		F("datepart", a => a[1] == null ? null : DatePart(Part(a[0]), Out.Date(a[1])));
		F("year", a => a[0] == null ? null : (long)Out.Date(a[0]).Year);
		F("month", a => a[0] == null ? null : (long)Out.Date(a[0]).Month);
		F("day", a => a[0] == null ? null : (long)Out.Date(a[0]).Day);
		F("tleft", a => a[0] is null || a[1] is null ? null : Str(a[0]) is var s ? s[..Math.Clamp(Convert.ToInt32(a[1]), 0, s.Length)] : null);
		F("tright", a => a[0] is null || a[1] is null ? null : Str(a[0]) is var s ? s[(s.Length - Math.Clamp(Convert.ToInt32(a[1]), 0, s.Length))..] : null);
		F("charindex", a => a[0] == null || a[1] == null ? null : (long)Str(a[1]).IndexOf(Str(a[0]), Math.Max(0, (a.Length > 2 ? Convert.ToInt32(a[2]) : 1) - 1), StringComparison.OrdinalIgnoreCase) + 1);
		F("sysnow", a => Fmt(a.Length > 0 ? DateTime.UtcNow : DateTime.Now));
		F("newid", a => Guid.NewGuid().ToString().ToUpperInvariant());
		F("tconvert", a => TConvert(a[0], Convert.ToInt32(a[1])));
	}

	static string Str(object o) => Convert.ToString(o, CultureInfo.InvariantCulture);

	/// <summary>T-SQL LIKE pattern (%, _, [abc], [a-z], [^x], ESCAPE) as a case-insensitive regex.</summary>
	static Regex Like(string p, string esc) => Likes.GetOrAdd(p + "\0" + esc, _ =>
	{
		var sb = new StringBuilder("^");
		for (int i = 0; i < p.Length; i++)
		{
			char ch = p[i]; int e;
			if (esc is { Length: > 0 } && ch == esc[0] && i + 1 < p.Length) sb.Append(Regex.Escape(p[++i].ToString()));
			else if (ch == '%') sb.Append(".*");
			else if (ch == '_') sb.Append('.');
			else if (ch == '[' && (e = p.IndexOf(']', i + 2)) > 0)
			{
				var inner = p[(i + 1)..e]; bool neg = inner.StartsWith('^'); if (neg) inner = inner[1..];
				sb.Append(neg ? "[^" : "[").Append(inner.Replace("\\", "\\\\").Replace("[", "\\[")).Append(']'); i = e;
			}
			else sb.Append(Regex.Escape(ch.ToString()));
		}
		return new Regex(sb.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
	});

	static string Part(object p) => (p as string ?? "").ToLowerInvariant() switch
	{
		"yy" or "yyyy" or "year" => "y", "qq" or "q" or "quarter" => "q", "mm" or "m" or "month" => "M", "dy" or "y" or "dayofyear" => "dy",
		"dd" or "d" or "day" => "d", "wk" or "ww" or "week" => "w", "dw" or "w" or "weekday" => "dw", "hh" or "hour" => "h",
		"mi" or "n" or "minute" => "mi", "ss" or "s" or "second" => "s", "ms" or "millisecond" => "ms", var x => x
	};

	static DateTime Add(string p, int n, DateTime d) => p switch
	{
		"y" => d.AddYears(n), "q" => d.AddMonths(3 * n), "M" => d.AddMonths(n), "w" => d.AddDays(7 * n), "h" => d.AddHours(n),
		"mi" => d.AddMinutes(n), "s" => d.AddSeconds(n), "ms" => d.AddMilliseconds(n), _ => d.AddDays(n)
	};

	static long Diff(string p, DateTime a, DateTime b)
	{
		long T(long unit) => Math.DivRem(b.Ticks, unit).Quotient - Math.DivRem(a.Ticks, unit).Quotient;
		return p switch
		{
			"y" => b.Year - a.Year, "q" => b.Year * 4 + (b.Month - 1) / 3 - a.Year * 4 - (a.Month - 1) / 3, "M" => b.Year * 12 + b.Month - a.Year * 12 - a.Month,
			"w" => (b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).Days / 7,
			"h" => T(TimeSpan.TicksPerHour), "mi" => T(TimeSpan.TicksPerMinute), "s" => T(TimeSpan.TicksPerSecond), "ms" => T(TimeSpan.TicksPerMillisecond),
			_ => (b.Date - a.Date).Days
		};
	}

	/// <summary>
	/// Weekday counts Sunday as 1 and weeks start on Sunday, as under SQL Server's default US
	/// setting; SET DATEFIRST has no effect here.
	/// </summary>
	static long DatePart(string p, DateTime d) => p switch
	{
		"y" => d.Year, "q" => (d.Month - 1) / 3 + 1, "M" => d.Month, "dy" => d.DayOfYear, "dw" => (int)d.DayOfWeek + 1,
		"w" => (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1,
		"h" => d.Hour, "mi" => d.Minute, "s" => d.Second, "ms" => d.Millisecond, _ => d.Day
	};

	static readonly Dictionary<int, string> Styles = new()
	{
		[101] = "MM/dd/yyyy", [103] = "dd/MM/yyyy", [104] = "dd.MM.yyyy", [108] = "HH:mm:ss", [111] = "yyyy/MM/dd", [112] = "yyyyMMdd",
		[120] = "yyyy-MM-dd HH:mm:ss", [121] = "yyyy-MM-dd HH:mm:ss.fff", [23] = "yyyy-MM-dd"
	};

	/// <summary>CONVERT(type, x, style): a stored date formatted in the style, or a string in the style parsed to a stored date.</summary>
	static object TConvert(object v, int style)
	{
		// Styles not listed above and non-string values come back unchanged, where SQL Server
		// formats many more styles and rejects unknown ones.
		if (v is not string s || !Styles.TryGetValue(style, out var f)) return v;
		if (Regex.IsMatch(s, @"^\d{4}-\d\d-\d\d( |T|$)") && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return d.ToString(f, CultureInfo.InvariantCulture);
		return DateTime.TryParseExact(s, f, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? Fmt(d) : v;
	}
}
