// STAND-IN FOR MICROSOFT SQL SERVER. Not part of the product: a small working replacement so that
// SqlDataToScript and Ralrozo.Utility.DatabaseEx can run and be tested where SQL Server cannot be
// had. It speaks the parts of TDS 7.4 that System.Data.SqlClient uses (PRELOGIN without TLS,
// LOGIN7 with SQL Server authentication, SQL batches, sp_executesql, transaction manager
// requests) and answers SQL Server Browser requests on UDP 1434. The SQL itself runs on SQLite:
// each NAME.sql in the folder is run into an in-memory database NAME; master always exists.
// Usage: SqlServerStandIn <folder> <login> <password> [port=1433] [address=127.0.0.1]
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

static class Program
{
	public static string Login, Password;
	public static readonly List<string> Databases = new List<string>();
	static readonly List<SqliteConnection> Keepers = new List<SqliteConnection>();

	static void Main(string[] args)
	{
		if (args.Length < 3)
		{
			Console.Error.WriteLine("usage: SqlServerStandIn <folder> <login> <password> [port=1433] [address=127.0.0.1]");
			Environment.Exit(2);
		}
		Login = args[1];
		Password = args[2];
		int port = args.Length > 3 ? int.Parse(args[3]) : 1433;
		IPAddress address = IPAddress.Parse(args.Length > 4 ? args[4] : "127.0.0.1");

		Load("master", Path.Combine(args[0], "master.sql"));
		foreach (string file in Directory.GetFiles(args[0], "*.sql").OrderBy(f => f, StringComparer.Ordinal))
			if (!Path.GetFileNameWithoutExtension(file).Equals("master", StringComparison.OrdinalIgnoreCase))
				Load(Path.GetFileNameWithoutExtension(file), file);

		StartBrowser(address, port);
		TcpListener listener = new TcpListener(address, port);
		listener.Start();
		Console.WriteLine("listening on " + address + ":" + port + ", databases: " + string.Join(", ", Databases));
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
		}
	}

	public static string ConnectionString(string name) => "Data Source=" + name + ";Mode=Memory;Cache=Shared";

	// A kept-open connection holds each shared in-memory database for the life of the process.
	static void Load(string name, string file)
	{
		SqliteConnection keeper = new SqliteConnection(ConnectionString(name));
		keeper.Open();
		if (File.Exists(file))
			using (SqliteCommand cmd = keeper.CreateCommand())
			{
				cmd.CommandText = File.ReadAllText(file);
				cmd.ExecuteNonQuery();
			}
		Keepers.Add(keeper);
		Databases.Add(name);
	}

	// SQL Server Browser: CLNT_BCAST_EX (0x02) and CLNT_UCAST_EX (0x03) get one SVR_RESP.
	static void StartBrowser(IPAddress address, int port)
	{
		UdpClient udp;
		try
		{
			udp = new UdpClient(new IPEndPoint(address, 1434));
		}
		catch (SocketException e)
		{
			Console.WriteLine("SQL Server Browser not started on UDP 1434: " + e.Message);
			return;
		}
		byte[] text = Encoding.ASCII.GetBytes("ServerName;" + address + ";InstanceName;MSSQLSERVER;IsClustered;No;Version;12.0.2000.8;tcp;" + port + ";;");
		byte[] reply = new byte[3 + text.Length];
		reply[0] = 0x05;
		reply[1] = (byte)text.Length;
		reply[2] = (byte)(text.Length >> 8);
		text.CopyTo(reply, 3);
		new Thread(() =>
		{
			while (true)
			{
				IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
				try
				{
					byte[] request = udp.Receive(ref remote);
					// Only the two enumeration requests are answered, always naming instance
					// MSSQLSERVER with a fixed version. A CLNT_UCAST_INST (0x04) request for one
					// named instance gets no reply here, while SQL Server Browser answers it with
					// that instance's details.
					if (request.Length > 0 && (request[0] == 0x02 || request[0] == 0x03))
						udp.Send(reply, reply.Length, remote);
				}
				catch (SocketException)
				{
				}
			}
		}) { IsBackground = true }.Start();
	}
}

