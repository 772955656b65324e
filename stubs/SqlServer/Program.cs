// A stand-in for SQL Server, which can't be had here. It listens on 127.0.0.1 and speaks TDS 7.4 as
// Mono's System.Data.SqlClient does: PRELOGIN (no encryption), LOGIN7 (any user is let in), SQL batches
// and RPC sp_executesql with parameters. Statements run on SQLite (Mono.Data.Sqlite) after the T-SQL
// rewrites of Database.cs (class Dialect); results go back as COLMETADATA/ROW/DONE, failures as ERROR tokens.
//
//   mono SqlServer.exe PORT [DATABASE_FILE|:memory:] [--init SCHEMA.sql] [--until-stdin-closes]
// The schema loads into an empty database. With --until-stdin-closes it ends when its standard input does
// (a test that started it has ended).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string file = ":memory:", init = null;
			int port = 0;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--init" && i + 1 < args.Length) init = args[++i];
				else if (args[i] == "--until-stdin-closes")
					new Thread(() => { while (Console.In.Read() != -1) { } Environment.Exit(0); }) { IsBackground = true }.Start();
				else if (port == 0 && int.TryParse(args[i], out port)) { }
				else file = args[i];
			}
			if (port == 0)
			{
				Console.Error.WriteLine("usage: mono SqlServer.exe PORT [DATABASE_FILE|:memory:] [--init SCHEMA.sql] [--until-stdin-closes]");
				return 2;
			}

			var database = new Database(file);
			if (init != null && database.IsEmpty)
			{
				var reply = new TdsWriter();
				database.Run(File.ReadAllText(init), null, reply, false);
				if (reply.Failed) { Console.Error.WriteLine(reply.LastError); return 1; }
			}

			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:" + port);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				new Thread(() => new Session(client, database).Run()) { IsBackground = true }.Start();
			}
		}
	}

	/// <summary>One client connection: reads TDS messages and answers them.</summary>
	class Session
	{
		const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, Login7 = 16, PreLogin = 18;
		readonly TcpClient _client;
		readonly NetworkStream _stream;
		readonly Database _database;

		public Session(TcpClient client, Database database)
		{
			_client = client;
			_stream = client.GetStream();
			_database = database;
		}

		public void Run()
		{
			try
			{
				byte type;
				byte[] message;
				while (ReadMessage(out type, out message))
				{
					var reply = new TdsWriter();
					try
					{
						switch (type)
						{
							case PreLogin: WritePreLogin(reply); break;
							case Login7: WriteLoginAck(reply); break;
							case SqlBatch:
								_database.Run(Encoding.Unicode.GetString(message, HeadersLength(message), message.Length - HeadersLength(message)), null, reply, false);
								break;
							case Rpc: RunRpc(message, reply); break;
							// This only answers with the attention bit set, because each message
							// is answered in full before the next one is read, so nothing is still
							// running that could be cancelled.
							case Attention: reply.Done(TdsWriter.DoneAttention, 0); break;
							default: throw new NotSupportedException("TDS message type " + type + " is not supported");
						}
					}
					catch (Exception e) when (!(e is IOException))
					{
						reply = new TdsWriter();
						reply.Error(e.Message);
						reply.Done(TdsWriter.DoneError, 0);
					}
					Send(reply.ToArray());
				}
			}
			catch (IOException) { }
			catch (SocketException) { }
			finally { _client.Close(); }
		}

		static int HeadersLength(byte[] message)
		{
			return BitConverter.ToInt32(message, 0);
		}

		bool ReadMessage(out byte type, out byte[] message)
		{
			var body = new MemoryStream();
			var header = new byte[8];
			type = 0;
			message = null;
			while (true)
			{
				if (!ReadExactly(header, 8)) return false;
				type = header[0];
				int length = (header[2] << 8) | header[3];
				var data = new byte[length - 8];
				if (!ReadExactly(data, data.Length)) return false;
				body.Write(data, 0, data.Length);
				if ((header[1] & 1) != 0) break; // end of message
			}
			message = body.ToArray();
			return true;
		}

		bool ReadExactly(byte[] buffer, int count)
		{
			int done = 0;
			while (done < count)
			{
				int n = _stream.Read(buffer, done, count - done);
				if (n <= 0) return false;
				done += n;
			}
			return true;
		}

		void Send(byte[] payload)
		{
			// Packets are at most 4096 bytes, the TDS default, whatever packet size the client
			// asked for in LOGIN7.
			const int chunk = 4096 - 8;
			int offset = 0;
			byte packetId = 1;
			do
			{
				int n = Math.Min(chunk, payload.Length - offset);
				bool last = offset + n >= payload.Length;
				var packet = new byte[n + 8];
				packet[0] = Reply;
				packet[1] = (byte)(last ? 1 : 0);
				packet[2] = (byte)((n + 8) >> 8);
				packet[3] = (byte)(n + 8);
				packet[6] = packetId++;
				Buffer.BlockCopy(payload, offset, packet, 8, n);
				_stream.Write(packet, 0, packet.Length);
				offset += n;
			} while (offset < payload.Length);
		}

		static void WritePreLogin(TdsWriter reply)
		{
			// options VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off), each as token, offset, length
			byte[][] values = { new byte[] { 12, 0, 0, 1, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
			byte[] tokens = { 0, 1, 2, 4 };
			int offset = tokens.Length * 5 + 1;
			for (int i = 0; i < tokens.Length; i++)
			{
				reply.Byte(tokens[i]);
				reply.BigEndian16(offset);
				reply.BigEndian16(values[i].Length);
				offset += values[i].Length;
			}
			reply.Byte(0xFF);
			foreach (byte[] value in values) reply.Bytes(value);
		}

		/// <summary>
		/// The LOGIN7 record is never read: the reply always names master as the database, whereas
		/// SQL Server switches to the database the client asked for.
		/// </summary>
		static void WriteLoginAck(TdsWriter reply)
		{
			reply.EnvChange(1, Encoding.Unicode.GetBytes("master"), true);
			reply.EnvChange(7, TdsWriter.Collation, false);
			byte[] name = Encoding.Unicode.GetBytes("SqlServer stand-in");
			reply.Byte(0xAD); // LOGINACK
			reply.Int16(1 + 4 + 1 + name.Length + 4);
			reply.Byte(1);
			reply.Bytes(new byte[] { 0x74, 0, 0, 4 }); // TDS 7.4
			reply.Byte((byte)(name.Length / 2));
			reply.Bytes(name);
			reply.Bytes(new byte[] { 12, 0, 0, 1 });
			reply.Done(0, 0);
		}

		/// <summary>RPC: sp_executesql only (procedure id 10 or its name), with its parameters.</summary>
		void RunRpc(byte[] message, TdsWriter reply)
		{
			var reader = new TdsReader(message, HeadersLength(message));
			int nameLength = reader.UInt16();
			string procedure = nameLength == 0xFFFF ? (reader.UInt16() == 10 ? "sp_executesql" : "#") : reader.Text(nameLength);
			reader.UInt16(); // option flags
			var parameters = new List<KeyValuePair<string, object>>();
			while (!reader.End)
			{
				string name = reader.Text(reader.Byte());
				// The status byte that marks output parameters is skipped, so no output values go
				// back, unlike SQL Server.
				reader.Byte(); // status
				parameters.Add(new KeyValuePair<string, object>(name, reader.TypedValue()));
			}
			if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count == 0)
			{
				reply.Error("Only sp_executesql is supported, not " + procedure);
				reply.Done(TdsWriter.DoneError, 0);
				return;
			}
			string sql = Convert.ToString(parameters[0].Value);
			parameters.RemoveRange(0, Math.Min(2, parameters.Count)); // @stmt and @params
			_database.Run(sql, parameters, reply, true);
		}
	}

	/// <summary>Reads the typed parameter values of an RPC message.</summary>
	class TdsReader
	{
		readonly byte[] _data;
		int _pos;

		public TdsReader(byte[] data, int pos) { _data = data; _pos = pos; }
		public bool End { get { return _pos >= _data.Length || _data[_pos] == 0x80 || _data[_pos] == 0xFF; } }
		public byte Byte() { return _data[_pos++]; }
		public int UInt16() { _pos += 2; return BitConverter.ToUInt16(_data, _pos - 2); }
		public byte[] Bytes(int n) { var b = new byte[n]; Buffer.BlockCopy(_data, _pos, b, 0, n); _pos += n; return b; }
		public string Text(int chars) { return Encoding.Unicode.GetString(Bytes(chars * 2)); }

		public object TypedValue()
		{
			byte type = Byte();
			switch (type)
			{
				case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: case 0x6A: case 0x6C: // INTN, BITN, FLTN, DATETIMEN, GUID, DECIMALN, NUMERICN
				{
					Byte();
					int scale = 0;
					if (type == 0x6A || type == 0x6C) { Byte(); scale = Byte(); }
					int length = Byte();
					if (length == 0) return null;
					byte[] b = Bytes(length);
					switch (type)
					{
						case 0x26: return length == 1 ? b[0] : length == 2 ? BitConverter.ToInt16(b, 0) : length == 4 ? BitConverter.ToInt32(b, 0) : BitConverter.ToInt64(b, 0);
						case 0x68: return b[0] != 0;
						case 0x6D: return length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
						case 0x24: return new Guid(b).ToString();
						case 0x6F:
							return length == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2))
								: new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(BitConverter.ToUInt32(b, 4) * 10 / 3.0);
						default:
						{
							decimal value = 0;
							for (int i = length - 1; i >= 1; i--) value = value * 256 + b[i];
							for (int i = 0; i < scale; i++) value /= 10;
							return b[0] == 1 ? value : -value;
						}
					}
				}
				case 0x2A: case 0x2B: // DATETIME2N, DATETIMEOFFSETN
				{
					int scale = Byte();
					int length = Byte();
					if (length == 0) return null;
					byte[] b = Bytes(length);
					int timeLength = length - 3 - (type == 0x2B ? 2 : 0);
					long time = 0;
					for (int i = timeLength - 1; i >= 0; i--) time = time * 256 + b[i];
					for (int i = scale; i < 7; i++) time *= 10;
					int days = b[timeLength] | (b[timeLength + 1] << 8) | (b[timeLength + 2] << 16);
					var utc = new DateTime(1, 1, 1).AddDays(days).AddTicks(time);
					if (type == 0x2A) return utc.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
					var offset = TimeSpan.FromMinutes(BitConverter.ToInt16(b, length - 2));
					return new DateTimeOffset(utc + offset, offset).ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz", CultureInfo.InvariantCulture);
				}
				case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // N/VARCHAR, N/CHAR, VARBINARY, BINARY
				{
					int max = UInt16();
					bool text = type != 0xA5 && type != 0xAD;
					if (text) Bytes(5); // collation
					byte[] b;
					if (max == 0xFFFF) b = Plp();
					else { int length = UInt16(); b = length == 0xFFFF ? null : Bytes(length); }
					if (b == null || !text) return b;
					return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(28591).GetString(b);
				}
				case 0x63: case 0x23: // NTEXT, TEXT
				{
					Bytes(4 + 5);
					int length = BitConverter.ToInt32(Bytes(4), 0);
					if (length < 0) return null;
					byte[] b = Bytes(length);
					return type == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(28591).GetString(b);
				}
				// Types such as MONEY, XML, sql_variant and table-valued parameters fail here,
				// while SQL Server accepts them.
				default:
					throw new NotSupportedException("parameter type 0x" + type.ToString("X2") + " is not supported");
			}
		}

		byte[] Plp()
		{
			ulong total = BitConverter.ToUInt64(Bytes(8), 0);
			if (total == ulong.MaxValue) return null;
			var all = new MemoryStream();
			int chunk;
			while ((chunk = BitConverter.ToInt32(Bytes(4), 0)) != 0) all.Write(Bytes(chunk), 0, chunk);
			return all.ToArray();
		}
	}
}
