// SQL Server stand-in for ConsentDb (not SQL Server): a small TDS 7.4 server that accepts the
// logins and the T-SQL that the program sends through Mono's System.Data.SqlClient, rewrites the
// few T-SQL forms that SQLite lacks, and runs every statement on a SQLite file through
// Mono.Data.Sqlite. Nothing is answered from memory: every result comes from SQLite.
//
// mono SqlServer.exe DBFILE USER PASSWORD [PORT] [SCRIPT.sql ...]
// A new DBFILE is created and each SCRIPT run on it (db/Core.sql first). PORT is 1433 unless given.
namespace ConsentDb.Stubs
{
	using System;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using System.Globalization;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using Mono.Data.Sqlite;

	// datediff(dd, a, b) of T-SQL: the day boundaries between a and b.
	[SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
	public class DateDiff : SqliteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args[1] is DBNull || args[2] is DBNull)
			{
				return null;
			}
			return (long) (SqlServer.ToDate(args[2]).Date - SqlServer.ToDate(args[1]).Date).TotalDays;
		}
	}

	public class SqlServer
	{
		const byte INTN = 0x26, DATETIMN = 0x6F, NVARCHAR = 0xE7;
		// SQL_Latin1_General_CP1_CI_AS
		static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		static readonly Regex DatePattern = new Regex(@"^\s*(\d{1,2}/\d{1,2}/\d{4}|\d{4}-\d{2}-\d{2})([ T]\d{1,2}:\d{2}(:\d{2}(\.\d+)?)?(\s*[AaPp][Mm])?)?\s*$");

		static SqliteConnection db;
		static string strUser, strPassword;

		static void Main(string[] args)
		{
			strUser = args[1];
			strPassword = args[2];
			int nPort = args.Length > 3 ? int.Parse(args[3]) : 1433;

			bool bNew = !File.Exists(args[0]);
			SqliteFunction.RegisterFunction(typeof(DateDiff));
			db = new SqliteConnection("Data Source=" + args[0]);
			db.Open();
			if (bNew)
			{
				for (int i = 4; i < args.Length; i++)
				{
					RunScript(File.ReadAllText(args[i]));
				}
			}

			TcpListener listener = new TcpListener(IPAddress.Loopback, nPort);
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on port " + nPort);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Thread t = new Thread(Serve);
				t.IsBackground = true;
				t.Start(client);
			}
		}

		// Statements are split at ';' outside string literals.
		static void RunScript(string strScript)
		{
			StringBuilder sb = new StringBuilder();
			bool bQuote = false;
			foreach (char c in strScript)
			{
				if (c == '\'')
				{
					bQuote = !bQuote;
				}
				if (c == ';' && !bQuote)
				{
					RunStatement(sb.ToString());
					sb.Length = 0;
				}
				else
				{
					sb.Append(c);
				}
			}
			RunStatement(sb.ToString());
		}

		static void RunStatement(string strSql)
		{
			strSql = Regex.Replace(strSql, @"--[^\n]*", "");
			if (strSql.Trim().Length > 0)
			{
				SqliteCommand c = Prepare(strSql, new Dictionary<string, object>());
				c.ExecuteNonQuery();
			}
		}

		#region TDS

		static void Serve(object o)
		{
			TcpClient client = (TcpClient) o;
			NetworkStream s = client.GetStream();
			try
			{
				byte nType;
				byte[] msg;
				while ((msg = ReadMessage(s, out nType)) != null)
				{
					MemoryStream ms = new MemoryStream();
					BinaryWriter w = new BinaryWriter(ms, Encoding.Unicode);
					switch (nType)
					{
						case 0x12:
							PreLogin(w);
							break;
						case 0x10:
							if (!Login7(msg, w))
							{
								Send(s, 0x04, ms.ToArray());
								return;
							}
							break;
						case 0x01:
							Batch(msg, w);
							break;
						case 0x03:
							Rpc(msg, w);
							break;
						case 0x06:
							// ATTENTION: acknowledged with DONE_ATTN.
							Done(w, 0xFD, 0x20, 0, 0);
							break;
						default:
							Error(w, 0, 16, "Unsupported TDS packet type " + nType);
							Done(w, 0xFD, 0x02, 0, 0);
							break;
					}
					Send(s, 0x04, ms.ToArray());
				}
			}
			catch (IOException)
			{
			}
			finally
			{
				client.Close();
			}
		}

		static byte[] ReadMessage(Stream s, out byte nType)
		{
			MemoryStream ms = new MemoryStream();
			byte[] header = new byte[8];
			nType = 0;
			do
			{
				if (!ReadFull(s, header, 8))
				{
					return null;
				}
				nType = header[0];
				byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadFull(s, body, body.Length))
				{
					return null;
				}
				ms.Write(body, 0, body.Length);
			}
			while ((header[1] & 0x01) == 0);
			return ms.ToArray();
		}

		static bool ReadFull(Stream s, byte[] buf, int nCount)
		{
			int nRead = 0;
			while (nRead < nCount)
			{
				int n = s.Read(buf, nRead, nCount - nRead);
				if (n <= 0)
				{
					return false;
				}
				nRead += n;
			}
			return true;
		}

		static void Send(Stream s, byte nType, byte[] data)
		{
			int nPos = 0;
			byte nPacket = 1;
			do
			{
				int n = Math.Min(4088, data.Length - nPos);
				byte[] packet = new byte[n + 8];
				packet[0] = nType;
				packet[1] = (byte) (nPos + n == data.Length ? 0x01 : 0x00);
				packet[2] = (byte) ((n + 8) >> 8);
				packet[3] = (byte) (n + 8);
				packet[6] = nPacket++;
				Array.Copy(data, nPos, packet, 8, n);
				s.Write(packet, 0, packet.Length);
				nPos += n;
			}
			while (nPos < data.Length);
		}

		static void PreLogin(BinaryWriter w)
		{
			// VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID, MARS = off
			byte[][] options = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
			int nOffset = options.Length * 5 + 1;
			for (int i = 0; i < options.Length; i++)
			{
				w.Write((byte) i);
				w.Write((byte) (nOffset >> 8));
				w.Write((byte) nOffset);
				w.Write((byte) 0);
				w.Write((byte) options[i].Length);
				nOffset += options[i].Length;
			}
			w.Write((byte) 0xFF);
			foreach (byte[] option in options)
			{
				w.Write(option);
			}
		}

		static string LoginString(byte[] msg, int nField, bool bPassword)
		{
			int nOffset = BitConverter.ToUInt16(msg, nField);
			int nLength = BitConverter.ToUInt16(msg, nField + 2) * 2;
			byte[] buf = new byte[nLength];
			for (int i = 0; i < nLength; i++)
			{
				byte b = msg[nOffset + i];
				if (bPassword)
				{
					b ^= 0xA5;
					b = (byte) ((b << 4) | (b >> 4));
				}
				buf[i] = b;
			}
			return Encoding.Unicode.GetString(buf);
		}

		static bool Login7(byte[] msg, BinaryWriter w)
		{
			string strLoginUser = LoginString(msg, 40, false);
			if (strLoginUser != strUser || LoginString(msg, 44, true) != strPassword)
			{
				Error(w, 18456, 14, "Login failed for user '" + strLoginUser + "'.");
				Done(w, 0xFD, 0x02, 0, 0);
				return false;
			}

			// ENVCHANGE: database, then collation
			w.Write((byte) 0xE3);
			w.Write((ushort) (3 + 2 * ("Core".Length + "master".Length)));
			w.Write((byte) 1);
			BVarChar(w, "Core");
			BVarChar(w, "master");
			w.Write((byte) 0xE3);
			w.Write((ushort) 8);
			w.Write((byte) 7);
			w.Write((byte) 5);
			w.Write(Collation);
			w.Write((byte) 0);

			// LOGINACK: SQL interface, TDS 7.4, program name and version
			string strName = "SQL Server stand-in";
			w.Write((byte) 0xAD);
			w.Write((ushort) (10 + 2 * strName.Length));
			w.Write((byte) 1);
			w.Write(new byte[] { 0x74, 0, 0, 0x04 });
			BVarChar(w, strName);
			w.Write(new byte[] { 11, 0, 0x0C, 0x38 });
			Done(w, 0xFD, 0, 0, 0);
			return true;
		}

		static void Batch(byte[] msg, BinaryWriter w)
		{
			int nHeaders = BitConverter.ToInt32(msg, 0);
			string strSql = Encoding.Unicode.GetString(msg, nHeaders, msg.Length - nHeaders);
			Execute(strSql, new Dictionary<string, object>(), w, 0xFD);
		}

		// RPC: only sp_executesql, whose first parameter is the statement and second the
		// parameter declarations; the rest are the values.
		static void Rpc(byte[] msg, BinaryWriter w)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(msg), Encoding.Unicode);
			r.BaseStream.Position = r.ReadInt32();
			ushort nNameLength = r.ReadUInt16();
			int nProc = nNameLength == 0xFFFF ? r.ReadUInt16() : -1;
			string strProc = nProc == -1 ? new string(r.ReadChars(nNameLength)) : "";
			r.ReadUInt16();

			List<string> names = new List<string>();
			List<object> values = new List<object>();
			while (r.BaseStream.Position < r.BaseStream.Length)
			{
				names.Add(new string(r.ReadChars(r.ReadByte())));
				r.ReadByte();
				values.Add(ReadValue(r));
			}

			if (nProc != 10 && !strProc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
			{
				Error(w, 2812, 16, "Could not find stored procedure '" + strProc + "'.");
				Done(w, 0xFE, 0x02, 0, 0);
				return;
			}

			Dictionary<string, object> pars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			for (int i = 2; i < names.Count; i++)
			{
				pars[names[i]] = values[i];
			}
			Execute((string) values[0], pars, w, 0xFF);
			w.Write((byte) 0x79);
			w.Write(0);
			Done(w, 0xFE, 0, 0, 0);
		}

		// The program binds strings (nvarchar) and ints (INTN).
		static object ReadValue(BinaryReader r)
		{
			byte nType = r.ReadByte();
			if (nType == INTN)
			{
				r.ReadByte();
				byte nLength = r.ReadByte();
				if (nLength == 0)
				{
					return null;
				}
				byte[] data = r.ReadBytes(nLength);
				return nLength == 4 ? BitConverter.ToInt32(data, 0) : BitConverter.ToInt64(data, 0);
			}
			if (nType != NVARCHAR)
			{
				throw new NotSupportedException("Parameter type 0x" + nType.ToString("X2") + " is not supported");
			}

			ushort nMax = r.ReadUInt16();
			r.ReadBytes(5);
			if (nMax != 0xFFFF)
			{
				ushort nLength = r.ReadUInt16();
				return nLength == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(nLength));
			}

			// nvarchar(max): total length, then chunks up to a zero length
			if (r.ReadUInt64() == ulong.MaxValue)
			{
				return null;
			}
			MemoryStream ms = new MemoryStream();
			for (int n = r.ReadInt32(); n > 0; n = r.ReadInt32())
			{
				ms.Write(r.ReadBytes(n), 0, n);
			}
			return Encoding.Unicode.GetString(ms.ToArray());
		}

		// Runs one statement and writes its result: COLMETADATA, ROWs and DONE (DONEINPROC in an RPC),
		// or an ERROR token with SQLite's message.
		static void Execute(string strSql, Dictionary<string, object> pars, BinaryWriter w, byte nDone)
		{
			lock (db)
			{
				try
				{
					using (SqliteDataReader r = Prepare(strSql, pars).ExecuteReader())
					{
						if (r.FieldCount == 0)
						{
							Done(w, nDone, 0x10, 0xC3, r.RecordsAffected);
							return;
						}

						List<object[]> rows = new List<object[]>();
						while (r.Read())
						{
							object[] row = new object[r.FieldCount];
							for (int i = 0; i < row.Length; i++)
							{
								try
								{
									row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
								}
								catch (FormatException)
								{
									// '' in a datetime column, as SQL Server reads it back
									row[i] = new DateTime(1900, 1, 1);
								}
							}
							rows.Add(row);
						}

						byte[] types = new byte[r.FieldCount];
						w.Write((byte) 0x81);
						w.Write((ushort) types.Length);
						for (int i = 0; i < types.Length; i++)
						{
							types[i] = ColumnType(r.GetDataTypeName(i), rows, i);
							w.Write(0);
							w.Write((ushort) 0x0001);
							w.Write(types[i]);
							if (types[i] == NVARCHAR)
							{
								w.Write((ushort) 8000);
								w.Write(Collation);
							}
							else
							{
								w.Write((byte) (types[i] == INTN ? 4 : 8));
							}
							BVarChar(w, r.GetName(i));
						}

						foreach (object[] row in rows)
						{
							w.Write((byte) 0xD1);
							for (int i = 0; i < types.Length; i++)
							{
								WriteValue(w, types[i], row[i]);
							}
						}
						Done(w, nDone, 0x10, 0xC1, rows.Count);
					}
				}
				catch (Exception ex)
				{
					Error(w, 50000, 16, ex.Message);
					Done(w, nDone, 0x02, 0, 0);
				}
			}
		}

		static byte ColumnType(string strDeclared, List<object[]> rows, int nColumn)
		{
			strDeclared = strDeclared.ToLowerInvariant();
			if (strDeclared.StartsWith("datetime"))
			{
				return DATETIMN;
			}
			if (strDeclared.Contains("int"))
			{
				return INTN;
			}
			if (strDeclared.Length > 0)
			{
				return NVARCHAR;
			}

			// An expression (count, max, CAST as int): int when its values are whole numbers.
			byte nType = NVARCHAR;
			foreach (object[] row in rows)
			{
				if (row[nColumn] is string || row[nColumn] is double)
				{
					return NVARCHAR;
				}
				if (row[nColumn] != null)
				{
					nType = INTN;
				}
			}
			return nType;
		}

		static void WriteValue(BinaryWriter w, byte nType, object value)
		{
			if (nType == NVARCHAR)
			{
				if (value == null)
				{
					w.Write((ushort) 0xFFFF);
					return;
				}
				string str = Convert.ToString(value, CultureInfo.InvariantCulture);
				w.Write((ushort) (str.Length * 2));
				w.Write(Encoding.Unicode.GetBytes(str));
				return;
			}
			if (value == null)
			{
				w.Write((byte) 0);
				return;
			}
			if (nType == INTN)
			{
				int n = 0;
				int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out n);
				w.Write((byte) 4);
				w.Write(n);
			}
			else
			{
				// days since 1/1/1900, then 1/300 seconds since midnight
				DateTime dt = ToDate(value);
				w.Write((byte) 8);
				w.Write((int) (dt.Date - new DateTime(1900, 1, 1)).TotalDays);
				w.Write((uint) Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3));
			}
		}

		static void Done(BinaryWriter w, byte nToken, ushort nStatus, ushort nCommand, long nRows)
		{
			w.Write(nToken);
			w.Write(nStatus);
			w.Write(nCommand);
			w.Write(nRows);
		}

		static void Error(BinaryWriter w, int nNumber, byte nClass, string strMessage)
		{
			string strServer = "localhost";
			w.Write((byte) 0xAA);
			w.Write((ushort) (4 + 1 + 1 + 2 + 2 * strMessage.Length + 1 + 2 * strServer.Length + 1 + 4));
			w.Write(nNumber);
			w.Write((byte) 1);
			w.Write(nClass);
			w.Write((ushort) strMessage.Length);
			w.Write(Encoding.Unicode.GetBytes(strMessage));
			BVarChar(w, strServer);
			BVarChar(w, "");
			w.Write(1);
		}

		static void BVarChar(BinaryWriter w, string str)
		{
			w.Write((byte) str.Length);
			w.Write(Encoding.Unicode.GetBytes(str));
		}

		#endregion

		#region T-SQL on SQLite

		// A date given as m/d/yyyy or ISO is stored and compared as ISO text, so that dates order
		// and compare as dates; anything else is left as it is.
		static object ToIso(object value)
		{
			string str = value as string;
			if (str != null && DatePattern.IsMatch(str))
			{
				return ToDate(value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			}
			return value;
		}

		public static DateTime ToDate(object value)
		{
			if (value is DateTime)
			{
				return (DateTime) value;
			}
			return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		static SqliteCommand Prepare(string strSql, Dictionary<string, object> pars)
		{
			SqliteCommand c = db.CreateCommand();
			c.CommandText = Translate(strSql);
			foreach (Match m in Regex.Matches(Regex.Replace(c.CommandText, "'[^']*'", "''"), @"@\w+"))
			{
				object value;
				if (!c.Parameters.Contains(m.Value) && pars.TryGetValue(m.Value, out value))
				{
					c.Parameters.AddWithValue(m.Value, ToIso(value));
				}
			}
			return c;
		}

		static string Translate(string strSql)
		{
			// string literals and the text between them
			List<string> parts = new List<string>(Regex.Split(strSql, "('(?:[^']|'')*')"));
			bool bCreate = Regex.IsMatch(strSql, @"^\s*create\s+table", RegexOptions.IgnoreCase);
			for (int i = 0; i < parts.Count; i++)
			{
				if (i % 2 == 1)
				{
					string strText = parts[i].Substring(1, parts[i].Length - 2);
					if (DatePattern.IsMatch(strText))
					{
						parts[i] = "'" + ToIso(strText) + "'";
					}
					continue;
				}
				string str = parts[i];
				// '%' + @p0 + '%': + beside a string is concatenation
				if (i > 0)
				{
					str = Regex.Replace(str, @"^\s*\+", " ||");
				}
				if (i < parts.Count - 1)
				{
					str = Regex.Replace(str, @"\+\s*$", "|| ");
				}
				str = Regex.Replace(str, @"\bgetdate\s*\(\s*\)", "datetime('now','localtime')", RegexOptions.IgnoreCase);
				str = Regex.Replace(str, @"\bdatediff\s*\(\s*(dd|day)\s*,", "datediff('dd',", RegexOptions.IgnoreCase);
				if (bCreate)
				{
					str = Regex.Replace(str, @"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)\s*primary\s+key", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
					str = Regex.Replace(str, @"\b(n?varchar|n?char)\s*\(\s*\w+\s*\)", "$0 COLLATE NOCASE", RegexOptions.IgnoreCase);
				}
				parts[i] = str;
			}
			strSql = string.Join("", parts.ToArray());

			// Insert into T values(...) with one value fewer than T has columns fills the columns
			// after the identity.
			Match m = Regex.Match(strSql, @"^\s*insert\s+into\s+(\w+)\s+values\s*\(", RegexOptions.IgnoreCase);
			if (m.Success)
			{
				List<string> columns = new List<string>();
				SqliteCommand c = db.CreateCommand();
				c.CommandText = "pragma table_info(" + m.Groups[1].Value + ")";
				using (SqliteDataReader r = c.ExecuteReader())
				{
					while (r.Read())
					{
						columns.Add(r.GetString(1));
					}
				}
				if (columns.Count > 0 && CountValues(strSql.Substring(m.Length)) == columns.Count - 1)
				{
					columns.RemoveAt(0);
					strSql = strSql.Insert(m.Groups[1].Index + m.Groups[1].Length, " (" + string.Join(",", columns.ToArray()) + ")");
				}
			}
			return strSql;
		}

		static int CountValues(string strValues)
		{
			int nDepth = 0, nCount = 1;
			bool bQuote = false;
			foreach (char c in strValues)
			{
				if (c == '\'')
				{
					bQuote = !bQuote;
				}
				else if (!bQuote && c == '(')
				{
					nDepth++;
				}
				else if (!bQuote && c == ')' && nDepth-- == 0)
				{
					break;
				}
				else if (!bQuote && c == ',' && nDepth == 0)
				{
					nCount++;
				}
			}
			return nCount;
		}

		#endregion
	}
}