/// <summary>Builds a TDS token stream.</summary>
sealed class Tds
{
	public readonly MemoryStream Data = new MemoryStream();
	public void Byte(int b) => Data.WriteByte((byte)b);
	public void Bytes(byte[] b) => Data.Write(b, 0, b.Length);
	public void UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
	public void Int(int v) => Bytes(BitConverter.GetBytes(v));
	public void Long(long v) => Bytes(BitConverter.GetBytes(v));
	public void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
	public void USVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

	public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };	// SQL_Latin1_General_CP1_CI_AS

	public void Done(int token, int status, int command, long count)
	{
		Byte(token);
		UShort(status);
		UShort(command);
		Long(count);
	}

	public void Error(int number, int state, int severity, string message)
	{
		Tds body = new Tds();
		body.Int(number);
		body.Byte(state);
		body.Byte(severity);
		body.USVarChar(message);
		body.BVarChar("SqlServerStandIn");
		body.BVarChar("");
		body.Int(1);
		Byte(0xAA);
		UShort((int)body.Data.Length);
		Bytes(body.Data.ToArray());
	}

	// ENVCHANGE with B_VARBYTE values; database changes pass their names as UTF-16.
	public void EnvChange(int type, byte[] newValue, byte[] oldValue, int newCount, int oldCount)
	{
		Byte(0xE3);
		UShort(3 + newValue.Length + oldValue.Length);
		Byte(type);
		Byte(newCount);
		Bytes(newValue);
		Byte(oldCount);
		Bytes(oldValue);
	}

	public void EnvDatabase(string newName, string oldName) =>
		EnvChange(1, Encoding.Unicode.GetBytes(newName), Encoding.Unicode.GetBytes(oldName), newName.Length, oldName.Length);
}

enum Kind { Int, BigInt, Bit, Float, DateTime, NVarChar, VarBinary }

sealed class Session
{
	const int More = 0x01, ErrorBit = 0x02, Count = 0x10;
	readonly TcpClient m_oClient;
	readonly NetworkStream m_oStream;
	readonly Dictionary<string, SqliteConnection> m_oConnections = new Dictionary<string, SqliteConnection>(StringComparer.OrdinalIgnoreCase);
	string m_sLoginDatabase, m_sDatabase;
	SqliteConnection m_oTransaction;
	long m_iTransactionId;
	bool m_bFmtOnly;
	byte m_iPacketId;

	public Session(TcpClient client)
	{
		m_oClient = client;
		m_oStream = client.GetStream();
	}

	public void Run()
	{
		try
		{
			while (true)
			{
				byte[] data = ReadMessage(out int type, out int status);
				if (data == null)
					break;
				// RESETCONNECTION: a pooled connection is reused, so the session starts over.
				if ((status & 0x08) != 0)
					Reset();
				Tds w = new Tds();
				bool keep = true;
				try
				{
					switch (type)
					{
						case 0x12: PreLogin(w); break;
						case 0x10: keep = Login7(data, w); break;
						case 0x01:
							bool ok = Batch(Encoding.Unicode.GetString(data, SkipHeaders(data), data.Length - SkipHeaders(data)), null, w, 0xFD);
							w.Done(0xFD, ok ? 0 : ErrorBit, 0, 0);
							break;
						case 0x03: Rpc(data, w); break;
						case 0x0E: TransactionRequest(data, w); break;
						case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
						default: throw new NotSupportedException("TDS packet type " + type + " is not supported.");
					}
				}
				catch (Exception e) when (e is SqliteException || e is NotSupportedException || e is InvalidOperationException)
				{
					// Every failure is reported as error 50000 with severity 16. SQL Server gives
					// each error its own number, such as 208 for an unknown object, so callers
					// that test error numbers see other values here.
					w.Error(50000, 1, 16, e.Message);
					w.Done(0xFD, ErrorBit, 0, 0);
				}
				Send(w);
				if (!keep)
					break;
			}
		}
		catch (IOException)
		{
		}
		finally
		{
			foreach (SqliteConnection c in m_oConnections.Values)
				c.Dispose();
			m_oClient.Dispose();
		}
	}

	byte[] ReadMessage(out int type, out int status)
	{
		MemoryStream message = new MemoryStream();
		type = status = 0;
		byte[] header = new byte[8];
		for (bool first = true; ; first = false)
		{
			if (!ReadFully(header, 8))
				return null;
			if (first)
			{
				type = header[0];
				status = header[1];
			}
			byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
			if (!ReadFully(payload, payload.Length))
				return null;
			message.Write(payload, 0, payload.Length);
			if ((header[1] & 0x01) != 0)
				return message.ToArray();
		}
	}

