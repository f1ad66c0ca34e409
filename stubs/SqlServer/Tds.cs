// Test stand-in for Microsoft SQL Server: TDS 7.4 token writer and request reader. Statements go to SQLite (Db.cs).
using System.Globalization;
using System.Numerics;
using System.Text;
namespace SqlServer;

/// <summary>
/// Decimal columns always declare and send 17 bytes in this stub, while SQL Server sizes decimal
/// data by precision, using 5, 9, 13 or 17 bytes.
/// </summary>
enum K { Int, Bit, Money, Dec, Float, Date, Str, Guid, Bin, Ts }

sealed class Col
{
	public string Name, Table, Base; public K Kind; public int Size = 4, Prec = 18, Scale;
	public bool Null = true, Ident, Key;
}

sealed class SqlError(int num, string msg) : Exception(msg) { public readonly int Num = num; }

/// <summary>Response buffer: tokens, then split into packets of the negotiated size.</summary>
sealed class Out
{
	public static readonly byte[] Coll = [0x09, 0x04, 0xD0, 0x00, 0x34]; // SQL_Latin1_General_CP1_CI_AS
	static readonly DateTime Y1900 = new(1900, 1, 1);
	readonly MemoryStream m = new();
	int lastDone = -1;
	public int Len => (int)m.Length;
	public void B(int b) => m.WriteByte((byte)b);
	public void U16(int v) { B(v); B(v >> 8); }
	public void I32(int v) { U16(v); U16(v >> 16); }
	public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
	public void Raw(ReadOnlySpan<byte> b) => m.Write(b);
	public void BStr(string s) { B(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
	public void UsStr(string s) { U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
	int Begin(int token) { B(token); U16(0); return Len - 2; }
	void End(int p) { int n = Len - p - 2; var b = m.GetBuffer(); b[p] = (byte)n; b[p + 1] = (byte)(n >> 8); }

	public void Env(int type, string nv, string ov) { int p = Begin(0xE3); B(type); BStr(nv); BStr(ov); End(p); }
	public void EnvB(int type, byte[] nv, byte[] ov) { int p = Begin(0xE3); B(type); B(nv.Length); Raw(nv); B(ov.Length); Raw(ov); End(p); }
	public void LoginAck() { int p = Begin(0xAD); B(1); Raw([0x74, 0, 0, 4]); BStr("Microsoft SQL Server"); Raw([16, 0, 0x03, 0xE8]); End(p); }
	public void Done(int token, int status, int cmd, long count) { B(token); lastDone = Len; U16(status); U16(cmd); I64(count); }
	public void Error(int num, string msg, int cls = 16)
	{
		if (msg.Length > 4000) msg = msg[..4000];
		int p = Begin(0xAA); I32(num); B(1); B(cls); UsStr(msg); BStr("SqlServer"); BStr(""); I32(1); End(p);
	}

	public void Meta(List<Col> cs)
	{
		B(0x81); U16(cs.Count);
		foreach (var c in cs)
		{
			I32(c.Kind == K.Ts ? 0x50 : 0);
			int upd = c.Ident || c.Kind == K.Ts ? 0 : 2; // "unknown": SqlClient reads 0 as read-only
			U16((c.Null ? 1 : 0) | upd << 2 | (c.Ident ? 0x10 : 0));
			// a NOT NULL column of a fixed-size type goes as the fixed type (no length byte per value), as SqlClient expects
			if (Fixed(c)) B(c.Kind switch { K.Int => c.Size switch { 1 => 0x30, 2 => 0x34, 4 => 0x38, _ => 0x7F }, K.Bit => 0x32, K.Money => 0x3C, K.Float => c.Size == 4 ? 0x3B : 0x3E, _ => 0x3D });
			else switch (c.Kind)
			{
				case K.Int: B(0x26); B(c.Size); break;
				case K.Bit: B(0x68); B(1); break;
				case K.Money: B(0x6E); B(8); break;
				case K.Dec: B(0x6A); B(17); B(c.Prec); B(c.Scale); break;
				case K.Float: B(0x6D); B(c.Size); break;
				// Every date column goes out as datetime in this stub, while SQL Server sends
				// date, time and datetime2 columns as their own types.
				case K.Date: B(0x6F); B(8); break;
				// All strings go out as nvarchar with one fixed collation, while SQL Server sends
				// varchar columns as varchar and gives each column its own collation.
				case K.Str: B(0xE7); U16(c.Size < 0 ? 0xFFFF : c.Size * 2); Raw(Coll); break;
				case K.Guid: B(0x24); B(16); break;
				case K.Bin: B(0xA5); U16(c.Size < 0 ? 0xFFFF : c.Size); break;
				case K.Ts: B(0xAD); U16(8); break;
			}
			BStr(c.Name);
		}
	}

	/// <summary>TABNAME + COLINFO: base tables, key and expression columns (browse mode, for SqlCommandBuilder).</summary>
	public void Browse(List<Col> cs)
	{
		var tabs = cs.Where(x => x.Table != null).Select(x => x.Table).Distinct().ToList();
		int p = Begin(0xA4); foreach (var t in tabs) { B(1); UsStr(t); } End(p);
		p = Begin(0xA5);
		for (int i = 0; i < cs.Count; i++)
		{
			var c = cs[i]; bool diff = c.Base != null && c.Base != c.Name;
			B(i + 1); B(c.Table == null ? 0 : tabs.IndexOf(c.Table) + 1);
			B((c.Table == null ? 4 : 0) | (c.Key ? 8 : 0) | (diff ? 0x20 : 0));
			if (diff) BStr(c.Base);
		}
		End(p);
	}

	public void Val(Col c, object v)
	{
		bool fx = Fixed(c);
		if (v == null)
		{
			if (c.Kind is K.Str or K.Bin or K.Ts) { if (c.Size < 0) I64(-1); else U16(0xFFFF); }
			else if (fx) Raw(new byte[c.Kind is K.Bit ? 1 : c.Kind is K.Int or K.Float ? c.Size : 8]); else B(0);
			return;
		}
		void L(int n) { if (!fx) B(n); }
		switch (c.Kind)
		{
			case K.Int: { long l = v is string s ? long.Parse(s, CultureInfo.InvariantCulture) : Convert.ToInt64(v); L(c.Size); for (int i = 0; i < c.Size; i++) B((int)(l >> 8 * i)); break; }
			case K.Bit: L(1); B(v is string t ? (t.Equals("true", StringComparison.OrdinalIgnoreCase) || t == "1" ? 1 : 0) : Convert.ToDouble(v) != 0 ? 1 : 0); break;
			case K.Money: { long x = (long)(Dec(v, 4) * 10000m); L(8); I32((int)(x >> 32)); I32((int)x); break; }
			case K.Dec:
				{
					decimal d = Dec(v, c.Scale); B(17); B(d < 0 ? 0 : 1);
					var mag = new BigInteger(Math.Abs(d) * (decimal)Math.Pow(10, c.Scale)).ToByteArray(true);
					var b16 = new byte[16]; mag.AsSpan(0, Math.Min(16, mag.Length)).CopyTo(b16); Raw(b16); break;
				}
			case K.Float:
				{
					double d = v is string s ? double.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDouble(v); L(c.Size);
					if (c.Size == 4) I32(BitConverter.SingleToInt32Bits((float)d)); else I64(BitConverter.DoubleToInt64Bits(d)); break;
				}
			case K.Date:
				{
					var dt = Date(v); L(8); I32((int)(dt.Date - Y1900).TotalDays);
					I32((int)Math.Min(25919999, Math.Round(dt.TimeOfDay.Ticks * 3 / 100000.0))); break;
				}
			case K.Str:
				{
					var b = Encoding.Unicode.GetBytes(v is double d ? d.ToString("R", CultureInfo.InvariantCulture) : v is byte[] y ? Encoding.UTF8.GetString(y) : Convert.ToString(v, CultureInfo.InvariantCulture));
					if (c.Size < 0) Plp(b); else { U16(b.Length); Raw(b); }
					break;
				}
			case K.Guid: B(16); Raw((v is byte[] g && g.Length == 16 ? new Guid(g) : Guid.Parse(v.ToString())).ToByteArray()); break;
			default:
				{
					var b = v switch { byte[] y => y, long l => BitConverter.GetBytes(l).Reverse().ToArray(), _ => Encoding.UTF8.GetBytes(v.ToString()) };
					if (c.Size < 0) Plp(b); else { U16(b.Length); Raw(b); }
					break;
				}
		}
	}

	static bool Fixed(Col c) => !c.Null && c.Kind is K.Int or K.Bit or K.Money or K.Float or K.Date;

	void Plp(byte[] b) { I64(b.Length); if (b.Length > 0) { I32(b.Length); Raw(b); } I32(0); }

	public static decimal Dec(object v, int scale) => Math.Round(v switch
	{
		string s => decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture),
		double d => (decimal)d,
		_ => Convert.ToDecimal(v)
	}, scale, MidpointRounding.AwayFromZero);

	public static DateTime Date(object v) => v switch
	{
		DateTime d => d,
		string s when DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) => d,
		string s => DateTime.ParseExact(s, ["yyyyMMdd", "yyyyMMdd HH:mm:ss"], CultureInfo.InvariantCulture, DateTimeStyles.None),
		long or double => Y1900.AddDays(Convert.ToDouble(v)),
		_ => throw new SqlError(241, "Conversion failed when converting date and/or time.")
	};

	public void Send(Stream s, int size)
	{
		var buf = m.GetBuffer(); int n = Len, off = 0, id = 1;
		if (lastDone >= 0) buf[lastDone] &= 0xFE; // the last DONE has no DONE_MORE
		var pk = new byte[size];
		do
		{
			int len = Math.Min(size - 8, n - off);
			pk[0] = 4; pk[1] = (byte)(off + len >= n ? 1 : 0); pk[2] = (byte)((len + 8) >> 8); pk[3] = (byte)(len + 8);
			// The SPID in bytes 4 and 5 is the same constant in every response, while SQL Server
			// puts the id of the session there.
			pk[4] = 0; pk[5] = 0x33; pk[6] = (byte)id++; pk[7] = 0;
			Array.Copy(buf, off, pk, 8, len); s.Write(pk, 0, len + 8); off += len;
		} while (off < n);
		s.Flush(); m.SetLength(0); lastDone = -1;
	}
}

/// <summary>Reads a request payload: LOGIN7 fields, RPC parameters with their TYPE_INFO.</summary>
sealed class Rd(byte[] m)
{
	public readonly byte[] M = m; public int P;
	public bool More => P < M.Length;
	public int U8() => M[P++];
	public int U16() { P += 2; return M[P - 2] | M[P - 1] << 8; }
	public int I32() { P += 4; return BitConverter.ToInt32(M, P - 4); }
	public byte[] Bytes(int n) { P += n; return M[(P - n)..P]; }
	public string Str(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));
	public string BStr() => Str(U8());
	public string At(int off) { P = off; int ib = U16(), n = U16(); return Encoding.Unicode.GetString(M, ib, n * 2); }

