// Stand-in for SQL Server: writes the TDS tokens of a response (MS-TDS 7.4) into a buffer
// that TdsSession sends as packets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>The SQL Server type a result column is sent as.</summary>
    public enum ColumnKind { Int, BigInt, Bit, Float, DateTime, Decimal, NVarChar, NVarCharMax, VarBinary, VarBinaryMax, Guid }

    public sealed class Column
    {
        public string Name;
        public ColumnKind Kind;
        public byte Scale;
    }

    public sealed class TdsWriter
    {
        public const byte DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5;
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

        readonly MemoryStream buf = new MemoryStream();
        long lastDone = -1;

        public byte[] ToArray() { return buf.ToArray(); }
        public long Length { get { return buf.Length; } }
        public bool HasDone { get { return lastDone >= 0; } }

        public void Byte(int b) { buf.WriteByte((byte)b); }
        public void UShort(int v) { Byte(v & 0xFF); Byte((v >> 8) & 0xFF); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void Bytes(byte[] b) { buf.Write(b, 0, b.Length); }
        public void BVarChar(string s) { s = s ?? ""; if (s.Length > 255) s = s.Substring(0, 255); Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void USVarChar(string s) { s = s ?? ""; if (s.Length > 65535) s = s.Substring(0, 65535); UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        /// <summary>A token whose body starts with a USHORT length: writes the body through f and fills the length in.</summary>
        void Sized(int token, Action f)
        {
            Byte(token);
            long at = buf.Position;
            UShort(0);
            f();
            long end = buf.Position;
            buf.Position = at;
            UShort((int)(end - at - 2));
            buf.Position = end;
        }

        public void LoginAck(string progName, byte major, byte minor, int build)
        {
            Sized(0xAD, () =>
            {
                Byte(1); // SQL_TSQL
                Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
                BVarChar(progName);
                Byte(major); Byte(minor); Byte((build >> 8) & 0xFF); Byte(build & 0xFF);
            });
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Sized(0xE3, () => { Byte(type); BVarChar(newValue); BVarChar(oldValue); });
        }

        public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
        {
            Sized(0xE3, () =>
            {
                Byte(type);
                Byte(newValue.Length); Bytes(newValue);
                Byte(oldValue.Length); Bytes(oldValue);
            });
        }

        public void Info(int number, string message, string server)
        {
            Message(0xAB, number, 0, message, server);
        }

        public void Error(int number, byte severity, string message, string server)
        {
            Message(0xAA, number, severity, message, server);
        }

        void Message(int token, int number, byte severity, string message, string server)
        {
            Sized(token, () =>
            {
                Int(number);
                // State and line number are always 1, whereas SQL Server reports the state of the
                // error and the line of the batch where it happened.
                Byte(1); // state
                Byte(severity);
                USVarChar(message);
                BVarChar(server);
                BVarChar("");
                Int(1); // line number
            });
        }

        /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
        public void Done(int token, int status, ushort curCmd, long rows)
        {
            if (token == 0xFD || token == 0xFF) lastDone = buf.Position;
            Byte(token);
            UShort(status);
            UShort(curCmd);
            Long(rows);
        }

        /// <summary>The last DONE/DONEINPROC written loses its DONE_MORE bit, or a final one is added.</summary>
        public void FinishDone(int token)
        {
            if (lastDone >= 0 && token == 0xFD)
            {
                long end = buf.Position;
                buf.Position = lastDone + 1;
                int lo = buf.ReadByte();
                buf.Position = lastDone + 1;
                Byte(lo & ~DoneMore);
                buf.Position = end;
            }
            else if (token == 0xFD) Done(0xFD, DoneFinal, 0, 0);
        }

        public void ReturnStatus(int value) { Byte(0x79); Int(value); }

        public void ColMetadata(List<Column> cols)
        {
            Byte(0x81);
            UShort(cols.Count);
            foreach (Column c in cols)
            {
                Int(0); // user type
                // Every column is declared nullable, whereas SQL Server reports the nullability of
                // each column.
                UShort(0x0001 | 0x0008); // nullable, updateable unknown
                TypeInfo(c);
                BVarChar(c.Name);
            }
        }

        void TypeInfo(Column c)
        {
            switch (c.Kind)
            {
                case ColumnKind.Int: Byte(0x26); Byte(4); break;
                case ColumnKind.BigInt: Byte(0x26); Byte(8); break;
                case ColumnKind.Bit: Byte(0x68); Byte(1); break;
                case ColumnKind.Float: Byte(0x6D); Byte(8); break;
                case ColumnKind.DateTime: Byte(0x6F); Byte(8); break;
                case ColumnKind.Guid: Byte(0x24); Byte(16); break;
                // Decimal columns are always declared with length 17 and precision 38, whereas SQL
                // Server sends the declared precision of the column and a length that follows from
                // it.
                case ColumnKind.Decimal: Byte(0x6A); Byte(17); Byte(38); Byte(c.Scale); break;
                case ColumnKind.NVarChar: Byte(0xE7); UShort(8000); Bytes(Collation); break;
                case ColumnKind.NVarCharMax: Byte(0xE7); UShort(0xFFFF); Bytes(Collation); break;
                case ColumnKind.VarBinary: Byte(0xA5); UShort(8000); break;
                case ColumnKind.VarBinaryMax: Byte(0xA5); UShort(0xFFFF); break;
            }
        }

        public void Row(List<Column> cols, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < cols.Count; i++) Value(cols[i], values[i]);
        }

        void Value(Column c, object v)
        {
            bool isNull = v == null || v is DBNull;
            switch (c.Kind)
            {
                case ColumnKind.Int:
                    if (isNull) Byte(0); else { Byte(4); Int(Convert.ToInt32(v, CultureInfo.InvariantCulture)); }
                    break;
                case ColumnKind.BigInt:
                    if (isNull) Byte(0); else { Byte(8); Long(Convert.ToInt64(v, CultureInfo.InvariantCulture)); }
                    break;
                case ColumnKind.Bit:
                    if (isNull) Byte(0); else { Byte(1); Byte(Convert.ToBoolean(v, CultureInfo.InvariantCulture) ? 1 : 0); }
                    break;
                case ColumnKind.Float:
                    if (isNull) Byte(0); else { Byte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v, CultureInfo.InvariantCulture))); }
                    break;
                case ColumnKind.DateTime:
                    if (isNull) Byte(0); else { Byte(8); DateTimeValue((DateTime)v); }
                    break;
                case ColumnKind.Guid:
                    if (isNull) Byte(0); else { Byte(16); Bytes(((Guid)v).ToByteArray()); }
                    break;
                case ColumnKind.Decimal:
                    if (isNull) Byte(0); else DecimalValue(Convert.ToDecimal(v, CultureInfo.InvariantCulture), c.Scale);
                    break;
                case ColumnKind.NVarChar:
                    if (isNull) UShort(0xFFFF); else { byte[] b = Encoding.Unicode.GetBytes((string)v); UShort(b.Length); Bytes(b); }
                    break;
                case ColumnKind.VarBinary:
                    if (isNull) UShort(0xFFFF); else { byte[] b = (byte[])v; UShort(b.Length); Bytes(b); }
                    break;
                case ColumnKind.NVarCharMax:
                case ColumnKind.VarBinaryMax:
                    if (isNull) Long(-1);
                    else
                    {
                        byte[] b = c.Kind == ColumnKind.NVarCharMax ? Encoding.Unicode.GetBytes((string)v) : (byte[])v;
                        Long(b.Length);
                        if (b.Length > 0) { Int(b.Length); Bytes(b); }
                        Int(0);
                    }
                    break;
            }
        }

        static readonly DateTime Base = new DateTime(1900, 1, 1);
        static readonly DateTime Min = new DateTime(1753, 1, 1), Max = new DateTime(9999, 12, 31, 23, 59, 59, 997);

        void DateTimeValue(DateTime d)
        {
            // Values outside the datetime range are clamped to its bounds instead of failing,
            // whereas SQL Server cannot hold such a value in a datetime column at all.
            if (d < Min) d = Min;
            if (d > Max) d = Max;
            int days = (d.Date - Base).Days;
            long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
            if (ticks >= 300L * 86400) { days++; ticks = 0; }
            Int(days);
            Int((int)(uint)ticks);
        }

        void DecimalValue(decimal d, int scale)
        {
            int[] bits = decimal.GetBits(d);
            BigInteger m = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
            int s0 = (bits[3] >> 16) & 0xFF;
            if (scale > s0) m *= BigInteger.Pow(10, scale - s0);
            else if (scale < s0) m /= BigInteger.Pow(10, s0 - scale);
            Byte(17);
            Byte(bits[3] < 0 ? 0 : 1);
            byte[] mag = m.ToByteArray();
            var b = new byte[16];
            Array.Copy(mag, b, Math.Min(mag.Length, 16));
            Bytes(b);
        }
    }
}