	bool ReadFully(byte[] buffer, int count)
	{
		for (int read = 0, n; read < count; read += n)
			if ((n = m_oStream.Read(buffer, read, count - read)) == 0)
				return false;
		return true;
	}

	void Send(Tds w)
	{
		byte[] data = w.Data.ToArray();
		int offset = 0;
		do
		{
			// Replies are always cut into 4096-byte packets, 4088 data bytes plus the 8-byte
			// header, whatever packet size the client asked for. SQL Server uses the packet size
			// negotiated at login.
			int size = Math.Min(4088, data.Length - offset);
			byte[] packet = new byte[size + 8];
			packet[0] = 0x04;
			packet[1] = (byte)(offset + size == data.Length ? 0x01 : 0x00);
			packet[2] = (byte)((size + 8) >> 8);
			packet[3] = (byte)(size + 8);
			packet[6] = ++m_iPacketId;
			Array.Copy(data, offset, packet, 8, size);
			m_oStream.Write(packet, 0, packet.Length);
			offset += size;
		} while (offset < data.Length);
	}

	static int SkipHeaders(byte[] data) => BitConverter.ToInt32(data, 0);

	void Reset()
	{
		if (m_oTransaction != null)
			Execute(m_oTransaction, "ROLLBACK");
		m_oTransaction = null;
		m_bFmtOnly = false;
		m_sDatabase = m_sLoginDatabase;
	}

