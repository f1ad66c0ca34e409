// Test stand-in for Microsoft SQL Server: a TDS listener on 127.0.0.1 that hands every statement to SQLite.
// Usage: SqlServer --port 14330 [--data DIR]   (--port 0 picks a free port; prints "listening on 127.0.0.1:PORT")
using System.Net;
using System.Net.Sockets;
using System.Text;
namespace SqlServer;

static class Program
{
	static void Main(string[] a)
	{
		int port = 14330;
		for (int i = 0; i + 1 < a.Length; i++)
			if (a[i] == "--port") port = int.Parse(a[++i]); else if (a[i] == "--data") Db.Dir = a[++i];
		Db.Dir ??= Directory.CreateTempSubdirectory("sqlserver-").FullName;
		Directory.CreateDirectory(Db.Dir);
		var l = new TcpListener(IPAddress.Loopback, port);
		l.Start();
		Console.WriteLine($"listening on 127.0.0.1:{((IPEndPoint)l.LocalEndpoint).Port}");
		Console.Out.Flush();
		while (true)
		{
			var c = l.AcceptTcpClient(); c.NoDelay = true;
			new Thread(() => new Session(c).Run()) { IsBackground = true }.Start();
		}
	}
}

/// <summary>One client connection: PRELOGIN, LOGIN7, SQL batch, RPC sp_executesql, transaction manager, attention.</summary>
sealed class Session(TcpClient tcp)
{
	readonly NetworkStream s = tcp.GetStream();
	readonly Out o = new();
	int size = 4096, next = 4096;
	Db db;

	public void Run()
	{
		try
		{
			using (tcp)
				while (Read() is (var type, var st, { } m))
				{
					try { Handle(type, st, new Rd(m)); }
					catch (Exception e) { o.Error(e is SqlError q ? q.Num : 50000, e.Message); o.Done(0xFD, 2, 0, 0); }
					o.Send(s, size); size = next;
				}
		}
		catch (Exception e) when (e is IOException or SocketException) { }
		catch (Exception e) { Console.Error.WriteLine(e); }
		finally { db?.Dispose(); }
	}

	(int, int, byte[]) Read()
	{
		var ms = new MemoryStream(); var h = new byte[8]; int type, first = -1, st;
		do
		{
			if (s.ReadAtLeast(h, 8, false) < 8) return (0, 0, null);
			type = h[0]; st = h[1]; if (first < 0) first = st;
			var p = new byte[(h[2] << 8 | h[3]) - 8];
			if (s.ReadAtLeast(p, p.Length, false) < p.Length) return (0, 0, null);
			ms.Write(p);
		} while ((st & 1) == 0);
		return (type, first, ms.ToArray());
	}

	void Handle(int type, int st, Rd r)
	{
		if ((st & 8) != 0) db?.Reset();
		if (type is 1 or 3 or 14) r.P = BitConverter.ToInt32(r.M, 0); // skip ALL_HEADERS
		switch (type)
		{
			case 0x12: // PRELOGIN: version, encryption not supported, instance ok, no MARS
				(int t, byte[] d)[] opts = [(0, [16, 0, 0x07, 0xD0, 0, 0]), (1, [2]), (2, [0]), (4, [0])];
				int off = opts.Length * 5 + 1;
				foreach (var (t, d) in opts) { o.B(t); o.B(off >> 8); o.B(off); o.B(0); o.B(d.Length); off += d.Length; }
				o.B(0xFF); foreach (var (_, d) in opts) o.Raw(d);
				break;
			case 0x10: // LOGIN7
				// The LOGIN7 user name and password are never checked here, unlike SQL Server,
				// which rejects a login it cannot authenticate.
				int ps = Math.Clamp(BitConverter.ToInt32(r.M, 8), 512, 32767);
				// An empty database name opens master in this stub, whereas SQL Server uses the
				// login's default database.
				var name = r.At(68); if (name == "") name = "master";
				try { db = Db.Open(name); }
				catch (Exception e) { o.Error(4060, e.Message, 14); o.Done(0xFD, 2, 0, 0); return; }
				o.Env(1, name, "master"); o.EnvB(7, Out.Coll, []); o.Env(4, ps.ToString(), "4096"); o.LoginAck(); o.Done(0xFD, 0, 0, 0);
				next = ps;
				break;
			case 1: db.Batch(Encoding.Unicode.GetString(r.M, r.P, r.M.Length - r.P), null, o, false); break;
			case 3: Rpc(r); break;
			case 14:
				switch (r.U16())
				{
					case 5: db.Begin(o); break;
					case 7: db.Commit(o); break;
					case 8: var n = r.BStr(); db.Rollback(o, n == "" ? null : n); break;
					case 9: db.Save(r.BStr()); break;
					default: throw new SqlError(50000, "unsupported transaction manager request");
				}
				o.Done(0xFD, 0, 0, 0);
				break;
			case 6: o.Done(0xFD, 0x20, 0, 0); break;
			default: throw new SqlError(50000, $"unsupported request type {type}");
		}
	}

	void Rpc(Rd r)
	{
		// sp_executesql is the only procedure run here, whereas SQL Server executes any stored
		// procedure, whether it is named or given by id.
		int nl = r.U16(); string name = nl == 0xFFFF ? (r.U16() is var id && id == 10 ? "sp_executesql" : "procedure id " + id) : r.Str(nl);
		r.U16();
		if (!name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
		{ o.Error(2812, "stored procedure not supported: " + name); o.Done(0xFE, 2, 0, 0); return; }
		string stmt = ""; var prm = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		for (int i = 0; r.More; i++)
		{
			var pn = r.BStr(); r.U8(); var v = r.Param();
			if (i == 0) stmt = v as string ?? ""; else if (i > 1) prm[pn] = v;
		}
		db.Batch(stmt, prm, o, true);
	}
}