	static readonly DateTime D1 = new(1, 1, 1), Y1900 = new(1900, 1, 1);
	static long Le(byte[] b, int a, int n) { long v = 0; for (int i = n - 1; i >= 0; i--) v = v << 8 | b[a + i]; return v; }
	static decimal Money(byte[] b) => b.Length == 4 ? BitConverter.ToInt32(b) / 10000m : ((long)BitConverter.ToInt32(b, 0) << 32 | (uint)BitConverter.ToInt32(b, 4)) / 10000m;
	static DateTime Dt(byte[] b) => b.Length == 4 ? Y1900.AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
		: Y1900.AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) * 10 / 3.0));

	/// <summary>One RPC parameter value (TYPE_INFO then value) as long, bool, decimal, double, DateTime, string, Guid, byte[] or null.</summary>
	public object Param()
	{
		int t = U8();
		switch (t)
		{
			case 0x1F: return null;
			case 0x30: return (long)U8();
			case 0x34: return (long)(short)U16();
			case 0x38: return (long)I32();
			case 0x7F: return BitConverter.ToInt64(Bytes(8));
			case 0x32: return U8() != 0;
			case 0x3B: return (double)BitConverter.ToSingle(Bytes(4));
			case 0x3E: return BitConverter.ToDouble(Bytes(8));
			case 0x3C: return Money(Bytes(8));
			case 0x7A: return Money(Bytes(4));
			case 0x3D: return Dt(Bytes(8));
			case 0x3A: return Dt(Bytes(4));
			case 0x24 or 0x26 or 0x68 or 0x6D or 0x6E or 0x6F:
				{
					U8(); int n = U8(); if (n == 0) return null; var b = Bytes(n);
					return t switch
					{
						0x24 => new Guid(b), 0x26 => n == 1 ? (long)b[0] : n == 2 ? (long)BitConverter.ToInt16(b) : n == 4 ? (long)BitConverter.ToInt32(b) : BitConverter.ToInt64(b),
						0x68 => b[0] != 0, 0x6D => n == 4 ? (double)BitConverter.ToSingle(b) : BitConverter.ToDouble(b), 0x6E => Money(b), _ => Dt(b)
					};
				}
			case 0x6A or 0x6C or 0x37 or 0x3F:
				{
					U8(); U8(); int scale = U8(), n = U8(); if (n == 0) return null; var b = Bytes(n);
					var d = (decimal)new BigInteger(b.AsSpan(1), true) / (decimal)Math.Pow(10, scale);
					return b[0] == 0 ? -d : d;
				}
			case 0x28: { int n = U8(); if (n == 0) return null; var b = Bytes(n); return D1.AddDays(Le(b, 0, 3)); }
			case 0x29 or 0x2A or 0x2B:
				{
					int scale = U8(), n = U8(); if (n == 0) return null; var b = Bytes(n);
					int tl = scale <= 2 ? 3 : scale <= 4 ? 4 : 5; long ticks = Le(b, 0, tl) * (long)Math.Pow(10, 7 - scale);
					if (t == 0x29) return new TimeSpan(ticks).ToString();
					var dt = D1.AddDays(Le(b, tl, 3)).AddTicks(ticks);
					return t == 0x2B ? dt.AddMinutes((short)Le(b, tl + 3, 2)) : dt;
				}
			case 0xA5 or 0xA7 or 0xAD or 0xAF or 0xE7 or 0xEF:
				{
					int max = U16(); bool ch = t is 0xA7 or 0xAF or 0xE7 or 0xEF; if (ch) P += 5;
					byte[] b;
					if (max == 0xFFFF)
					{
						long total = BitConverter.ToInt64(Bytes(8)); if (total == -1) return null;
						var ms = new MemoryStream(); for (int n; (n = I32()) != 0;) ms.Write(Bytes(n)); b = ms.ToArray();
					}
					else { int n = U16(); if (n == 0xFFFF) return null; b = Bytes(n); }
					return t is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : ch ? Encoding.Latin1.GetString(b) : b;
				}
			case 0x22 or 0x23 or 0x63:
				{
					I32(); if (t != 0x22) P += 5; int n = I32(); if (n < 0) return null; var b = Bytes(n);
					return t == 0x63 ? Encoding.Unicode.GetString(b) : t == 0x23 ? Encoding.Latin1.GetString(b) : b;
				}
			// Parameter types not listed above, such as xml or table-valued parameters, fail here
			// with error 8016, though SQL Server accepts them.
			default: throw new SqlError(8016, $"unsupported parameter type 0x{t:X2}");
		}
	}
}
