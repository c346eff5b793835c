// Stand-in for SQL Server, which can't be had on these machines: a small TDS (SQL Server wire
// protocol) listener on 127.0.0.1 that System.Data.SqlClient talks to unchanged. It accepts any
// login and runs each SQL batch in SQLite (one database file), answering with real result sets,
// row counts and errors. Only plain SQL batches: no TLS, no RPC, no transactions.
// Start it by hand: dotnet run --project stubs/SqlServer -- PORT FILE
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace WebServicesTesting.Stubs.SqlServer
{
    public class TdsServer : IDisposable
    {
        // column kinds, chosen from the declared SQLite type
        private const byte Int4 = 0, Int8 = 1, Float8 = 2, Text = 3;

        private TcpListener listener;
        private SqliteConnection database;
        private object gate = new object();

        /// <summary>
        /// Starts listening on 127.0.0.1 at the port (0 takes a free one) over the SQLite file.
        /// </summary>
        public TdsServer(int port, string databaseFile)
        {
            this.database = new SqliteConnection("Data Source=" + databaseFile);
            this.database.Open();
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            Thread accept = new Thread(this.Accept);
            accept.IsBackground = true;
            accept.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
        }

        public static void Main(string[] args)
        {
            TdsServer server = new TdsServer(int.Parse(args[0]), args[1]);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port + " over " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            this.listener.Stop();
            this.database.Dispose();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = this.listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                Thread serve = new Thread(() => this.Serve(client));
                serve.IsBackground = true;
                serve.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        if (type == 0x12)
                        {
                            Send(stream, PreLoginReply());
                        }
                        else if (type == 0x10)
                        {
                            Send(stream, LoginReply());
                        }
                        else if (type == 0x01)
                        {
                            Send(stream, this.RunBatch(message));
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Reads the packets of one message up to the one with the end-of-message bit; null at end
        /// of stream.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header, 8))
                {
                    return null;
                }
                type = header[0];
                byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(stream, data, data.Length))
                {
                    return null;
                }
                message.Write(data, 0, data.Length);
            }
            while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read == 0)
                {
                    return false;
                }
                done += read;
            }
            return true;
        }

        /// <summary>
        /// Sends a reply as tabular-result packets of at most 4096 bytes.
        /// </summary>
        private static void Send(Stream stream, byte[] reply)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(4088, reply.Length - offset);
                bool last = offset + size == reply.Length;
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = packetId++;
                Array.Copy(reply, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            }
            while (offset < reply.Length);
        }

        /// <summary>
        /// PRELOGIN reply: VERSION, ENCRYPTION not supported (so the client starts no TLS), no
        /// instance check, no MARS.
        /// </summary>
        private static byte[] PreLoginReply()
        {
            return new byte[]
            {
                0x00, 0x00, 21, 0x00, 6,
                0x01, 0x00, 27, 0x00, 1,
                0x02, 0x00, 28, 0x00, 1,
                0x04, 0x00, 29, 0x00, 1,
                0xFF,
                0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00,
                0x02,
                0x00,
                0x00
            };
        }

        /// <summary>
        /// Any login is accepted: LOGINACK for TDS 7.4, then DONE.
        /// </summary>
        private static byte[] LoginReply()
        {
            MemoryStream reply = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(reply);
            string program = "SqlServerStandIn";
            writer.Write((byte)0xAD);
            writer.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            writer.Write((byte)0x01);
            writer.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(writer, program);
            writer.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
            WriteDone(writer, 0x0000, 0, 0);
            return reply.ToArray();
        }

        /// <summary>
        /// Runs a SQL batch (ALL_HEADERS, then UCS-2 text) in SQLite and answers with each result
        /// set, then a DONE with the rows changed, or only an ERROR when the batch fails.
        /// </summary>
        private byte[] RunBatch(byte[] message)
        {
            int headersLength = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, headersLength, message.Length - headersLength);
            MemoryStream reply = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(reply);
            lock (this.gate)
            {
                try
                {
                    using (SqliteCommand command = this.database.CreateCommand())
                    {
                        command.CommandText = sql;
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0)
                                {
                                    WriteResultSet(writer, reader);
                                }
                            }
                            while (reader.NextResult());
                            int changed = reader.RecordsAffected;
                            WriteDone(writer, (ushort)(changed >= 0 ? 0x0010 : 0x0000), 0, Math.Max(changed, 0));
                        }
                    }
                }
                catch (Exception exception)
                {
                    // the error takes the place of what was written of the reply
                    writer.Flush();
                    reply.SetLength(0);
                    WriteError(writer, exception.Message);
                    WriteDone(writer, 0x0002, 0, 0);
                }
            }
            return reply.ToArray();
        }

        /// <summary>
        /// COLMETADATA, a ROW per row, then DONE with the row count and the more-results bit.
        /// </summary>
        private static void WriteResultSet(BinaryWriter writer, SqliteDataReader reader)
        {
            byte[] kinds = new byte[reader.FieldCount];
            for (int i = 0; i < kinds.Length; i++)
            {
                string declared = reader.GetDataTypeName(i).ToUpperInvariant();
                kinds[i] = declared.Contains("BIGINT") ? Int8
                    : declared.Contains("INT") ? Int4
                    : declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB") ? Float8
                    : Text;
            }
            // the rows are read first: an integer column without a declared BIGINT (an expression
            // such as MAX is typed "INTEGER") is sent as 8 bytes when one of its values needs them
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[kinds.Length];
                reader.GetValues(row);
                rows.Add(row);
                for (int i = 0; i < kinds.Length; i++)
                {
                    if (kinds[i] == Int4 && row[i] is long && ((long)row[i] < int.MinValue || (long)row[i] > int.MaxValue))
                    {
                        kinds[i] = Int8;
                    }
                }
            }
            writer.Write((byte)0x81);
            writer.Write((ushort)kinds.Length);
            for (int i = 0; i < kinds.Length; i++)
            {
                writer.Write((uint)0);
                writer.Write((ushort)0x0001);
                if (kinds[i] == Text)
                {
                    writer.Write((byte)0xE7);
                    writer.Write((ushort)8000);
                    writer.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                }
                else
                {
                    writer.Write((byte)(kinds[i] == Float8 ? 0x6D : 0x26));
                    writer.Write((byte)(kinds[i] == Int4 ? 4 : 8));
                }
                // SQLite names an expression column by its text; SQL Server names are 128 long at most
                string name = reader.GetName(i);
                WriteBVarChar(writer, name.Length > 128 ? name.Substring(0, 128) : name);
            }
            foreach (object[] row in rows)
            {
                writer.Write((byte)0xD1);
                for (int i = 0; i < kinds.Length; i++)
                {
                    WriteValue(writer, kinds[i], row[i]);
                }
            }
            WriteDone(writer, 0x0011, 0xC1, rows.Count);
        }

        private static void WriteValue(BinaryWriter writer, byte kind, object value)
        {
            if (value is DBNull)
            {
                if (kind == Text)
                {
                    writer.Write((ushort)0xFFFF);
                }
                else
                {
                    writer.Write((byte)0);
                }
            }
            else if (kind == Int4)
            {
                writer.Write((byte)4);
                writer.Write(Convert.ToInt32(value, CultureInfo.InvariantCulture));
            }
            else if (kind == Int8)
            {
                writer.Write((byte)8);
                writer.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (kind == Float8)
            {
                writer.Write((byte)8);
                writer.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            else
            {
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                writer.Write((ushort)text.Length);
                writer.Write(text);
            }
        }

        /// <summary>
        /// ERROR token of class 16, as for a failed statement.
        /// </summary>
        private static void WriteError(BinaryWriter writer, string message)
        {
            string server = "SqlServerStandIn";
            writer.Write((byte)0xAA);
            writer.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            writer.Write(50000);
            writer.Write((byte)1);
            writer.Write((byte)16);
            writer.Write((ushort)message.Length);
            writer.Write(Encoding.Unicode.GetBytes(message));
            WriteBVarChar(writer, server);
            writer.Write((byte)0);
            writer.Write(1);
        }

        private static void WriteDone(BinaryWriter writer, ushort status, ushort command, long count)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write(command);
            writer.Write(count);
        }

        private static void WriteBVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