	void PreLogin(Tds w)
	{
		// VERSION at offset 11 (6 bytes), ENCRYPTION at 17 (1 byte): NOT_SUP, so no TLS is used.
		w.Bytes(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 12, 0, 0x07, 0xD0, 0, 0, 0x02 });
	}

	bool Login7(byte[] data, Tds w)
	{
		string Text(int at) => Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, at), BitConverter.ToUInt16(data, at + 2) * 2);
		string user = Text(40);
		// The password is sent with each byte's nibbles swapped and then XORed with 0xA5.
		byte[] password = new byte[BitConverter.ToUInt16(data, 46) * 2];
		Array.Copy(data, BitConverter.ToUInt16(data, 44), password, 0, password.Length);
		for (int i = 0; i < password.Length; i++)
		{
			int b = password[i] ^ 0xA5;
			password[i] = (byte)((b << 4 | b >> 4) & 0xFF);
		}
		// Integrated (Windows) authentication is always refused, and only the one login and
		// password from the command line are accepted. SQL Server accepts Windows logins and every
		// login defined on it.
		bool integrated = (data[25] & 0x80) != 0;
		if (integrated || user != Program.Login || Encoding.Unicode.GetString(password) != Program.Password)
		{
			w.Error(18456, 1, 14, "Login failed for user '" + user + "'.");
			w.Done(0xFD, ErrorBit, 0, 0);
			return false;
		}
		string requested = Text(68);
		string database = Program.Databases.FirstOrDefault(d => d.Equals(requested.Length == 0 ? "master" : requested, StringComparison.OrdinalIgnoreCase));
		if (database == null)
		{
			w.Error(4060, 1, 11, "Cannot open database \"" + requested + "\" requested by the login. The login failed.");
			w.Done(0xFD, ErrorBit, 0, 0);
			return false;
		}
		m_sLoginDatabase = m_sDatabase = database;
		Connection(database);
		w.EnvDatabase(database, "master");
		w.EnvChange(7, Tds.Collation, new byte[0], 5, 0);
		Tds ack = new Tds();
		ack.Byte(1);
		ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
		ack.BVarChar("SqlServerStandIn");
		ack.Bytes(new byte[] { 12, 0, 0x07, 0xD0 });
		w.Byte(0xAD);
		w.UShort((int)ack.Data.Length);
		w.Bytes(ack.Data.ToArray());
		w.Done(0xFD, 0, 0, 0);
		return true;
	}

	// Each session has its own connection per database, with a catalog that answers what
	// SqlDataToScript asks: sysdatabases, sysobjects, sysindexes, object_id and OBJECTPROPERTY.
	SqliteConnection Connection(string database)
	{
		if (m_oConnections.TryGetValue(database, out SqliteConnection conn))
			return conn;
		conn = new SqliteConnection(Program.ConnectionString(database));
		conn.Open();
		conn.CreateFunction("object_id", (string name) => Scalar(conn, "SELECT id FROM sysobjects WHERE name = $p", Unquote(name)));
		conn.CreateFunction("objectproperty", (long? id, string property) =>
			property.Equals("TableHasIdentity", StringComparison.OrdinalIgnoreCase)
				? Scalar(conn, "SELECT sql LIKE '%AUTOINCREMENT%' FROM main.sqlite_master WHERE type = 'table' AND rootpage = $p", id)
				: null);
		conn.CreateFunction("table_rows", (string name) => Scalar(conn, "SELECT count(*) FROM \"" + name.Replace("\"", "\"\"") + "\"", null));
		Execute(conn, "CREATE TEMP TABLE sysdatabases(name TEXT)");
		foreach (string name in Program.Databases)
			Execute(conn, "INSERT INTO sysdatabases VALUES ($p)", name);
		// Only user tables are listed, all with xtype U and the SQLite root page as id. SQL
		// Server's sysobjects also lists views, procedures, constraints and other objects.
		Execute(conn, "CREATE TEMP VIEW sysobjects AS SELECT name, rootpage AS id, 'U' AS xtype FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!'");
		// Each table gets exactly one row with indid 1. In SQL Server a table without a clustered
		// index has indid 0, and every further index adds a row.
		Execute(conn, "CREATE TEMP VIEW sysindexes AS SELECT id, 1 AS indid, table_rows(name) AS rows FROM sysobjects");
		m_oConnections[database] = conn;
		return conn;
	}

	static string Unquote(string name) =>
		name.Length > 1 && name[0] == '[' && name[name.Length - 1] == ']' ? name.Substring(1, name.Length - 2).Replace("]]", "]") : name;

	static long? Scalar(SqliteConnection conn, string sql, object value)
	{
		using (SqliteCommand cmd = conn.CreateCommand())
		{
			cmd.CommandText = sql;
			cmd.Parameters.AddWithValue("$p", value ?? DBNull.Value);
			object result = cmd.ExecuteScalar();
			return result == null || result == DBNull.Value ? (long?)null : Convert.ToInt64(result);
		}
	}

	static void Execute(SqliteConnection conn, string sql, object value = null)
	{
		using (SqliteCommand cmd = conn.CreateCommand())
		{
			cmd.CommandText = sql;
			if (value != null)
				cmd.Parameters.AddWithValue("$p", value);
			cmd.ExecuteNonQuery();
		}
	}

	static readonly Regex SetOption = new Regex(@"\b(SET\s+\w+\s+(?:ON|OFF))\b", RegexOptions.IgnoreCase);
	static readonly Regex Use = new Regex(@"^use\s+(?:\[((?:[^\]]|\]\])+)\]|(\S+))$", RegexOptions.IgnoreCase);

	// Runs a batch statement by statement, each ending in a DONE (doneToken) with the MORE bit;
	// the caller writes the closing DONE. False after an error, which ends the batch and, as a
	// batch that does not compile, leaves FMTONLY as it was.
	bool Batch(string sql, List<SqliteParameter> parameters, Tds w, int doneToken)
	{
		bool fmtOnly = m_bFmtOnly;
		foreach (string statement in Statements(sql))
			foreach (string part in SetOption.Split(statement))
			{
				string text = part.Trim();
				Match use = Use.Match(text);
				if (text.Length == 0)
					continue;
				if (text.StartsWith("SET ", StringComparison.OrdinalIgnoreCase) || text.StartsWith("SET\t", StringComparison.OrdinalIgnoreCase))
				{
					string[] words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
					// Only SET FMTONLY has an effect; other options such as NOCOUNT are accepted
					// and ignored. SQL Server applies them, so for example NOCOUNT ON drops the
					// row counts from its DONE tokens.
					if (words.Length == 3 && words[1].Equals("FMTONLY", StringComparison.OrdinalIgnoreCase))
						m_bFmtOnly = words[2].Equals("ON", StringComparison.OrdinalIgnoreCase);
				}
				else if (use.Success)
				{
					string requested = use.Groups[1].Success ? use.Groups[1].Value.Replace("]]", "]") : use.Groups[2].Value;
					string database = Program.Databases.FirstOrDefault(d => d.Equals(requested, StringComparison.OrdinalIgnoreCase));
					if (database == null)
					{
						w.Error(911, 1, 16, "Database '" + requested + "' does not exist. Make sure that the name is entered correctly.");
						m_bFmtOnly = fmtOnly;
						return false;
					}
					Connection(database);
					w.EnvDatabase(database, m_sDatabase);
					m_sDatabase = database;
				}
				else
				{
					try
					{
						Run(text, parameters, w, doneToken);
					}
					catch (SqliteException e)
					{
						w.Error(50000, 1, 16, e.Message);
						m_bFmtOnly = fmtOnly;
						return false;
					}
				}
			}
		return true;
	}

	// Splits at semicolons outside quotes and brackets.
	static IEnumerable<string> Statements(string sql)
	{
		StringBuilder sb = new StringBuilder();
		char close = '\0';
		foreach (char c in sql)
		{
			if (close != '\0')
			{
				if (c == close)
					close = '\0';
			}
			else if (c == '\'' || c == '"')
				close = c;
			else if (c == '[')
				close = ']';
			else if (c == ';')
			{
				yield return sb.ToString();
				sb.Clear();
				continue;
			}
			sb.Append(c);
		}
		yield return sb.ToString();
	}

	void Run(string sql, List<SqliteParameter> parameters, Tds w, int doneToken)
	{
		using (SqliteCommand cmd = Connection(m_sDatabase).CreateCommand())
		{
			cmd.CommandText = sql;
			if (parameters != null)
				foreach (SqliteParameter p in parameters)
					if (sql.IndexOf(p.ParameterName, StringComparison.OrdinalIgnoreCase) >= 0)
						cmd.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value));
			using (SqliteDataReader reader = cmd.ExecuteReader())
			{
				if (reader.FieldCount == 0)
				{
					string verb = sql.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries)[0].ToLowerInvariant();
					bool counted = verb == "insert" || verb == "update" || verb == "delete";
					w.Done(doneToken, More | (counted ? Count : 0), 0, counted ? reader.RecordsAffected : 0);
					return;
				}
				int columns = reader.FieldCount;
				Kind[] kinds = new Kind[columns];
				for (int i = 0; i < columns; i++)
					kinds[i] = KindOf(reader.GetDataTypeName(i));
				List<object[]> rows = new List<object[]>();
				while (reader.Read())
				{
					object[] row = new object[columns];
					reader.GetValues(row);
					rows.Add(row);
				}
				bool[] plp = new bool[columns];
				for (int i = 0; i < columns; i++)
				{
					Kind[] candidates = kinds[i] == Kind.Int ? new[] { Kind.Int, Kind.BigInt, Kind.NVarChar } : new[] { kinds[i], Kind.NVarChar };
					kinds[i] = candidates.First(k => rows.All(r => TryConvert(k, r[i], out _)));
					plp[i] = kinds[i] == Kind.NVarChar && rows.Any(r => TryConvert(Kind.NVarChar, r[i], out object s) && s != null && ((string)s).Length > 4000);
				}
				w.Byte(0x81);
				w.UShort(columns);
				for (int i = 0; i < columns; i++)
				{
					w.Int(0);
					w.UShort(0x0005);	// nullable, read/write
					switch (kinds[i])
					{
						case Kind.Int: w.Byte(0x26); w.Byte(4); break;
						case Kind.BigInt: w.Byte(0x26); w.Byte(8); break;
						case Kind.Bit: w.Byte(0x68); w.Byte(1); break;
						case Kind.Float: w.Byte(0x6D); w.Byte(8); break;
						case Kind.DateTime: w.Byte(0x6F); w.Byte(8); break;
						case Kind.VarBinary: w.Byte(0xA5); w.UShort(8000); break;
						default: w.Byte(0xE7); w.UShort(plp[i] ? 0xFFFF : 8000); w.Bytes(Tds.Collation); break;
					}
					w.BVarChar(reader.GetName(i));
				}
				if (!m_bFmtOnly)
					foreach (object[] row in rows)
					{
						w.Byte(0xD1);
						for (int i = 0; i < columns; i++)
							WriteValue(w, kinds[i], plp[i], row[i]);
					}
				w.Done(doneToken, More | Count, 0xC1, m_bFmtOnly ? 0 : rows.Count);
			}
		}
	}

	static Kind KindOf(string declared)
	{
		string d = (declared ?? "").ToLowerInvariant();
		if (d.Contains("binary") || d.Contains("blob") || d.Contains("image"))
			return Kind.VarBinary;
		if (d.Contains("bigint"))
			return Kind.BigInt;
		if (d.Contains("bit") || d.Contains("bool"))
			return Kind.Bit;
		if (d.Contains("int"))
			return Kind.Int;
		if (d.Contains("date"))
			return Kind.DateTime;
		// Decimal, numeric and money columns are sent as float, and text columns as nvarchar,
		// where SQL Server keeps each column's declared type and precision.
		if (new[] { "float", "real", "double", "decimal", "numeric", "money" }.Any(d.Contains))
			return Kind.Float;
		return Kind.NVarChar;
	}

	static bool TryConvert(Kind kind, object value, out object result)
	{
		result = null;
		if (value == null || value == DBNull.Value)
			return true;
		switch (kind)
		{
			case Kind.Int:
				if (value is long i && i >= int.MinValue && i <= int.MaxValue)
					result = (int)i;
				break;
			case Kind.BigInt:
				if (value is long l)
					result = l;
				break;
			case Kind.Bit:
				if (value is long b && (b == 0 || b == 1))
					result = b == 1;
				break;
			case Kind.Float:
				if (value is long || value is double)
					result = Convert.ToDouble(value);
				break;
			case Kind.DateTime:
				if (value is string s && DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime t))
					result = t;
				break;
			case Kind.VarBinary:
				if (value is byte[] data && data.Length <= 8000)
					result = data;
				break;
			default:
				result = value is byte[] bytes ? "0x" + Convert.ToHexString(bytes)
					: value is double d ? d.ToString("R", System.Globalization.CultureInfo.InvariantCulture)
					: Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
				break;
		}
		return result != null;
	}

	static readonly DateTime Epoch = new DateTime(1900, 1, 1);

	static void WriteValue(Tds w, Kind kind, bool plp, object value)
	{
		TryConvert(kind, value, out object v);
		if (kind == Kind.NVarChar || kind == Kind.VarBinary)
		{
			byte[] text = v == null ? null : v as byte[] ?? Encoding.Unicode.GetBytes((string)v);
			if (!plp)
			{
				w.UShort(text == null ? 0xFFFF : text.Length);
				if (text != null)
					w.Bytes(text);
			}
			else if (text == null)
				w.Long(-1);
			else
			{
				w.Long(text.Length);
				w.Int(text.Length);
				w.Bytes(text);
				w.Int(0);
			}
			return;
		}
		if (v == null)
		{
			w.Byte(0);
			return;
		}
		switch (kind)
		{
			case Kind.Int: w.Byte(4); w.Int((int)v); break;
			case Kind.BigInt: w.Byte(8); w.Long((long)v); break;
			case Kind.Bit: w.Byte(1); w.Byte((bool)v ? 1 : 0); break;
			case Kind.Float: w.Byte(8); w.Bytes(BitConverter.GetBytes((double)v)); break;
			case Kind.DateTime:
				DateTime t = (DateTime)v;
				w.Byte(8);
				w.Int((t.Date - Epoch).Days);
				w.Int((int)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3));
				break;
		}
	}

	// RPC: only sp_executesql (procedure id 10), whose parameters are bound to SQLite by name.
	void Rpc(byte[] data, Tds w)
	{
		int p = SkipHeaders(data);
		int nameLength = BitConverter.ToUInt16(data, p);
		p += 2;
		string procedure;
		if (nameLength == 0xFFFF)
		{
			procedure = BitConverter.ToUInt16(data, p) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(data, p);
			p += 2;
		}
		else
		{
			procedure = Encoding.Unicode.GetString(data, p, nameLength * 2);
			p += nameLength * 2;
		}
		p += 2;
		if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
			throw new NotSupportedException("Could not find stored procedure '" + procedure + "'.");
		List<SqliteParameter> parameters = new List<SqliteParameter>();
		while (p < data.Length && data[p] != 0x80 && data[p] != 0xFF)
		{
			int length = data[p++];
			string name = Encoding.Unicode.GetString(data, p, length * 2);
			p += length * 2 + 1;
			parameters.Add(new SqliteParameter(name, ReadParameter(data, ref p) ?? DBNull.Value));
		}
		bool ok = Batch((string)parameters[0].Value, parameters.Skip(2).ToList(), w, 0xFF);
		w.Byte(0x79);	// RETURNSTATUS
		w.Int(ok ? 0 : 1);
		w.Done(0xFE, ok ? 0 : ErrorBit, 0, 0);
	}

	static object ReadParameter(byte[] data, ref int p)
	{
		int type = data[p++];
		switch (type)
		{
			case 0x26: case 0x68: case 0x6D: case 0x6F:
			{
				p++;
				int length = data[p++];
				int at = p;
				p += length;
				if (length == 0)
					return null;
				if (type == 0x26)
					return length == 1 ? data[at] : length == 2 ? BitConverter.ToInt16(data, at) : length == 4 ? BitConverter.ToInt32(data, at) : BitConverter.ToInt64(data, at);
				if (type == 0x68)
					return data[at] != 0;
				if (type == 0x6D)
					return length == 4 ? BitConverter.ToSingle(data, at) : BitConverter.ToDouble(data, at);
				DateTime t = length == 4
					? Epoch.AddDays(BitConverter.ToUInt16(data, at)).AddMinutes(BitConverter.ToUInt16(data, at + 2))
					: Epoch.AddDays(BitConverter.ToInt32(data, at)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(data, at + 4) / 0.3));
				return t.ToString(t.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff");
			}
			case 0x6A: case 0x6C:
			{
				int scale = data[p + 2];
				p += 3;
				int length = data[p++];
				int at = p;
				p += length;
				if (length == 0)
					return null;
				double magnitude = (double)new BigInteger(new ReadOnlySpan<byte>(data, at + 1, length - 1), isUnsigned: true) / Math.Pow(10, scale);
				return data[at] == 1 ? magnitude : -magnitude;
			}
			case 0xE7: case 0xA7: case 0xEF: case 0xAF:
			{
				bool unicode = type == 0xE7 || type == 0xEF;
				int maxLength = BitConverter.ToUInt16(data, p);
				p += 7;
				byte[] bytes = maxLength == 0xFFFF ? ReadPlp(data, ref p) : ReadShort(data, ref p);
				return bytes == null ? null : unicode ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
			}
			default:
				throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
		}
	}

	static byte[] ReadShort(byte[] data, ref int p)
	{
		int length = BitConverter.ToUInt16(data, p);
		p += 2;
		if (length == 0xFFFF)
			return null;
		p += length;
		return data.AsSpan(p - length, length).ToArray();
	}

	static byte[] ReadPlp(byte[] data, ref int p)
	{
		ulong total = BitConverter.ToUInt64(data, p);
		p += 8;
		if (total == ulong.MaxValue)
			return null;
		MemoryStream bytes = new MemoryStream();
		for (int chunk; (chunk = BitConverter.ToInt32(data, p)) > 0; p += chunk)
		{
			p += 4;
			bytes.Write(data, p, chunk);
		}
		p += 4;
		return bytes.ToArray();
	}

	// Transaction manager: begin (5), commit (7) and rollback (8) of the SQLite transaction.
	void TransactionRequest(byte[] data, Tds w)
	{
		int request = BitConverter.ToUInt16(data, SkipHeaders(data));
		byte[] descriptor = BitConverter.GetBytes(m_iTransactionId);
		if (request == 5)
		{
			m_oTransaction = Connection(m_sDatabase);
			Execute(m_oTransaction, "BEGIN");
			descriptor = BitConverter.GetBytes(++m_iTransactionId);
			w.EnvChange(8, descriptor, new byte[0], 8, 0);
		}
		else if ((request == 7 || request == 8) && m_oTransaction != null)
		{
			SqliteConnection conn = m_oTransaction;
			m_oTransaction = null;
			Execute(conn, request == 7 ? "COMMIT" : "ROLLBACK");
			w.EnvChange(request == 7 ? 9 : 10, new byte[0], descriptor, 0, 8);
		}
		// Only begin, commit and rollback act. Any other request, such as a save point (9), gets a
		// plain DONE with no effect, whereas SQL Server sets the save point.
		w.Done(0xFD, 0, 0, 0);
	}
}
