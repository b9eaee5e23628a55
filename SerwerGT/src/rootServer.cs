/*
 * Runs a TCP server for mobile terminals and a timer that does periodic maintenance. Start opens
 * the database and options, then starts the listener, the timer and an accept thread. The accept
 * thread gives each connection its own thread. That thread logs the terminal in with a first
 * OneOrder call, then keeps calling OneOrder while data arrives, until the client leaves, the
 * order ends the session or a stop flag is set. Messages travel through the socket wrapper as a
 * 4-byte length followed by a JSON body. Terminal threads, the accept loop and the timer share
 * listThreads and the static stop flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace SerwerGT
{
    public class rootServer
    {
        public TcpListener listener;
        public System.Threading.Thread thread;
        /// <summary>
        /// Static, so one assignment stops the accept loop and every terminal loop; the accept loop
        /// only sees it after its next accepted connection.
        /// </summary>
        public static bool stop = false;

        /// <summary>
        /// The database and options must be loaded before the listener is built, because the port
        /// is read from opcje.o.
        /// </summary>
        public void Start()
        {
            new DB().OpenDB();
            opcje.Load();
            DB.db.Convert();
            try
            {
                listener = new TcpListener(opcje.o.port);
                listener.Start();
                // The timer is started before the listener's thread pumps messages: under Mono it
                // does not tick otherwise.
                tm.Enabled = true;
                tm.Interval = 10000;
                tm.Tick += Tm_Tick;
                thread = new System.Threading.Thread(process);
                thread.Start();
                Thread.Sleep(10);
            }
            catch (System.Exception ex)
            {
                // A busy port or a missing network card lands here; the accept thread is not
                // started and the port number is written to the log.
                Program.WriteLogGT("", string.Format("Listener error: {0}", ex.Message), string.Format("konflikt portu: {0} lub brak karty sieciowej", opcje.o.port));
            }
        }

        /// <summary>
        /// Ticks every 10 s once started; each tick turns the timer off while it works and back on
        /// at the end, so ticks never overlap.
        /// </summary>
        private System.Windows.Forms.Timer tm = new System.Windows.Forms.Timer();
        /// <summary>
        /// Holds one threadServer per logged-in terminal; entries are added after a successful
        /// login, removed when a session ends, and flagged to stop by RemoveThreads or by a
        /// duplicate login.
        /// </summary>
        private List<threadServer> listThreads = new List<threadServer>();

        /// <summary>
        /// Tick counters for the four periodic tasks; each starts at zero, so every task runs on
        /// the very first tick.
        /// </summary>
        private int ileRazy1 = 0;
        private int ileRazy2 = 0;
        private int ileRazy3 = 0;
        private int ileRazy4 = 0;

        private void Tm_Tick(object sender, EventArgs e)
        {
            tm.Enabled = false;
            // The timer is switched back on after a failing tick too, or the periodic tasks stop for good.
            try
            {
                // usuniecie zalogowanych
                DB.db.SQLCmd("UPDATE terminale SET zalogowany=0 WHERE (czas < datetime('now', 'LocalTime', '-30 second'))");
                // Terminals are marked logged out after 30 s without a time update, but their
                // threads are only stopped after 300 s.
                RemoveThreads();

                // -------------------------------
                if (ileRazy1 >= 4334 || ileRazy1 == 0) // 4334 < jeden dzień
                {
                    ileRazy1 = 0;

                    http h = new http();
                    h.Get<http.Info>("GetInfo", true);
                    GetInfo(h);

                    var tr = new sql.Terminale().Fill();
                    if (tr != null)
                    {
                        // Groups terminals by NIP so that each company is queried once, no matter
                        // how many terminals it has.
                        var q1 = from DataRow p in tr.Rows
                                 group p by p["nip"].ToString()
                                     into q
                                     select q.Key.ToString();

                        foreach (var nn in q1)
                        {
                            if (string.IsNullOrEmpty(nn)) continue;

                            h = new http();

                            h.Get<http.Info>("GetInfo/" + nn, true);
                            GetInfo(h);
                        }
                    }
                }
                ileRazy1++;

                // -------------------------------
                if (ileRazy2 >= 4329 || ileRazy2 == 0) // 4329 < jeden dzień
                {
                    ileRazy2 = 0;

                    var tr = new sql.Terminale().Fill();
                    if (tr != null)
                    {
                        var q1 = from DataRow p in tr.Rows
                                group p by p["nip"].ToString()
                             into q
                                select q.Key.ToString();

                        var s = new sql.Startery();

                        foreach (var nn in q1)
                        {
                            if (string.IsNullOrEmpty(nn)) continue;

                            // Fill returns false when no starter record exists for this NIP, and
                            // then the NIP is skipped.
                            if (s.Fill(nn))
                            {
                                int ile_dni = 0; // zero dni = licencja zablokowana <= 30 dni

                                // A missing last date or install date sets the day count to 0 and
                                // saves it, without asking the web service for a date.
                                if (s.ostatnia_data == DateTime.MinValue || s.data_instalacji == DateTime.MinValue)
                                { // czyszczenie licencji testowej 30 dni

                                    s.ilosc_dni = 0;
                                    s.InsertOrUpdate(nn);
                                    Program.WriteLogGT("", "reset num of days");

                                }
                                else
                                {
                                    http h = new http();

                                    // The current date comes from the web service, not the local
                                    // clock; on failure this NIP is skipped until the next run.
                                    http.GetResult ret1 = h.Get<http.GetDate>("GetDate", true);
                                    if (ret1 == http.GetResult.Ok)
                                    {
                                        var ret2 = h.getDate.response.@return;
                                        // Example: installed 10 days before the service date gives
                                        // ins_days 10 and ile_dni 20; installed 35 days before
                                        // gives −5, which is clamped to 0 below.
                                        int ins_days = (int)(ret2 - s.data_instalacji).TotalDays;   // licencja bezterminowa na 30 dni do instalacji 
                                        ile_dni = 30;
                                        if (ins_days > 0)
                                        {
                                            ile_dni = 30 - ins_days;
                                        }
                                    }
                                    else { continue; }

                                    // The stored day count can only go down: a result higher than
                                    // the stored value is ignored.
                                    if (ile_dni < s.ilosc_dni)
                                    {
                                        if (ile_dni < 0) ile_dni = 0;
                                        s.ilosc_dni = ile_dni;
                                        s.ostatnia_data = h.getDate.response.@return;
                                        s.InsertOrUpdate(nn);

                                        opcje.ZapiszAllert(true);
                                        // Reaching zero days adds a single notice for this NIP,
                                        // saying the trial has ended.
                                        if (ile_dni == 0)
                                        {
                                            var i = new sql.Info();
                                            i.t1 = "Okres testowania zakończony";
                                            i.t3 = "x";
                                            i.nip = nn;
                                            i.info2 = "Okres testowania zakończony. Prosimy zamówić licencję.";
                                            i.lp = -102;
                                            i.id_web = -1;
                                            i.Insert();
                                        }
                                    }
                                }
                            }
                        } //** nn
                    }
                }
                ileRazy2++;

                // -------------------------------
                if (ileRazy3 >= 4320 || ileRazy3 == 0)
                {
                    ileRazy3 = 0;

                    var trm = new sql.Terminale();
                    var tr = trm.Fill();
                    if (tr != null)
                    {
                        // Every terminal row with a NIP gets its own block query, keyed by NIP and
                        // device id.
                        foreach (DataRow dr in tr.Rows)
                        {
                            if (string.IsNullOrEmpty(dr["nip"].ToString())) continue;

                            //** blocada na terminalu
                            var h = new http();
                            http.GetResult ret1 = h.Get<http.GetBlok>("GetBlok/" + dr["nip"] + "/" + dr["device_id"], true);
                            // A failed request ends the loop for the remaining terminals until the
                            // next run, about 12 h later.
                            if (ret1 == http.GetResult.Ok)
                            {
                                // Reloads the stored row first, so old_b holds the block value
                                // from before this update; a higher new value means blocked, a
                                // lower one unblocked.
                                trm.Fill(Convert.ToInt32(dr["pid"]));
                                int old_b = trm.blokada;
                                trm.blokada = h.getBlok.response.@return;
                                trm.Update(string.Format("blokada = {0}", trm.blokada), string.Format("pid = {0}", Convert.ToInt32(dr["pid"])), false);
                                // alert -> licencja
                                if (trm.blokada > old_b)
                                { // zablokowana

                                    var i = new sql.Info();
                                    i.t1 = "Licencja zablokowana";
                                    i.t3 = "x";
                                    i.info2 = string.Format("Licencja na terminal: {0} została zablokowana. Skontaktuj się z dostawcą oprogramowania", dr["device_id"]);
                                    i.lp = -102;
                                    i.Insert();
                                    opcje.ZapiszAllert(true);
                                }
                                if (trm.blokada < old_b)
                                { // odblokowana

                                    var i = new sql.Info();
                                    i.t1 = "Licencja odblokowana";
                                    i.t3 = "x";
                                    i.lp = -102;
                                    i.info2 = string.Format("Licencja odblokowana na terminal: {0}", dr["device_id"]);
                                    i.Insert();
                                    opcje.ZapiszAllert(true);
                                }
                            } else { break; } // na dzien
                        } // dr
                    }
                }
                ileRazy3++;

                // Ftp runs before the reset, so if it throws, the counter keeps its value and the
                // check repeats on the next tick.
                if (ileRazy4 >= 2000 || ileRazy4 == 0){
                    Ftp();
                    ileRazy4 = 0;
                }
                ileRazy4++;
            }
            catch { }

            tm.Enabled = true;
        }

        /// <summary>
        /// Runs on its own thread. AcceptSocket blocks until a terminal connects; once the listener
        /// fails or is stopped, the thread ends.
        /// </summary>
        private void process() // główny nasłuchiwacz
        {
            for (; ; )
            {
                Application.DoEvents();

                Socket socket = null;
                try
                {
                    socket = listener.AcceptSocket();   // zaczekaj na połączenie
                }
                catch
                {
                    return;
                }

                // The stop flag is only checked after a connection is accepted; that connection is
                // closed without being served.
                if (stop) { try { socket.Close(); } catch { } return; }


                if (socket.Connected)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(1);

                    try
                    {
                        // Each connection gets an STA thread running Orders, which owns the
                        // socket; if the thread cannot start, the socket is closed here.
                        var sc = new System.Threading.Thread(Orders);  // nowy wątek terminala
                        sc.SetApartmentState(ApartmentState.STA);
                        sc.Start(socket);
                    }
                    catch
                    {
                        socket.Close();
                    }
                }
                else { try { socket.Close(); } catch { } }

            }
        }

        /// <summary>
        /// Session of one terminal. The first OneOrder call with loguj true performs the login or a
        /// one-shot order; a false result ends the session at once.
        /// </summary>
        private void Orders(object socket) // nasłuc terminala
        {
            // Options and connection settings are reloaded on every connection, so edits take
            // effect for new sessions without a restart.
            opcje.Load();
            mssql.ReadFromXML();

            var s = (Socket)socket;
            var sc = new socket(s);

            var ts = new threadServer();

            if (!OneOrder(sc, ts, true))
            {
                // A device_id is only known if the first message got past the device_id check, so
                // this update may match no row.
                try { DB.db.SQLCmd(string.Format("UPDATE terminale SET zalogowany = 0 WHERE device_id = '{0}'", ts.gm.login.device_id)); } catch { }
                sc.Close();
            }
            else
            {
                for (; ; )
                {
                    if (stop) break;    // przerwanie z góry

                    Application.DoEvents();
                    System.Threading.Thread.Sleep(1);

                    // Waits up to 1 s (1,000,000 µs) for readable data; a readable socket with no
                    // data means the peer closed, and OneOrder then returns false.
                    if (sc.so.Poll(1 * 1000 * 1000, SelectMode.SelectRead))
                    {
                        if (!OneOrder(sc, ts, false))
                        {
                            break;
                        }
                    }

                    // ts.stop is set by a newer login from the same device or by RemoveThreads
                    // after 300 s without a time update.
                    if (!sc.so.Connected || ts.stop) // przerwane połączenie WiFi
                    {
                        Program.WriteLogGT(ts.gm.login.nazwa_terminala, string.Format("Wątek zatrzymany przez: {0}", ts.stop ? "Nowe logowanie po rozłączeniu WiFi" : "Przerwanie aplikacji"));
                        break;
                    }

                } // for

                // zamknij wszystko
                listThreads.Remove(ts);
                // Cleanup order: drop from the list, log out, close the socket, then mark the
                // terminal logged out in the database.
                ts.gm.Logout();
                sc.Close();
                DB.db.SQLCmd(string.Format("UPDATE terminale SET zalogowany = 0 WHERE device_id = '{0}'", ts.gm.login.device_id));
            }
        }

        /// <summary>
        /// Handles one message. True keeps the session open. False means the session is over, and
        /// the socket has been closed here or will be closed by the caller. With loguj true and a
        /// normal order it only logs in; orders are carried out by ts.Rozkaz on later calls.
        /// </summary>
        private bool OneOrder(socket sc, threadServer ts, bool loguj)   // obsługa rozkazów po wątku
        {
            var err = new threadServer.Err();

            // Receive returns null when the socket failed or timed out, and it has already closed
            // the socket in that case.
            var lp = sc.Receive<orders.Login>();

            if (lp == null) { return false; }

            // A connection test gets an empty Err reply and the connection is closed.
            if (lp.order == orders.orServerAlive) // test połącznenia
            {
                sc.SendAndClose(err);
                return false;
            }

            if (string.IsNullOrEmpty(lp.device_id))
            {
                sc.SendAndClose(new threadServer.Err() { err = 16, errMsg = "Brak devicve_id" });
                Program.WriteLogGT(lp.nazwa_terminala, "Brak device_id");

                return false;
            }
            // Keeps only uppercase letters and digits, e.g. "ab-12:c" becomes "AB12C", so one
            // device always maps to the same database key.
            lp.device_id = System.Text.RegularExpressions.Regex.Replace(lp.device_id.ToUpper(), "[^0-9A-Z]", "");

            ts.gm.login = lp;

            //*** jeśli jest inna wersja protokołu klient -> serwer
            if(lp.order != orders.orWyslijInstalator){
                // The installer download skips the protocol check. For anything else, a client
                // with a newer protocol gets error 18 and an older one gets error 19, and the
                // session ends.
                if (lp.ver_protocol != orders.DajWersjeProtokolu())
                {
                    if (lp.ver_protocol > orders.DajWersjeProtokolu())
                    { // za wysoka wersja protokołu klienta
                      // -> wymagana aktualizacja serwera
                        err.err = 18;
                        sc.Send(err);
                    }

                    if (lp.ver_protocol < orders.DajWersjeProtokolu())
                    {
                        err.err = 19;
                        sc.Send(err);
                    }

                    return false;
                }
            }

            Program.WriteLogGT(ts.gm.login.nazwa_terminala, ts.gm.login.order, "");


            // Listing companies, listing users and downloading the installer work without a login;
            // these are handled by Rozkaz below, and the connection is then closed.
            if (lp.order != orders.orWyslijPodmioty && lp.order != orders.orWyslijUzytkownikow && lp.order != orders.orWyslijInstalator) //*auto logowanie terminala (tylko do pobranie z serwera)
            {
                try
                {
                    //*** podczas logowania
                    if (loguj)
                    {
                        //*** zaladowanie map
                        szablony.Load(lp.podmiot);
                        szablony.SetDefault(Program.jakiGM, lp.podmiot);

                        // Login failures reply with the error and close the socket before the
                        // license check runs.
                        err = ts.gm.Login(lp);
                        if (err.err != 0)
                        {		// błąd logowania
                            sc.SendAndClose(err);
                            Program.WriteLogGT(lp.nazwa_terminala, string.Format("Błąd logowania podmiot: {0}, użytkownik: {1}", lp.podmiot, lp.uzytkownik), err.errMsg);
                            return false;
                        }

                        // usun ewentualne zwisy
                        ts.AppendToTerminals(lp);

                        // sprawdzanie licencji
                        err = ts.Licencja();
                        // A failed license check undoes the login before the error is sent.
                        if (err.err != 0) // termin zbyt odległy
                        {
                            ts.gm.Logout();
                            sc.SendAndClose(err);
                            return false;
                        }

                        // wyslij odpowiedź OK
                        sc.Send(err);

                        // zapisz terminal jako zalogowany
                        new sql.Terminale().SetLoginStatus(1, lp.device_id, ts.gm.GetNIP());
                        Program.WriteLogGT(lp.nazwa_terminala, "Zalogowany");

                        // wyszukiwanie i zatrzymanie z tego samego terminala (jeśli jest już to zatrzymaj)
                        var threads = listThreads.Where(p => p.gm.login.device_id == ts.gm.login.device_id);
                        // The query is lazy and ts is not in the list yet, so this counts only
                        // earlier sessions; with two or more of them, every one is told to stop.
                        if (threads.Count() >= 2)
                        {
                            foreach (var t in threads) { t.stop = true; }
                        }

                        // dodaj wątek do listy
                        listThreads.Add(ts);

                        // pobierz ceny i flagi
                        var oc = new parametryOpcje(ts.gm);
                        // Prices are loaded, and custom flags too when enabled, after the reply
                        // has been sent, so the terminal does not wait for them.
                        oc.PobierzCeny();
                        if (opcje.o.FlagiWlasne) oc.PobierzFlagiPolaWlasne(lp.podmiot);

                        return true;
                    }
                }
                catch (System.Exception ex)
                {
                    Program.WriteLogGT(lp.nazwa_terminala, "Błąd logowania", ex.Message);
                    return false;
                }
            }

            // A logout order marks the terminal logged out and ends the session without calling
            // Rozkaz.
            if (lp.order == orders.orWyloguj) //*** synchro
            {
                new sql.Terminale().SetLoginStatus(0, lp.device_id, ts.gm.GetNIP());
                Program.WriteLogGT(lp.nazwa_terminala, "Wylogowany");

                return false;
            }

            // Carries out the order; on failure the socket is closed and the session ends.
            if (!ts.Rozkaz(sc)) //** ważne
            { // błąd rozkazu
                sc.Close();
                return false;
            }

            // One-shot orders always end the session after their reply, and so does the installer
            // download when it is the first message.
            if (lp.order == orders.orWyslijPodmioty || lp.order == orders.orWyslijUzytkownikow)
                return false;

            if (lp.order == orders.orWyslijInstalator && loguj)
                return false;


            // Only normal orders after login keep the loop in Orders going.
            return true;
        }

        /// <summary>
        /// Copies the notices from a completed GetInfo request into the info table; a missing
        /// response, or one that cannot be read, adds nothing.
        /// </summary>
        private void GetInfo(http h)
        {
            try
            {
                if (h.info.response.@return == null) return;
            }
            catch
            {
                return;
            }

            var isUpdate = false;

            for (int b = 0; b < h.info.response.@return.Count; b++)
            {
                var i = new sql.Info();

                i.t1 = h.info.response.@return[b].nazwa;

                i.data = h.info.response.@return[b].data;
                // Notices dated before today are skipped.
                if (i.data < DateTime.Today) continue;
                if (!String.IsNullOrEmpty(h.info.response.@return[b].info2))
                {
                    i.t3 = "x";
                    i.info2 = h.info.response.@return[b].info2;
                    if (h.info.response.@return[b].link != null)
                        i.link = h.info.response.@return[b].link;
                }

                i.id_web = h.info.response.@return[b].pid;

                i.lp = -102;

                // The alert flag is saved only if at least one insert reports one row added.
                if (i.Insert() == 1)
                    isUpdate = true;
            }

            if (isUpdate)
            {
                if (h.info.response.@return.Count > 0)
                {
                    opcje.ZapiszAllert(true);
                }
            }
        }

        /// <summary>
        /// Checks for newer server and terminal app installers, downloads them, and adds a notice
        /// for each new download.
        /// </summary>
        private void Ftp()
        {
            // pobierz instalator serwer.exe
            var ftp = new ftp("SerwerXMAG", "exe", "xmag");
            // The base version is the one of konfig.exe in the startup folder; an installer
            // downloaded earlier can replace it if CompareStr returns true for the pair.
            var v = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Windows.Forms.Application.StartupPath + "\\konfig.exe").FileVersion;

            var d1 = System.IO.Directory.GetFiles(ftp.GetDir(), "SerwerXMAG*.exe");

            if (d1.Length != 0)
            {
                var d2 = ftp.GetVersionFromFile(System.IO.Path.GetFileName(d1[0]));
                if (ftp.CompareStr(v, d2)) v = d2;
            }

            // A non-empty result is the version to download; older downloaded installers are
            // deleted before the download.
            var ver = ftp.CheckVersion(v);
            if (!String.IsNullOrEmpty(ver))
            { // jest wersja

                try
                { // usuń poprzedni pobrany
                    foreach (var f in d1) System.IO.File.Delete(f);
                }
                catch { }



                if (ftp.Dowload(ver))
                {
                    Program.WriteLogGT("", "Pobrano instalator SerwerXMAG.exe wer. " + ver);

                    //***
                    var i = new sql.Info();
                    i.t1 = "Aktualizacja";
                    i.t3 = "x";
                    i.info2 = string.Format("Dostępna jest nowa wersja Serwera Terminali wer. " + ver + ". Kliknij tutaj aby ropocząć aktualizację." );
                    i.t4 = "Kliknij tutaj";
                    i.lp = -102;
                    i.Insert();
                    opcje.ZapiszAllert(true);
                }
            }

            // pobierz  xmag_xxx.apk
            var ftp2 = new ftp("xmag", "apk", "xmag");
            v = "0.0.0";
            String[] d3 = null;

            // The APK file pattern depends on which back-end program is set in Program.jakiGM.
            switch (Program.jakiGM)
            {
                case Program.JakiGM.Subiekt:
                    d3 = System.IO.Directory.GetFiles(ftp2.GetDir(), "xmag*.apk");
                    break;
                case Program.JakiGM.Optima:
                    d3 = System.IO.Directory.GetFiles(ftp2.GetDir(), "xmag_optima*.apk");
                    break;
            }

            

            // The app version is only checked when an APK has already been downloaded; without one
            // the method returns here.
            if (d3.Length != 0)
            {
                v = ftp2.GetVersionFromFile(System.IO.Path.GetFileName(d3[0]));
            }
            else
            {
                return;
            }

            ver = ftp2.CheckVersion(v);
            if (!String.IsNullOrEmpty(ver))
            { // jest wersja

                try
                { // usuń poprzedni pobrany
                    foreach (var f in d3) System.IO.File.Delete(f);
                }
                catch { }

                if (ftp2.Dowload(ver))
                {
                    Program.WriteLogGT("", "Pobrano instalator XMAG.apk wer. " + ver);
                    var i = new sql.Info();
                    i.t1 = "Aktualizacja";
                    i.t3 = "x";
                    i.info2 = string.Format("Dostępna jest nowa wersja XMAG wer. " + ver + ". Wykonaj aktualizację na terminalu. ftp://ftp.vendor.example/xmag/historia-zmian.txt");
                    i.t4 = "ftp://ftp.vendor.example/xmag/historia-zmian.txt";
                    i.lp = -102;
                    i.Insert();
                    opcje.ZapiszAllert(true);
                }
            }
        }

        /// <summary>
        /// Stops sessions whose terminal row has not updated czas for more than 300 s; the affected
        /// threads then leave their loops through ts.stop.
        /// </summary>
        private void RemoveThreads() // usunięcie starych wątków
        {
            try
            {
                var tr = new sql.Terminale().Fill();
                foreach (DataRow dr in tr.Rows)
                {
                    if ((DateTime.Now - (DateTime)dr["czas"]).TotalSeconds > 300)
                    {
                        try
                        {
                            // First throws when no session matches this device and NIP; the empty
                            // catch skips the row.
                            var th = listThreads.Where(p => p.gm.login.device_id == dr["device_id"].ToString() && p.gm.GetNIP() == dr["nip"].ToString()).First();
                            th.gm.Logout();
                            th.stop = true;
                        }
                        catch { }
                    }
                }
            }
            catch { }

        }

    }

    /// <summary>
    /// Wraps a socket with length-prefixed JSON messages: a 4-byte length in the machine's byte
    /// order, then the serialized body.
    /// </summary>
    public class socket
	{

		/// <summary>
		/// Optional pause in milliseconds between reading the length and reading the body; 0 means
		/// none.
		/// </summary>
		public int delay;

		/// <summary>
		/// Largest body Receive accepts; a larger declared length makes the read call throw, which
		/// closes the connection.
		/// </summary>
		private const int BUF_SIZE = (16 * 1024 * 1024); //16MB

		public System.Net.Sockets.Socket so;

		public socket(System.Net.Sockets.Socket socket)
		{
			so = socket;
			// A blocking read that waits longer than 5 s throws, so a stalled terminal ends in
			// Receive's catch, where the socket is closed.
			socket.ReceiveTimeout = 5000;
		}

        /// <summary>
        /// Reads a length, then reads the body in chunks until that many bytes have come in. A
        /// length of 0 returns a new empty T. Any socket error shuts down and closes the socket and
        /// returns null.
        /// </summary>
        public T Receive<T>() where T : class, new()
		{

            var bi = 0;

            var bb = new byte[BUF_SIZE];
			Array.Clear(bb, 0,BUF_SIZE);

			var lng = new byte[4];
			try
			{
				so.Receive(lng, 4, 0);
			}
			catch
			{
                System.Threading.Thread.Sleep(100);
                try { so.Shutdown(SocketShutdown.Both); } catch { }
                so.Close();

                return null;
            }

            if (delay > 0) System.Threading.Thread.Sleep(delay);

            // Example: the length bytes 10 00 00 00 give 16 on a little-endian machine.
            int ilosc = BitConverter.ToInt32(lng, 0);
			if (ilosc == 0)
			{
				return new T();
			}

			while (true)
			{
				try
				{
                    // Each call asks only for the bytes still missing, so a read never goes past
                    // this message into the next one.
                    int ii = so.Receive(bb, bi, ilosc-bi, 0);
                    // 0 bytes: the terminal closed the connection before the whole message came.
                    if (ii == 0) throw new SocketException((int)SocketError.ConnectionReset);
					bi += ii;

                    if (bi == ilosc){
						break;
					}
				}
				catch
				{
                    System.Threading.Thread.Sleep(100);
                    try { so.Shutdown(SocketShutdown.Both); } catch { }
                    so.Close();

                    return default(T);
                }
                System.Threading.Thread.Sleep(10);
			}

			// Trims the 16 MB buffer to the bytes received before the body is deserialized.
			Array.Resize(ref bb, bi);
			return new json().Deserialize<T>(bb);
		}


		/// <summary>
		/// Sends the body length, then the body. Errors are swallowed, so the caller cannot tell
		/// whether the message was sent.
		/// </summary>
		public void Send<T>(T t) where T : class
		{
			try
			{
                var msg = new json().Serialize<T>(t);

				so.Send(BitConverter.GetBytes(msg.Length));
                so.Send(msg);
			}
			catch { }
		}

		/// <summary>
		/// The 100 ms pause before closing gives the reply time to go out first.
		/// </summary>
		public void SendAndClose<T>(T t) where T : class
		{
            try
            {
                this.Send(t);
                System.Threading.Thread.Sleep(100);
                so.Close();
            }
            catch { }
        }

		/// <summary>
		/// Closes without a shutdown; data still queued to send may be lost.
		/// </summary>
		public void Close()
		{
			so.Close();
		}
    }
}
