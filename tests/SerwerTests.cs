using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SerwerGT;
using sql = SerwerGT.sql;
using Xunit;

namespace Tests
{
    public class SerwerTests
    {
        /// <summary>
        /// Runs the real executable under mono in the fresh database directory.
        /// </summary>
        [Fact]
        public void Serwer_startuje_odpowiada_i_konczy_sie_plikiem_xmag_stop()
        {
            string dir = Pomoc.NowaBaza();
            opcje.o.port = Pomoc.WolnyPort();
            opcje.Save(new { opcje.o.port });
            // The table is dropped before start and must exist again after the server has run.
            DB.db.SQLCmd("DROP TABLE flagi_pola_wlasne");
            // The test's own connection stays closed until the server process has exited.
            DB.db.CloseConnectionDB();
            var p = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Pomoc.Bin, "SerwerGT.exe") + "\" /d") { WorkingDirectory = dir, UseShellExecute = false });
            try
            {
                socket t = null;
                // Up to 100 tries 100 ms apart, about 10 s, for the server to start listening.
                for (int i = 0; i < 100 && t == null; i++)
                {
                    try { t = Pomoc.Terminal(); } catch { System.Threading.Thread.Sleep(100); }
                }
                t.Send(new orders.Login { order = "ServerAlive" });
                Assert.Equal(0, t.Receive<threadServer.Err>().err);
                // xmag_run exists while the server runs. Creating xmag_stop must end the process
                // within 20 s and remove xmag_run.
                Assert.True(File.Exists(Path.Combine(dir, "xmag_run")));

                File.WriteAllText(Path.Combine(dir, "xmag_stop"), "");
                Assert.True(p.WaitForExit(20000));
                Assert.False(File.Exists(Path.Combine(dir, "xmag_run")));
            }
            finally
            {
                // Kills a server that did not stop, so it does not hold the port for later tests.
                if (!p.HasExited) p.Kill();
            }
            new DB().OpenDB();
            // The server brings the database to verDB 2 and creates the tables checked below.
            Assert.Equal("2", DB.db.GetValueSQL("SELECT wartosc FROM konfig WHERE nazwa = 'verDB'"));
            Assert.NotNull(DB.db.GetDTFromDB("SELECT * FROM zuzycie_zamowienia"));
            Assert.NotNull(DB.db.GetDTFromDB("SELECT * FROM flagi_pola_wlasne"));
        }

        [Fact]
        public void Serwer_odmawia_bez_device_id_i_przy_innej_wersji_protokolu()
        {
            var rs = Pomoc.Serwer();
            try
            {
                var t = Pomoc.Terminal();
                // An empty device id is refused with 16.
                t.Send(Pomoc.Login("LogujTylko", device: ""));
                Assert.Equal(16, t.Receive<threadServer.Err>().err);

                var wyzsza = Pomoc.Login("LogujTylko");
                // A protocol version one above the server's gives 18 and one below gives 19. Each
                // attempt opens a new connection.
                wyzsza.ver_protocol++;
                t = Pomoc.Terminal();
                t.Send(wyzsza);
                Assert.Equal(18, t.Receive<threadServer.Err>().err);

                var nizsza = Pomoc.Login("LogujTylko");
                nizsza.ver_protocol--;
                t = Pomoc.Terminal();
                t.Send(nizsza);
                Assert.Equal(19, t.Receive<threadServer.Err>().err);

                // A message cut short by the terminal closing the connection ends the read.
                var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                l.Start();
                var klient = new System.Net.Sockets.TcpClient();
                klient.Connect(System.Net.IPAddress.Loopback, ((System.Net.IPEndPoint)l.LocalEndpoint).Port);
                var serwer = new socket(l.AcceptSocket());
                l.Stop();
                klient.Client.Send(new byte[] { 100, 0, 0, 0, 1, 2, 3 });
                klient.Close();
                // The read runs on a task with a 10 s limit, so a read that blocks fails the test
                // instead of hanging it. A broken message must give null.
                var odczyt = System.Threading.Tasks.Task.Run(() => serwer.Receive<orders.Login>());
                Assert.True(odczyt.Wait(10000));
                Assert.Null(odczyt.Result);
            }
            finally { Pomoc.Zatrzymaj(rs); }
        }

        [Fact]
        public void Logowanie_bez_licencji_zapisuje_terminal_i_odmawia_bledem_15()
        {
            var rs = Pomoc.Serwer();
            try
            {
                using (var c = Pomoc.Podmiot("Firma", "subiekt.sql"))
                    Pomoc.Sql(c, "INSERT INTO DanePodmiotu VALUES ('PL 526-104-08-27')");
                var t = Pomoc.Terminal();
                t.Send(Pomoc.Login("LogujTylko"));
                var err = t.Receive<threadServer.Err>();
                Assert.Equal(15, err.err);
                Assert.Equal("Brak licencji. Aktywuj wersję testową lub zamów token!", err.errMsg);

                DataRow r = new sql.Terminale().Fill().Rows.Cast<DataRow>().Single();
                Assert.Equal("AB12CD", r["device_id"]);
                Assert.Equal("5261040827", r["nip"]);
                Assert.Equal("T1", r["nazwa"]);
                DataRow info = new sql.Info().GetLastInfo();
                Assert.Equal("Nowy terminal: T1", info["t1"]);
                Assert.Equal("Aby testować nowy terminal aktywuj go w opcji Terminale", info["info2"]);
            }
            finally { Pomoc.Zatrzymaj(rs); }
        }

        [Fact]
        public void Logowanie_do_nieznanego_podmiotu_konczy_sie_bledem_logowania()
        {
            var rs = Pomoc.Serwer();
            try
            {
                var t = Pomoc.Terminal();
                t.Send(Pomoc.Login("LogujTylko", podmiot: "Brak"));
                Assert.Equal(1, t.Receive<threadServer.Err>().err);
                // A login to a company that does not exist records no terminal.
                Assert.Equal(0, new sql.Terminale().Fill().Rows.Count);
            }
            finally { Pomoc.Zatrzymaj(rs); }
        }

        [Fact]
        public void Zyje_LogujTylko_i_Wyloguj_zapisuja_stan_terminala()
        {
            Pomoc.NowaBaza();
            var ts = Pomoc.Subiekt();
            Pomoc.Rozkaz<orders.Login>(ts, "LogujTylko", null);
            var terminal = new sql.Terminale();
            Assert.True(terminal.Fill("AB12CD", "5261040827"));
            // Resets the row so the Zyje order can be seen to set zalogowany to 1 and czas to
            // today.
            DB.db.SQLCmd("UPDATE terminale SET zalogowany = 0, czas = '2000-01-01 00:00:00'");

            var t = Pomoc.Rozkaz<orders.Login>(ts, "Zyje", null);
            Assert.Equal(0, t.Receive<threadServer.Err>().err);
            DataRow r = terminal.Fill().Rows[0];
            Assert.Equal(1, Convert.ToInt32(r["zalogowany"]));
            Assert.Equal(DateTime.Today, Convert.ToDateTime(r["czas"]).Date);

            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            var klient = new System.Net.Sockets.TcpClient();
            klient.Connect(System.Net.IPAddress.Loopback, ((System.Net.IPEndPoint)l.LocalEndpoint).Port);
            var sc = new socket(l.AcceptSocket());
            new socket(klient.Client).Send(Pomoc.Login("Wyloguj"));
            // OneOrder is private and called by name, so renaming it or changing its parameters
            // breaks this test.
            var oneOrder = typeof(rootServer).GetMethod("OneOrder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Wyloguj makes OneOrder return false and clears zalogowany.
            Assert.False((bool)oneOrder.Invoke(new rootServer(), new object[] { sc, ts, false }));
            Assert.Equal(0, Convert.ToInt32(terminal.Fill().Rows[0]["zalogowany"]));
        }

        [Fact]
        public void Nieznany_rozkaz_dostaje_blad_11()
        {
            Pomoc.NowaBaza();
            var t = Pomoc.Rozkaz<orders.Login>(Pomoc.Subiekt(), "Nieznany", null);
            var err = t.Receive<threadServer.Err>();
            Assert.Equal(11, err.err);
            Assert.Equal("Nie ma takiego rozkazu", err.errMsg);
        }

        [Fact]
        public void WyslijSchematy_i_WyslijOpcje_daja_zapisane_ustawienia()
        {
            Pomoc.NowaBaza();
            new sql.Schematy { nazwa = "Domyślny" }.Insert();
            new sql.Schematy { nazwa = "Magazyn" }.Insert();
            opcje.nr_szablonu = 2;
            opcje.o.sprawdzStany = false;
            opcje.o.wlaczKodyWazone = true;
            opcje.o.listaPrefiksow = "27,28";
            opcje.Save(new { opcje.o.sprawdzStany });
            opcje.Save(new { opcje.o.wlaczKodyWazone });
            opcje.Save(new { opcje.o.listaPrefiksow });
            // Changed only in memory after saving. WyslijOpcje must still send false, the stored
            // value.
            opcje.o.sprawdzStany = true;
            var ts = Pomoc.Subiekt();

            var t = Pomoc.Rozkaz<orders.Login>(ts, "WyslijSchematy", null);
            Assert.Equal(0, t.Receive<threadServer.Err>().err);
            var schematy = t.Receive<List<orders.Schemat>>();
            Assert.Equal(new[] { "1 Domyślny", "2 Magazyn" }, schematy.Select(s => s.id + " " + s.nazwa));

            t = Pomoc.Rozkaz(ts, "WyslijOpcje", new orders.ParamOpcje { id = 2 });
            Assert.Equal(0, t.Receive<threadServer.Err>().err);
            // WyslijOpcje answers with two Err messages before the options.
            Assert.Equal(0, t.Receive<threadServer.Err>().err);
            var o = t.Receive<orders.Opcje>();
            Assert.False(o.sprawdzStany);
            Assert.True(o.wlaczKodyWazone);
            // The saved list "27,28" is sent split at the comma.
            Assert.Equal(new[] { "27", "28" }, o.prefiksy);
        }

        [Fact]
        public void WyslijWersje_i_WyslijInstalator_daja_plik_z_katalogu_pobranych()
        {
            var rs = Pomoc.Serwer();
            string katalog = new ftp("xmag", "apk", null).GetDir();
            string plik = Path.Combine(katalog, "xmag_v9.8.7.apk");
            try
            {
                Directory.CreateDirectory(katalog);
                File.WriteAllBytes(plik, new byte[] { 1, 2, 3 });
                var t = Pomoc.Terminal();
                t.Send(Pomoc.Login("WyslijInstalator"));
                Assert.Equal(0, t.Receive<threadServer.Err>().err);
                var instalator = t.Receive<orders.Instalator>();
                // The version is taken from the file name: "xmag_v9.8.7.apk" gives "9.8.7".
                Assert.Equal("9.8.7", instalator.ver);
                Assert.Equal(new byte[] { 1, 2, 3 }, instalator.instalator);

                var w = Pomoc.Rozkaz<orders.Login>(Pomoc.Subiekt(), "WyslijWersje", null);
                Assert.Equal(0, w.Receive<threadServer.Err>().err);
                Assert.Equal("9.8.7", w.Receive<orders.Wersja>().wersja);
            }
            finally
            {
                // The file sits in a shared download directory and is removed even when the test
                // fails.
                File.Delete(plik);
                Pomoc.Zatrzymaj(rs);
            }
        }

        [Fact]
        public void CzytajLog_zapisuje_log_w_katalogu_serwera_i_odmawia_innych_sciezek()
        {
            string dir = Pomoc.NowaBaza();
            var ts = Pomoc.Subiekt();
            bool wynik;
            var t = Pomoc.Rozkaz(ts, "CzytajLog", new orders.Log { nazwaPliku = "log_T1.txt", log = new byte[] { 65 } }, out wynik);
            Assert.True(wynik);
            // The log bytes are written as they are under the given name in the server directory:
            // byte 65 reads back as "A".
            Assert.Equal("A", File.ReadAllText(Path.Combine(dir, "log_T1.txt")));

            // A name that climbs out of the server directory is refused and no file is written.
            Pomoc.Rozkaz(ts, "CzytajLog", new orders.Log { nazwaPliku = "../poza.txt", log = new byte[] { 65 } }, out wynik);
            Assert.False(wynik);
            Assert.False(File.Exists(Path.Combine(dir, "..", "poza.txt")));
        }

        [Fact]
        public void Podmioty_i_uzytkownicy_z_SQL_Server_niedostepnego_tutaj()
        {
            Pomoc.NowaBaza();
            var ts = Pomoc.Subiekt();
            bool wynik;
            var p = Pomoc.Rozkaz<orders.Login>(ts, "WyslijPodmioty", null, out wynik);
            // The order is handled (wynik true) but answers with error 2.
            Assert.True(wynik);
            Assert.Equal(2, p.Receive<threadServer.Err>().err);

            var t = Pomoc.Rozkaz(ts, "WyslijUzytkownikow", new orders.ParamUzytkownik { podmiot = "Firma" });
            Assert.Equal(0, t.Receive<threadServer.Err>().err);
            Assert.Equal(0, t.Receive<threadServer.Err>().err);
            // The user list may arrive as null; it is treated as empty.
            Assert.Empty(t.Receive<List<orders.Uzytkownik>>() ?? new List<orders.Uzytkownik>());
        }

        [Fact]
        public void Timer_oznacza_nieaktywne_terminale_i_zeruje_wersje_testowa_bez_dat()
        {
            Pomoc.NowaBaza();
            new sql.Terminale().Insert("nazwa, device_id, nip, zalogowany", "'T1', 'AB12CD', '5261040827', 1");
            new sql.Terminale().Insert("nazwa, device_id, nip, zalogowany", "'T2', 'EF34', '5261040827', 1");
            // T1 last reported a minute ago; T2 keeps the czas from its insert.
            DB.db.SQLCmd("UPDATE terminale SET czas = datetime('now', 'LocalTime', '-1 minute') WHERE nazwa = 'T1'");
            new sql.Startery { ilosc_dni = 20 }.InsertOrUpdate("5261040827");
            var rs = new rootServer();
            var tm = (System.Windows.Forms.Timer)typeof(rootServer).GetField("tm", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(rs);
            // The update check fails here (no konfig.exe beside the tests); the timer runs on.
            typeof(rootServer).GetMethod("Tm_Tick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(rs, new object[] { null, EventArgs.Empty });
            Assert.True(tm.Enabled);
            // Stops the timer so it does not tick again during later tests.
            tm.Enabled = false;
            Assert.Equal(new[] { "T1 0", "T2 1" }, new sql.Terminale().Fill().Rows.Cast<DataRow>().Select(r => r["nazwa"] + " " + r["zalogowany"]));
            var s = new sql.Startery();
            s.Fill("5261040827");
            // A starter with 20 days but no dates is set to 0 days by the tick.
            Assert.Equal(0, s.ilosc_dni);
        }
    }
}
