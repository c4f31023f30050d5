// Stand-in for the company's SQL Server, whose rpt18_/rpt19_ procedures can't be had here.
// A TDS 7.4 listener on 127.0.0.1 (port from the first argument, 1433 by default, 0 for a free one)
// that takes any login without encryption. Every stored-procedure call answers one result set that
// echoes it: column "procedure", then one column per parameter (ints as int, text as nvarchar, a
// table-valued parameter as its values joined with ","). An sp_executesql batch of
// "exec [dbo].[name] @a, @b;" statements answers one such set per exec. The report-settings
// procedures keep what they are given per report name, position and user. A request it can't
// read answers an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace allano
{
    class ResultSet
    {
        public List<string> Columns = new List<string>();
        public List<object[]> Rows = new List<object[]>();
    }

    static class SqlServer
    {
        // SQL_Latin1_General_CP1_CI_AS: LCID 1033, code page 1252.
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly Dictionary<string, object> saved = new Dictionary<string, object>();

        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 1433);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                byte type;
                byte[] message;
                while ((message = ReadMessage(stream, out type)) != null)
                {
                    byte[] answer;
                    try
                    {
                        answer = Answer(type, message);
                    }
                    catch (Exception e)
                    {
                        // Every failure goes back as error 50000 at severity 16, whatever caused
                        // it, where SQL Server would report its own error number.
                        answer = Error(e.Message);
                    }
                    WriteMessage(stream, answer);
                }
            }
        }

        static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(stream, header))
                    return null;
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFully(stream, payload))
                    return null;
                message.Write(payload, 0, payload.Length);
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        // Sends a tabular response, split into packets of at most 4096 bytes.
        static void WriteMessage(Stream stream, byte[] answer)
        {
            // Packets are capped at 4096 bytes whatever packet size the client asked for at login,
            // unlike SQL Server, which uses the negotiated size.
            const int size = 4096 - 8;
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < answer.Length; offset += size)
            {
                int length = Math.Min(size, answer.Length - offset);
                bool last = offset + length >= answer.Length;
                byte[] header = { 0x04, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0x00, 0x33, packetId++, 0x00 };
                stream.Write(header, 0, 8);
                stream.Write(answer, offset, length);
            }
            stream.Flush();
        }

        static byte[] Answer(byte type, byte[] message)
        {
            switch (type)
            {
                case 0x12: // PRELOGIN: version 16.0.2000, encryption not supported
                    return new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 16, 0, 0x07, 0xD0, 0, 0, 0x02 };
                case 0x10: // LOGIN7: any login is accepted
                    return Login();
                case 0x03: // RPC
                    return Rpc(new TdsReader(message));
                default:
                    // Plain SQL batches and attention requests also end up here, where SQL Server
                    // would run or honour them.
                    throw new NotSupportedException("The stand-in can't read a request of type " + type + ".");
            }
        }

        /// <summary>
        /// The login message is never read, so user name, password and database are all ignored,
        /// unlike SQL Server, which checks them and refuses a failed login.
        /// </summary>
        static byte[] Login()
        {
            MemoryStream answer = new MemoryStream();
            BinaryWriter w = new BinaryWriter(answer);
            w.Write((byte)0xE3); // ENVCHANGE: collation
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(Collation);
            w.Write((byte)0);
            byte[] name = Encoding.Unicode.GetBytes("SQL Server stand-in");
            w.Write((byte)0xAD); // LOGINACK: TDS 7.4
            w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write((byte)(name.Length / 2));
            w.Write(name);
            w.Write(new byte[] { 16, 0, 0x07, 0xD0 });
            Done(w, 0xFD, 0x00, 0x00, 0);
            return answer.ToArray();
        }

        static byte[] Rpc(TdsReader r)
        {
            r.Skip(r.ReadInt32() - 4); // ALL_HEADERS
            ushort nameLength = r.ReadUInt16();
            string procedure = nameLength != 0xFFFF ? r.ReadUcs2(nameLength) : r.ReadUInt16() == 10 ? "sp_executesql" : null;
            // Only procedure id 10 is known here, while SQL Server also accepts its other special
            // procedures by id, such as sp_prepare and sp_execute.
            if (procedure == null)
                throw new NotSupportedException("The stand-in can't read a call by procedure id.");
            r.ReadUInt16(); // option flags
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (r.More)
            {
                string name = r.ReadBVarChar().TrimStart('@');
                r.ReadByte(); // status flags
                parameters.Add(new KeyValuePair<string, object>(name, r.ReadTypeInfo()()));
            }

            List<ResultSet> sets = procedure == "sp_executesql" ? Batch(parameters) : Call(procedure, parameters);
            MemoryStream answer = new MemoryStream();
            BinaryWriter w = new BinaryWriter(answer);
            foreach (ResultSet set in sets)
                WriteSet(w, set);
            Done(w, 0xFE, 0x00, 0xE0, 0);
            return answer.ToArray();
        }

        // sp_executesql: the statement, the declarations, then the variables by name.
        static List<ResultSet> Batch(List<KeyValuePair<string, object>> parameters)
        {
            // The declarations in the second parameter are skipped and never checked against the
            // variables passed, unlike SQL Server.
            Dictionary<string, object> variables = parameters.Skip(2).ToDictionary(p => p.Key, p => p.Value);
            List<ResultSet> sets = new List<ResultSet>();
            foreach (string statement in ((string)parameters[0].Value).Split(';').Select(s => s.Trim()).Where(s => s != ""))
            {
                // Only exec statements whose arguments are variables are understood here, so any
                // other T-SQL, or a literal argument, answers an error where SQL Server would run
                // it.
                Match exec = Regex.Match(statement, @"^exec\s+(\S+?)(\s+@\w+(\s*,\s*@\w+)*)?$", RegexOptions.IgnoreCase);
                if (!exec.Success)
                    throw new NotSupportedException("The stand-in can't read the statement: " + statement);
                List<KeyValuePair<string, object>> args = new List<KeyValuePair<string, object>>();
                foreach (Match variable in Regex.Matches(exec.Groups[2].Value, @"@(\w+)"))
                {
                    string name = variable.Groups[1].Value;
                    if (!variables.ContainsKey(name))
                        throw new NotSupportedException("Must declare the scalar variable \"@" + name + "\".");
                    args.Add(new KeyValuePair<string, object>(name, variables[name]));
                }
                sets.AddRange(Call(exec.Groups[1].Value, args));
            }
            return sets;
        }

        static List<ResultSet> Call(string procedure, List<KeyValuePair<string, object>> args)
        {
            // Schema and brackets are dropped, so every schema names the same procedure, unlike
            // SQL Server, where schemas keep procedures apart.
            procedure = procedure.Substring(procedure.LastIndexOf('.') + 1).Trim('[', ']');
            switch (procedure)
            {
                case "rpt19_save_report_column":
                    Save("column", args);
                    break;
                case "rpt19_save_report_param":
                    Save("param", args);
                    break;
                case "rpt19_get_report_column":
                    return new List<ResultSet> { Saved("column", args), Saved("param", args) };
                case "rpt19_get_report_param":
                    return new List<ResultSet> { Saved("param", args) };
            }
            // Every other name, even one that does not exist, answers an echo row instead of SQL
            // Server's could-not-find-procedure error.
            ResultSet echo = new ResultSet();
            echo.Columns.Add("procedure");
            echo.Columns.AddRange(args.Select(a => a.Key));
            echo.Rows.Add(new object[] { procedure }.Concat(args.Select(a => a.Value)).ToArray());
            return new List<ResultSet> { echo };
        }

        // Settings are kept per report name, position (compared as text) and user.
        static string Key(string kind, List<KeyValuePair<string, object>> args)
        {
            Dictionary<string, object> given = args.ToDictionary(a => a.Key, a => a.Value);
            return kind + "\n" + given["_reportname"] + "\n" + given["_reportpos"] + "\n" + given["_username"];
        }

        static void Save(string kind, List<KeyValuePair<string, object>> args)
        {
            object value = args.First(a => a.Key == "_" + kind).Value;
            lock (saved)
                saved[Key(kind, args)] = value;
        }

        static ResultSet Saved(string kind, List<KeyValuePair<string, object>> args)
        {
            ResultSet set = new ResultSet();
            set.Columns.Add(kind);
            lock (saved)
                if (saved.TryGetValue(Key(kind, args), out object value))
                    set.Rows.Add(new[] { value });
            return set;
        }

        static void WriteSet(BinaryWriter w, ResultSet set)
        {
            // Each column's type is guessed from the first row: int if that value is an int,
            // otherwise nvarchar(max), and an empty set is typed all nvarchar. SQL Server instead
            // takes the types from the procedure's query.
            bool[] isInt = set.Columns.Select((c, i) => set.Rows.Count > 0 && set.Rows[0][i] is int).ToArray();
            w.Write((byte)0x81); // COLMETADATA
            w.Write((ushort)set.Columns.Count);
            for (int i = 0; i < set.Columns.Count; i++)
            {
                w.Write(0u); // user type
                w.Write((ushort)0x0001); // nullable
                if (isInt[i])
                {
                    w.Write((byte)0x26);
                    w.Write((byte)4);
                }
                else
                {
                    w.Write((byte)0xE7); // nvarchar(max)
                    w.Write((ushort)0xFFFF);
                    w.Write(Collation);
                }
                WriteBVarChar(w, set.Columns[i]);
            }
            foreach (object[] row in set.Rows)
            {
                w.Write((byte)0xD1); // ROW
                for (int i = 0; i < row.Length; i++)
                {
                    if (isInt[i])
                    {
                        w.Write((byte)(row[i] == null ? 0 : 4));
                        if (row[i] != null)
                            w.Write((int)row[i]);
                    }
                    else if (row[i] == null)
                        w.Write(ulong.MaxValue);
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i]));
                        w.Write((ulong)text.Length);
                        if (text.Length > 0)
                        {
                            w.Write((uint)text.Length);
                            w.Write(text);
                        }
                        w.Write(0u);
                    }
                }
            }
            Done(w, 0xFF, 0x11, 0xC1, set.Rows.Count); // DONEINPROC: more, count
        }

        static byte[] Error(string text)
        {
            MemoryStream answer = new MemoryStream();
            BinaryWriter w = new BinaryWriter(answer);
            byte[] message = Encoding.Unicode.GetBytes(text);
            byte[] server = Encoding.Unicode.GetBytes("stand-in");
            w.Write((byte)0xAA); // ERROR
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length + 1 + server.Length + 1 + 4));
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)(message.Length / 2));
            w.Write(message);
            w.Write((byte)(server.Length / 2));
            w.Write(server);
            w.Write((byte)0);
            w.Write(0);
            Done(w, 0xFD, 0x02, 0x00, 0);
            return answer.ToArray();
        }

        static void Done(BinaryWriter w, byte token, ushort status, ushort command, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write(command);
            w.Write(count);
        }

        static void WriteBVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }

    class TdsReader
    {
        readonly byte[] data;
        int position;

        public TdsReader(byte[] data)
        {
            this.data = data;
        }

        public bool More => position < data.Length;

        public byte[] ReadBytes(int count)
        {
            if (count < 0 || position + count > data.Length)
                throw new NotSupportedException("The stand-in can't read the request: it ends too soon.");
            byte[] bytes = new byte[count];
            Array.Copy(data, position, bytes, 0, count);
            position += count;
            return bytes;
        }

        public void Skip(int count) => ReadBytes(count);

        public byte ReadByte() => ReadBytes(1)[0];

        public ushort ReadUInt16() => BitConverter.ToUInt16(ReadBytes(2), 0);

        public int ReadInt32() => BitConverter.ToInt32(ReadBytes(4), 0);

        public string ReadUcs2(int length) => Encoding.Unicode.GetString(ReadBytes(length * 2));

        public string ReadBVarChar() => ReadUcs2(ReadByte());

        // Reads a TYPE_INFO and answers the reader of a value of that type.
        public Func<object> ReadTypeInfo()
        {
            byte type = ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                    ReadByte();
                    return ReadIntN;
                case 0xE7: // NVARCHAR
                case 0xA7: // BIGVARCHAR
                    ushort maxLength = ReadUInt16();
                    Skip(5); // collation
                    Encoding encoding = type == 0xE7 ? Encoding.Unicode : Encoding.GetEncoding(1252);
                    if (maxLength == 0xFFFF)
                        return () => ReadPlp(encoding);
                    return () =>
                    {
                        ushort length = ReadUInt16();
                        return length == 0xFFFF ? null : encoding.GetString(ReadBytes(length));
                    };
                case 0xF3: // TVP: database, schema and type name
                    ReadBVarChar();
                    ReadBVarChar();
                    ReadBVarChar();
                    return ReadTvp;
                default:
                    throw new NotSupportedException("The stand-in can't read a parameter of type 0x" + type.ToString("X2") + ".");
            }
        }

        object ReadIntN()
        {
            byte length = ReadByte();
            if (length == 0)
                return null;
            if (length != 4)
                throw new NotSupportedException("The stand-in can't read an integer of " + length + " bytes.");
            return ReadInt32();
        }

        object ReadPlp(Encoding encoding)
        {
            if (BitConverter.ToUInt64(ReadBytes(8), 0) == ulong.MaxValue)
                return null;
            MemoryStream text = new MemoryStream();
            for (int chunk = ReadInt32(); chunk != 0; chunk = ReadInt32())
                text.Write(ReadBytes(chunk), 0, chunk);
            return encoding.GetString(text.ToArray());
        }

        // A table-valued parameter answers its values joined with ",".
        object ReadTvp()
        {
            List<Func<object>> columns = new List<Func<object>>();
            ushort count = ReadUInt16();
            for (int i = 0; count != 0xFFFF && i < count; i++)
            {
                Skip(6); // user type, flags
                columns.Add(ReadTypeInfo());
                ReadBVarChar();
            }
            for (byte token = ReadByte(); token != 0x00; token = ReadByte()) // order unique, column ordering
                Skip(ReadUInt16() * (token == 0x10 ? 3 : 2));
            List<string> values = new List<string>();
            while (ReadByte() == 0x01)
                foreach (Func<object> column in columns)
                    values.Add(Convert.ToString(column()));
            return string.Join(",", values);
        }
    }
}
