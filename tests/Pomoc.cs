using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SerwerGT;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A new konfig.db in a folder of its own, terminals on loopback sockets, companies on the ERP stand-ins.
    /// </summary>
    public static class Pomoc
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The settings as the programs start with them, before any test changed them.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<System.Reflection.FieldInfo, object> Domyslne =
            typeof(opcje.o).GetFields().Concat(typeof(szablony.o).GetFields()).ToDictionary(f => f, f => f.GetValue(null));

        public static string NowaBaza()
        {
            string dir = Path.Combine(Path.GetTempPath(), "xmag_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            SerwerGT.Program.dev = true;
            SerwerGT.Program.navireo = false;
            SerwerGT.Program.jakiGM = SerwerGT.Program.JakiGM.Subiekt;
            opcje.nr_szablonu = 1;
            foreach (var d in Domyslne) d.Key.SetValue(null, d.Value);
            new DB().OpenDB();
            return dir;
        }

        public static int WolnyPort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// A server on a new database, listening on a free port.
        /// </summary>
        public static rootServer Serwer()
        {
            NowaBaza();
            opcje.o.port = WolnyPort();
            opcje.Save(new { opcje.o.port });
            var rs = new rootServer();
            rs.Start();
            return rs;
        }

        /// <summary>
        /// Stops a server of a test: its listener, and its timer, which would tick in a later test's message loop.
        /// </summary>
        public static void Zatrzymaj(rootServer rs)
        {
            rs.listener.Stop();
            ((System.Windows.Forms.Timer)typeof(rootServer).GetField("tm", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(rs)).Enabled = false;
        }

        public static socket Terminal()
        {
            var c = new TcpClient();
            c.Connect(IPAddress.Loopback, opcje.o.port);
            return new socket(c.Client);
        }

        public static orders.Login Login(string order, string podmiot = "Firma", string device = "ab-12:cd")
        {
            return new orders.Login { order = order, podmiot = podmiot, nazwa_terminala = "T1", device_id = device, ver = "1.0", ver_protocol = orders.DajWersjeProtokolu() };
        }

        /// <summary>
        /// Runs a command as threadServer's dispatch does behind the licence check; the input is
        /// sent first and the replies are read from the returned terminal side.
        /// </summary>
        public static socket Rozkaz<T>(threadServer ts, string order, T we, out bool wynik) where T : class
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var c = new TcpClient();
            c.Connect(IPAddress.Loopback, ((IPEndPoint)l.LocalEndpoint).Port);
            var serwer = new socket(l.AcceptSocket());
            l.Stop();
            var terminal = new socket(c.Client);
            if (we != null) terminal.Send(we);
            ts.gm.login.order = order;
            wynik = ts.Rozkaz(serwer);
            return terminal;
        }

        public static socket Rozkaz<T>(threadServer ts, string order, T we) where T : class
        {
            bool wynik;
            return Rozkaz(ts, order, we, out wynik);
        }

        /// <summary>
        /// A company on the stand-in: erp/name.db with the schema shipped in stubs/.
        /// </summary>
        public static SQLiteConnection Podmiot(string nazwa, string schemat)
        {
            Directory.CreateDirectory("erp");
            var c = new SQLiteConnection("Data Source=" + GM.PlikPodmiotu(nazwa));
            c.Open();
            Sql(c, File.ReadAllText(Path.Combine(Bin, schemat)));
            return c;
        }

        public static void Sql(SQLiteConnection c, string sql, params object[] p)
        {
            var cmd = new SQLiteCommand(sql, c);
            for (int i = 0; i < p.Length; i++) cmd.Parameters.AddWithValue("@p" + i, p[i]);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// A logged-in Subiekt session of the company Firma (NIP 526-104-08-27), behind the licence check.
        /// </summary>
        public static threadServer Subiekt()
        {
            using (var c = Podmiot("Firma", "subiekt.sql"))
                Sql(c, "INSERT INTO DanePodmiotu VALUES ('PL 526-104-08-27')");
            var ts = new threadServer();
            Assert.Equal(0, ts.gm.Login(Login("LogujTylko")).err);
            return ts;
        }
    }
}
