// Stand-in for SQL Server: a TDS listener on 127.0.0.1 that keeps each database in a SQLite file.
//   mono SqlServerStandIn.exe --port 14330 --data <folder> [--schema <BaseSchema.sql>]
//   mono SqlServerStandIn.exe --init <sqlitefile> <schema.sql> [<more.sql> ...]
//       (applies the schema files, in order, to a new file and exits; a database file made so
//       beforehand, e.g. <folder>/EveryWhere.sqlite with two schemas, is then served as it is)
// Clients connect with "Server=127.0.0.1,PORT;Database=NAME;User Id=sa;Password=x;" (no encryption);
// Database=NAME is the file <folder>/NAME.sqlite, made with the schema when first used.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 1433;
            string init = null;
            var initSchemas = new System.Collections.Generic.List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string next = i + 1 < args.Length ? args[i + 1] : null;
                switch (a)
                {
                    case "--port": port = int.Parse(next); i++; break;
                    case "--data": Catalog.DataDir = next; i++; break;
                    case "--schema": Catalog.SchemaPath = next; i++; break;
                    case "--init":
                        init = next;
                        for (i += 2; i < args.Length && !args[i].StartsWith("--"); i++) initSchemas.Add(args[i]);
                        i--;
                        break;
                    default:
                        Console.Error.WriteLine("usage: SqlServerStandIn.exe --port N --data FOLDER [--schema FILE.sql] | --init FILE.sqlite SCHEMA.sql [MORE.sql ...]");
                        return 2;
                }
            }
            Catalog.RegisterFunctions();
            if (init != null)
            {
                if (File.Exists(init)) { Console.Error.WriteLine(init + " already exists"); return 1; }
                try { Catalog.Create(init, initSchemas.ToArray()); }
                catch (Exception e) { Console.Error.WriteLine("schema error: " + SqlError.From(e).Message); return 1; }
                return 0;
            }
            Directory.CreateDirectory(Catalog.DataDir);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", databases in " + Path.GetFullPath(Catalog.DataDir));
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(new TdsSession(client).Run) { IsBackground = true }.Start();
            }
        }
    }
}
