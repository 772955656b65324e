// Part of the SQL Server stand-in (see Program.cs): writes the TDS tokens of a reply.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServer
{
	enum Kind { TinyInt, SmallInt, Int, BigInt, Bit, Float, DateTimeOffset, Text, Binary }

	class TdsWriter
	{
		public const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
		public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General, case-insensitive
		readonly MemoryStream _out = new MemoryStream();

		public bool Failed { get; private set; }
		public string LastError { get; private set; }
		public byte[] ToArray() { return _out.ToArray(); }

		public void Byte(byte b) { _out.WriteByte(b); }
		public void Bytes(byte[] b) { _out.Write(b, 0, b.Length); }
		public void Int16(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
		public void Int32(int v) { Bytes(BitConverter.GetBytes(v)); }
		public void BigEndian16(int v) { Byte((byte)(v >> 8)); Byte((byte)v); }

		void ShortText(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

		public void EnvChange(byte type, byte[] value, bool text)
		{
			Byte(0xE3);
			Int16(1 + 1 + value.Length + 1);
			Byte(type);
			Byte((byte)(text ? value.Length / 2 : value.Length));
			Bytes(value);
			Byte(0);
		}

		public void Done(int status, long rows) { Done(0xFD, status, rows); }

		/// <summary>SqlClient counts the rows of a DONE as changed ones unless its command is SELECT.</summary>
		public void Done(byte token, int status, long rows, bool select = true)
		{
			Byte(token);
			Int16(status);
			// The command is reported only as SELECT or INSERT, whatever statement ran. SQL Server
			// itself reports the command that actually ran, such as UPDATE or DELETE.
			Int16(select ? 0xC1 : 0xC3); // current command: SELECT or INSERT
			Bytes(BitConverter.GetBytes(rows));
		}

		public void ReturnStatus(int value) { Byte(0x79); Int32(value); }

		public void Error(string message)
		{
			Failed = true;
			LastError = message;
			byte[] text = Encoding.Unicode.GetBytes(message);
			byte[] server = Encoding.Unicode.GetBytes("SqlServer");
			Byte(0xAA);
			Int16(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4);
			Int32(50000); // number
			Byte(1);      // state
			Byte(16);     // class: raised by SqlClient as SqlException
			Int16(message.Length);
			Bytes(text);
			Byte((byte)(server.Length / 2));
			Bytes(server);
			Byte(0);      // procedure
			Int32(1);     // line
		}

		public void Columns(string[] names, Kind[] kinds)
		{
			Byte(0x81); // COLMETADATA
			Int16(names.Length);
			for (int i = 0; i < names.Length; i++)
			{
				Int32(0);   // user type
				// Every column is declared nullable, even one the table holds as NOT NULL. SQL
				// Server would mark that column as not nullable.
				Int16(1);   // flags: nullable
				switch (kinds[i])
				{
					case Kind.TinyInt: Byte(0x26); Byte(1); break;
					case Kind.SmallInt: Byte(0x26); Byte(2); break;
					case Kind.Int: Byte(0x26); Byte(4); break;
					case Kind.BigInt: Byte(0x26); Byte(8); break;
					case Kind.Bit: Byte(0x68); Byte(1); break;
					case Kind.Float: Byte(0x6D); Byte(8); break;
					case Kind.DateTimeOffset: Byte(0x2B); Byte(7); break;
					case Kind.Binary: Byte(0xA5); Int16(0xFFFF); break;
					default: Byte(0xE7); Int16(0xFFFF); Bytes(Collation); break; // nvarchar(max)
				}
				ShortText(names[i]);
			}
		}

		public void Row(object[] values, Kind[] kinds)
		{
			Byte(0xD1); // ROW
			for (int i = 0; i < values.Length; i++)
			{
				object v = values[i] is DBNull ? null : values[i];
				try
				{
					switch (kinds[i])
					{
						case Kind.TinyInt: Fixed(v == null ? null : new[] { Convert.ToByte(v, CultureInfo.InvariantCulture) }); break;
						case Kind.SmallInt: Fixed(v == null ? null : BitConverter.GetBytes(Convert.ToInt16(v, CultureInfo.InvariantCulture))); break;
						case Kind.Int: Fixed(v == null ? null : BitConverter.GetBytes(Convert.ToInt32(v, CultureInfo.InvariantCulture))); break;
						case Kind.BigInt: Fixed(v == null ? null : BitConverter.GetBytes(Convert.ToInt64(v, CultureInfo.InvariantCulture))); break;
						case Kind.Bit: Fixed(v == null ? null : new[] { (byte)(Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0 ? 1 : 0) }); break;
						case Kind.Float: Fixed(v == null ? null : BitConverter.GetBytes(Convert.ToDouble(v, CultureInfo.InvariantCulture))); break;
						case Kind.DateTimeOffset: Fixed(v == null ? null : DateTimeOffsetBytes(v)); break;
						case Kind.Binary: Plp(v as byte[] ?? (v == null ? null : Encoding.UTF8.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture)))); break;
						default: Plp(v == null ? null : Encoding.Unicode.GetBytes(v is double ? ((double)v).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(v, CultureInfo.InvariantCulture))); break;
					}
				}
				catch (FormatException) { Fixed(null); } // a value SQLite kept in a column of another type
				catch (OverflowException) { Fixed(null); }
			}
		}

		void Fixed(byte[] value)
		{
			Byte((byte)(value == null ? 0 : value.Length));
			if (value != null) Bytes(value);
		}

		void Plp(byte[] value)
		{
			if (value == null) { Bytes(BitConverter.GetBytes(ulong.MaxValue)); return; }
			Bytes(BitConverter.GetBytes((ulong)value.Length));
			if (value.Length > 0) { Int32(value.Length); Bytes(value); }
			Int32(0);
		}

		static byte[] DateTimeOffsetBytes(object v)
		{
			DateTimeOffset d = v is DateTimeOffset ? (DateTimeOffset)v : DateTimeOffset.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
			DateTime utc = d.UtcDateTime;
			var b = new List<byte>();
			long time = utc.TimeOfDay.Ticks;
			for (int i = 0; i < 5; i++) b.Add((byte)(time >> (8 * i)));
			int days = (int)(utc.Date.Ticks / TimeSpan.TicksPerDay);
			for (int i = 0; i < 3; i++) b.Add((byte)(days >> (8 * i)));
			b.AddRange(BitConverter.GetBytes((short)d.Offset.TotalMinutes));
			return b.ToArray();
		}
	}
}
