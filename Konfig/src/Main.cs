/*
 * Runs a tray-only window that watches the Windows service named XMAG, opens the settings windows
 * from a context menu, and polls on a timer. Each tick reloads opcje, sets the tray icon from its
 * alert flag, shows the newest Info row as a balloon, and puts the host's addresses in the
 * tooltip. Every 200 ticks it also counts down the per-NIP day counters held in Startery. The
 * close flag decides whether closing exits or only hides, and the service field is filled by
 * XMAG() and used by Restart. myTextBox filters keystrokes by its my* flags, with two static
 * guards shared by every instance, and UtilFun counts separators for it.
 */
using System;


using System.Collections.Generic;

using System.Linq;

using System.Windows.Forms;

using System.Data;

using System.Drawing;


using System.Diagnostics;

using System.Runtime.InteropServices;

using System.Threading;

using System.ServiceProcess;



using SerwerGT;

using SerwerGT.sql;



using Konfig.Opcje;
using Konfig.Properties;





namespace Konfig

{
    /// <summary>
    /// Borderless form kept out of the taskbar; the user reaches it only through notifyIcon1 and
    /// its menu.
    /// </summary>
    public class Main : form

    {

        public static class UnsafeNativeMethods
        {
            /// <summary>
            /// Brings the context menu's window to the foreground before it is shown from the tray
            /// click.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetForegroundWindow", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
            public static extern bool SetForegroundWindow(System.Runtime.InteropServices.HandleRef hWnd);
        }


        /// <summary>
        /// true shows the red-dot icon and false the plain one; the timer calls it with
        /// opcje.allert, and a left click calls it with false.
        /// </summary>
        public void SetIcon(bool allert)
        {
            if(allert)
            notifyIcon1.Icon = Konfig.Properties.Resources._16_server_reddot;
            else
            notifyIcon1.Icon = Konfig.Properties.Resources._16_server;

        }

        /// <summary>
        /// Static, and read only at the start of each timer tick; when true, that tick ends the
        /// application instead of polling.
        /// </summary>
        public static bool stopProgram = false;

        /// <summary>
        /// Filled by XMAG() with the first service named XMAG and reused from then on; Restart
        /// stops and starts this controller.
        /// </summary>
        ServiceController service;

        /// <summary>
        /// Set only right before a deliberate Close (menu Zakończ or stopProgram), so
        /// main_FormClosing lets the form close instead of hiding it.
        /// </summary>
        bool close = false;

        /// <summary>
        /// One field per settings window, passed by ref to ShowForm so a window still open is shown
        /// again rather than opened twice.
        /// </summary>
        Terminale terminale;
        Opcje.Schematy schematy;
        Opcje.Dokumenty dokumenty;
        Opcje.Serwer serwer;
        Opcje.Towary towary;
        Opcje.KodyWazone kodyWazone;
        Opcje.Skanowanie skanowanie;
        Opcje.Drukarki drukarki;
        Opcje.Czytnik czytnik;
        Opcje.Wyswietlanie wyswietlanie;
        Oprogramie oprogramie;
        Info info;
        /// <summary>
        /// Tick counter for LicencjaStartowa. It starts at 0, so ticks 1 to 200 raise it to 200,
        /// tick 201 resets it and runs the check, and every 200 ticks after that do the same. A
        /// tick that throws earlier in the try does not advance it.
        /// </summary>
        int ileRazy1 = 0;

        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip cmMenu;
        private System.Windows.Forms.ToolStripMenuItem restartToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pokażLogToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem terminaleToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem zakończToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem skanowanieToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem towaryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem kodyWażoneToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem wyświetlanieToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem wydrukEtykietToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem schematyUstawieńToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem dokumentyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem serwerToolStripMenuItem;
        /// <summary>
        /// Interval 3000 ms, set in InitializeComponent; enabled in Main_Load and switched off for
        /// the length of each tick.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private ToolStripMenuItem toolStripMenuItem4;
        private ToolStripSeparator toolStripSeparator4;


        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Starts minimized; with ShowInTaskbar false, the tray icon is the only visible sign of
        /// the program.
        /// </summary>
        public Main()
        {
            InitializeComponent();

            SetColor(this);

            WindowState = FormWindowState.Minimized;

        }



        /// <summary>
        /// With close set, the tray icon is disposed so it does not stay in the tray, and log
        /// closing errors are ignored. Otherwise a window in Normal state cancels the close and is
        /// minimized and hidden, so its close button only hides it. In any other state the close
        /// goes through, with the icon hidden.
        /// </summary>
        void main_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (close)
            {// zamknięcie programu

                notifyIcon1.Dispose();

                try
                {
                    SerwerGT.Program.CloseLog();
                }
                catch
                { }
            }
            else
            {
                if (WindowState != FormWindowState.Normal)
                    notifyIcon1.Visible = false;
                else
                {
                    e.Cancel = true;

                    WindowState = FormWindowState.Minimized;

                    Hide();
                }
            }

        }



        /// <summary>
        /// Right button attaches cmMenu and shows it at the cursor. Left button clears the alert:
        /// it sets the plain icon and passes false to opcje.ZapiszAllert, since the next tick sets
        /// the icon from opcje.allert again, then shows the Info window.
        /// </summary>
        void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                notifyIcon1.ContextMenuStrip = cmMenu;
                Main.UnsafeNativeMethods.SetForegroundWindow(new HandleRef(notifyIcon1.ContextMenuStrip, notifyIcon1.ContextMenuStrip.Handle));
                notifyIcon1.ContextMenuStrip.Show(Cursor.Position);
            }

            if (e.Button == MouseButtons.Left)
            {
                SetIcon(false);
                opcje.ZapiszAllert(false);
                ShowForm<Info>(ref info);
            }
        }


        /// <summary>
        /// A WinForms timer ticks only through the message loop, so enabling timer1 here cannot
        /// start a tick before this handler returns. The database is opened before the opcje and
        /// Schematy reads that follow.
        /// </summary>
        void Main_Load(object sender, EventArgs e)
        {

            Thread.Sleep(1000);

            // The service check and its message are skipped for dev or when Program.start is set.
            // service then stays null until the first tick calls XMAG().
            if (!SerwerGT.Program.dev)
                if (!Program.start)
                    if (!XMAG())
                        MessageBox.Show("Usługa XMAG nie jest uruchomiona");

            // The Dokumenty settings window is offered only when Program.jakiGM is Subiekt.
            dokumentyToolStripMenuItem.Visible = Program.jakiGM == SerwerGT.Program.JakiGM.Subiekt;

            timer1.Enabled = true;

            new DB().OpenDB();

            opcje.Load();

            opcje.SetDefault(Program.jakiGM);

            SerwerGT.Program.StartLog("xmag_gt_konfig.txt");

            // Makes sure at least one Schematy row exists: an empty table makes Rows[0] throw, and
            // the catch inserts one named Domyślny. Any other failure of Fill also leads to that
            // insert.
            SerwerGT.sql.Schematy s = new SerwerGT.sql.Schematy();
            try
            {
                DataRow r = s.Fill().Rows[0];
            }
            catch
            {
                s.nazwa = "Domyślny";
                s.Insert();
            }

            // Runs the day-counter check once at start; after that the timer repeats it every 200
            // ticks.
            LicencjaStartowa();
            Icon = Resources.server;
        }


        /// <summary>
        /// Stops the cached service, waits a fixed second, then starts it. A failing Stop is
        /// ignored. A failing Start shows the administrator-rights message and returns before the
        /// success message.
        /// </summary>
        private void Restart()
        {
            try
            {
                service.Stop();
            }
            catch
            {     }

            Thread.Sleep(1000);

            try
            {
                service.Start();
            }
            catch
            {
                MessageBox.Show("Aby wyłączyć usługę - XMAG uruchom program z prawami administratora");
                return;
            }

            MessageBox.Show("Usługa została zatrzymana i ponownie uruchomiona");
        }


        void terminaleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowForm<Terminale>(ref terminale);
        }

        void restartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Restart();
        }

        /// <summary>
        /// Opens the log through the shell's file association; any failure, such as a missing file,
        /// is silently ignored.
        /// </summary>
        void pokażLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start("xmag_log.txt");
            }
            catch
            { }
        }
        /// <summary>
        /// close must be set before Close, or main_FormClosing would cancel the close and only hide
        /// the window.
        /// </summary>
        void zakończToolStripMenuItem_Click(object sender, EventArgs e)
        {
            close = true;
            Close();
        }

        void schematyUstawieńToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowForm<Opcje.Schematy>(ref schematy);
        }

        private void dokumentyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowForm<Opcje.Dokumenty>(ref dokumenty);
        }

        private void serwerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowForm<Opcje.Serwer>(ref serwer);
        }

        private void towaryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowForm<Opcje.Towary>(ref towary);
        }

        private void kodyWażoneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowForm<Opcje.KodyWazone>(ref kodyWazone);
        }

        private void skanowanieToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowForm<Opcje.Skanowanie>(ref skanowanie);
        }

        private void wydrukEtykietToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowForm<Opcje.Drukarki>(ref drukarki);
        }

        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {
            ShowForm<Opcje.Czytnik>(ref czytnik);
        }

        private void toolStripMenuItem4_Click(object sender, EventArgs e)
        {
            Process.Start("Instrukcja.chm");
        }

        private void toolStripMenuItem3_Click(object sender, EventArgs e)
        {
            ShowForm<Oprogramie>(ref oprogramie);
        }


        private void wyświetlanieToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowForm<Konfig.Opcje.Wyswietlanie>(ref wyswietlanie);
        }

        /// <summary>
        /// A new window is made when the field is null or has no window handle. A modeless form
        /// that was closed has lost its handle, so reopening creates a fresh instance and stores it
        /// back through the ref. If creating or showing throws, the catch sets the held form's
        /// state to Normal.
        /// </summary>
        private void ShowForm<T>(ref T t) where T : new()
        {
            try
            {
                if(t==null || !(t as Form).IsHandleCreated)
                t = new T();
                (t as Form).Show();
            }
            catch
            {
                (t as Form).WindowState = FormWindowState.Normal;
            }
        }


        /// <summary>
        /// Order per tick: exit check, service lookup, options reload, icon, alert balloon, the day
        /// counters every 200 ticks, then the tooltip. An exception anywhere skips the rest, and
        /// the catch ignores it.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // The timer is stopped for the whole tick so that the sleep, the database reads and
            // the service lookup below cannot start another tick. It is switched back on at the
            // end, after a failing tick too.
            timer1.Enabled = false;
            // Returns without re-enabling timer1, so no tick runs while the application shuts
            // down. Setting close makes Close take the disposing branch of main_FormClosing.
            if (stopProgram)
            {
                Thread.Sleep(1000);
                close = true;
                Close();
                Application.Exit();
                return;
            }

            try
            {
                XMAG();

                opcje.Load();

                SetIcon(opcje.allert);

                // Only while alerting: the newest Info row's t1 text is shown for 5 s, then its
                // pid is passed to inf.Update. A null row shows nothing. An error in showing or
                // updating is swallowed, so the tick continues.
                if (opcje.allert)
                {
                    SerwerGT.sql.Info inf = new SerwerGT.sql.Info();
                    DataRow r = inf.GetLastInfo();
                    if (r != null)
                    {
                        try
                        {
                            notifyIcon1.BalloonTipText = r["t1"].ToString();
                            notifyIcon1.ShowBalloonTip(5000);
                            inf.Update(Convert.ToInt32(r["pid"]));
                        }
                        catch
                        { }
                    }
                }

                // The check sits before the increment: at 200 the counter goes to 0, the check
                // runs, and the increment leaves it at 1.
                if(ileRazy1==200)
                {
                    ileRazy1 = 0;
                    LicencjaStartowa();
                }
                ileRazy1++;
                IP();
            }
            catch
            { }
            timer1.Enabled = true;
        }

        /// <summary>
        /// Once a service named XMAG is cached, this returns true without reading its status again.
        /// Before that it scans every service, caches the first match, and returns true only if
        /// that match is Running. A failure while listing services returns false.
        /// </summary>
        bool XMAG()
        {
            if (service!=null && service.ServiceName == "XMAG") 
                return true;

            bool running = false;
            try
            {

                ServiceController[] scServices = ServiceController.GetServices();
                foreach (ServiceController Scontroller in scServices)
                {
                    if (Scontroller.ServiceName == "XMAG")
                    {
                        service = Scontroller;
                        if (Scontroller.Status == ServiceControllerStatus.Running)
                            running = true;
                        break;
                    }
                }

            }
            catch
            { }
            return running;
        }


        /// <summary>
        /// Takes the distinct nip values of all Terminale rows, grouped by their string form, so a
        /// null nip becomes "". For each nip that Startery.Fill finds, it lowers ilosc_dni by the
        /// whole days since ostatnia_data and stores today as the new date.
        /// </summary>
        void LicencjaStartowa()
        {
            DataTable dt = new SerwerGT.sql.Terminale().Fill();
            if (dt == null) { return; }

            IEnumerable<string> niplist = from box in dt.Rows.Cast<DataRow>()
                  group box by box["nip"].ToString()
                      into boxGroup
                      select boxGroup.Key.ToString();

            Startery t = new Startery();
            foreach (var nip in niplist)
            {
                if (t.Fill(nip))
                {
                    // A counter missing either date is zeroed, saved and logged, and none of the
                    // day arithmetic runs for it.
                    if (t.ostatnia_data == DateTime.MinValue || t.data_instalacji== DateTime.MinValue)
                    {
                        t.ilosc_dni = 0;
                        t.InsertOrUpdate(nip);
                        SerwerGT.Program.WriteLogGT("", "reset num of days");
                        continue;
                    }

                    // Truncated toward zero, so only whole days count: a stored date 1.5 days back
                    // gives 1.
                    int days = (int)(DateTime.Today - t.ostatnia_data).TotalDays;
                    // Example: 14 days left and a stored date 3 days back gives 11 and today's
                    // date. With 2 left and 5 days passed, -3 is clamped to 0. Every decrement
                    // also raises the alert through opcje.ZapiszAllert(true).
                    if (days > 0)
                    {
                        t.ilosc_dni -= days;
                        if (t.ilosc_dni < 0)
                            t.ilosc_dni = 0;
                        t.ostatnia_data = DateTime.Today;

                        t.InsertOrUpdate(nip);

                        opcje.ZapiszAllert(true);

                        // Adds an Info row for the nip with lp -102 and id_web -1, whose t1
                        // becomes the balloon text. This runs on every decrement that ends at 0,
                        // including later days that are clamped at 0 again.
                        if(t.ilosc_dni==0)
                        {
                            SerwerGT.sql.Info i = new SerwerGT.sql.Info();
                            i.t1 = "Okres testowania zakończony";
                            i.t2 = "";
                            i.t3 = "x";

                            i.nip = nip;
                            i.info2 = "Okres testowania zakończony. Prosimy zamówić licencję.";
                            i.lp = -102;
                            i.id_web = -1;

                            i.Insert();

                            // wpisuje do Info
                        }

                    }
                    // Today is earlier than the stored date. ilosc_dni is left as it is and only
                    // the stored date is moved to today, so later counting starts from there.
                    if (days < 0)
                    {
                        SerwerGT.Program.WriteLogGT("", $"clock back: {DateTime.Today} , {t.ostatnia_data}");
                        // nie zmieniaj statusu bo ktoś przestawił zegar
                        t.ostatnia_data = DateTime.Today;
                        t.InsertOrUpdate(nip);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the tray tooltip. gm stays empty for any JakiGM other than the three listed, and
        /// Program.navireo overrides the name entirely.
        /// </summary>
        void IP()
        {
            List<string> ipList = system.GetIP();

            string gm = "";
            switch (Program.jakiGM)
            {
                case SerwerGT.Program.JakiGM.Subiekt:
                    gm = "Subiekt";
                    break;
                case SerwerGT.Program.JakiGM.Optima:
                    gm = "Optima";
                    break;
                case SerwerGT.Program.JakiGM.Nexo:
                    gm = "Nexo";
                    break;
            }

            notifyIcon1.Text = "Serwer XMAG-" + (Program.navireo? "Navireo" : gm);

            foreach (string ip in ipList)
            {
                string ip2 = ip;
                if (ip2.Length > 64)
                    ip2 = ip2.Substring(0, 64);
                // NotifyIcon refuses tooltips of 64 characters or more, so each address is added
                // only if the text stays at 63 or less. Example: "Serwer XMAG-Subiekt" has 19
                // characters, and a 12-character address gives 19 + 12 + 1 = 32. An address that
                // does not fit is skipped, but a later, shorter one can still be added.
                if (notifyIcon1.Text.Length + ip2.Length + 1 < 64)
                    notifyIcon1.Text += "\n" + ip2;
            }
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Builds the tray menu. The Ustawienia item (toolStripMenuItem1) holds the settings
        /// entries, and the top level has log, terminals, restart, help, about and exit. It also
        /// sets the 3000 ms timer and the borderless form.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.cmMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.pokażLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.terminaleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.skanowanieToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.towaryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dokumentyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.kodyWażoneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.wyświetlanieToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.wydrukEtykietToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.schematyUstawieńToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.serwerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.zakończToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.cmMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "XMAG";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);
            // 
            // cmMenu
            // 
            this.cmMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pokażLogToolStripMenuItem,
            this.terminaleToolStripMenuItem,
            toolStripMenuItem1,
            this.restartToolStripMenuItem,
            this.toolStripSeparator2,
            this.toolStripMenuItem4,
            this.toolStripMenuItem3,
            this.toolStripSeparator4,
            this.zakończToolStripMenuItem});
            this.cmMenu.Name = "contextMenuStrip1";
            this.cmMenu.Size = new System.Drawing.Size(153, 192);
            // 
            // pokażLogToolStripMenuItem
            // 
            this.pokażLogToolStripMenuItem.Name = "pokażLogToolStripMenuItem";
            this.pokażLogToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.pokażLogToolStripMenuItem.Text = "Pokaż log";
            this.pokażLogToolStripMenuItem.Click += new System.EventHandler(this.pokażLogToolStripMenuItem_Click);
            // 
            // terminaleToolStripMenuItem
            // 
            this.terminaleToolStripMenuItem.Name = "terminaleToolStripMenuItem";
            this.terminaleToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.terminaleToolStripMenuItem.Text = "Terminale";
            this.terminaleToolStripMenuItem.Click += new System.EventHandler(this.terminaleToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.skanowanieToolStripMenuItem,
            this.towaryToolStripMenuItem,
            this.dokumentyToolStripMenuItem,
            this.kodyWażoneToolStripMenuItem,
            this.toolStripMenuItem2,
            this.wyświetlanieToolStripMenuItem,
            this.wydrukEtykietToolStripMenuItem,
            this.schematyUstawieńToolStripMenuItem,
            this.toolStripSeparator3,
            this.serwerToolStripMenuItem});
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
            toolStripMenuItem1.Text = "Ustawienia";
            // 
            // skanowanieToolStripMenuItem
            // 
            this.skanowanieToolStripMenuItem.Name = "skanowanieToolStripMenuItem";
            this.skanowanieToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.skanowanieToolStripMenuItem.Text = "Skanowanie";
            this.skanowanieToolStripMenuItem.Click += new System.EventHandler(this.skanowanieToolStripMenuItem_Click);
            // 
            // towaryToolStripMenuItem
            // 
            this.towaryToolStripMenuItem.Name = "towaryToolStripMenuItem";
            this.towaryToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.towaryToolStripMenuItem.Text = "Towary";
            this.towaryToolStripMenuItem.Click += new System.EventHandler(this.towaryToolStripMenuItem_Click);
            // 
            // dokumentyToolStripMenuItem
            // 
            this.dokumentyToolStripMenuItem.Name = "dokumentyToolStripMenuItem";
            this.dokumentyToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.dokumentyToolStripMenuItem.Text = "Dokumenty";
            this.dokumentyToolStripMenuItem.Click += new System.EventHandler(this.dokumentyToolStripMenuItem_Click);
            // 
            // kodyWażoneToolStripMenuItem
            // 
            this.kodyWażoneToolStripMenuItem.Name = "kodyWażoneToolStripMenuItem";
            this.kodyWażoneToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.kodyWażoneToolStripMenuItem.Text = "Kody ważone";
            this.kodyWażoneToolStripMenuItem.Click += new System.EventHandler(this.kodyWażoneToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(176, 22);
            this.toolStripMenuItem2.Text = "Czytnik";
            this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
            // 
            // wyświetlanieToolStripMenuItem
            // 
            this.wyświetlanieToolStripMenuItem.Name = "wyświetlanieToolStripMenuItem";
            this.wyświetlanieToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.wyświetlanieToolStripMenuItem.Text = "Wyświetlanie";
            this.wyświetlanieToolStripMenuItem.Click += new System.EventHandler(this.wyświetlanieToolStripMenuItem_Click);
            // 
            // wydrukEtykietToolStripMenuItem
            // 
            this.wydrukEtykietToolStripMenuItem.Name = "wydrukEtykietToolStripMenuItem";
            this.wydrukEtykietToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.wydrukEtykietToolStripMenuItem.Text = "Wydruk etykiet";
            this.wydrukEtykietToolStripMenuItem.Click += new System.EventHandler(this.wydrukEtykietToolStripMenuItem_Click);
            // 
            // schematyUstawieńToolStripMenuItem
            // 
            this.schematyUstawieńToolStripMenuItem.Name = "schematyUstawieńToolStripMenuItem";
            this.schematyUstawieńToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.schematyUstawieńToolStripMenuItem.Text = "Schematy ustawień";
            this.schematyUstawieńToolStripMenuItem.Click += new System.EventHandler(this.schematyUstawieńToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(173, 6);
            // 
            // serwerToolStripMenuItem
            // 
            this.serwerToolStripMenuItem.Name = "serwerToolStripMenuItem";
            this.serwerToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.serwerToolStripMenuItem.Text = "Ustawienia sieci";
            this.serwerToolStripMenuItem.Click += new System.EventHandler(this.serwerToolStripMenuItem_Click);
            // 
            // restartToolStripMenuItem
            // 
            this.restartToolStripMenuItem.Name = "restartToolStripMenuItem";
            this.restartToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.restartToolStripMenuItem.Text = "Restart";
            this.restartToolStripMenuItem.Click += new System.EventHandler(this.restartToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(149, 6);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItem4.Text = "Pomoc";
            this.toolStripMenuItem4.Click += new System.EventHandler(this.toolStripMenuItem4_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItem3.Text = "O programie";
            this.toolStripMenuItem3.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(149, 6);
            // 
            // zakończToolStripMenuItem
            // 
            this.zakończToolStripMenuItem.Name = "zakończToolStripMenuItem";
            this.zakończToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.zakończToolStripMenuItem.Text = "Zakończ";
            this.zakończToolStripMenuItem.Click += new System.EventHandler(this.zakończToolStripMenuItem_Click);
            // 
            // timer1
            // 
            this.timer1.Interval = 3000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(143, 177);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Main";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Serwer XMAG";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.main_FormClosing);
            this.Load += new System.EventHandler(this.Main_Load);
            this.cmMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }




    /// <summary>
    /// Each key press goes through eventKeyPress, which rejects a key by setting e.Handled. The
    /// character it returns is used only by SetFormated.
    /// </summary>
    public class myTextBox : TextBox
    {// Opis zdarzeń:  myOnlyDigit-wolno tylko wpisywać cyfry oraz myCommaAllowed - przecinki
        //               myCommaAllowed - gdy wolno wpisywać przecinek
        //               myAfterComma - ile cyfr wpisywać po przecinku
        //                      przykład:   ddddd,cc  (myAfterComma =2) 
        //                      myAfterComma=0 : wolno wpisywać liczby tylko całkowite
        //                      myAfterComma=-1 : dla danych firmowych NIP, regon (bez formatowania)
        //               myIpFormat -formatuje zgodnie z jedynym słusznym formatem IP

        private static bool OnTextBlock = false;   // to jest potrzebne ze wzglądu na refresh textbox'ów
        /// <summary>
        /// Stops the Focus call in OnGotFocus from re-entering that handler. Like OnTextBlock, it
        /// is static, so it is shared by every myTextBox at once.
        /// </summary>
        private static bool OnFocusBlock;
        /// <summary>
        /// Marks the editable box among its siblings that got focus last; a read-only sibling hands
        /// focus back to it.
        /// </summary>
        bool focused;

        UtilFun U = new UtilFun();

        /// <summary>
        /// Raised from OnTextChanged with a null sender; not raised while OnTextBlock is set, for
        /// example during Set, or when a digits-only box becomes empty.
        /// </summary>
        public EventHandler myTextChanged;

        private System.ComponentModel.IContainer components = null;

        public myTextBox()
        {
            InitializeComponent();
        }

        public override void Refresh()
        {
            base.Refresh();
            InitLayout();
        }

        /// <summary>
        /// new Font(name, size) keeps the family and size but uses the default style.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            if (sizeable)
            {
                float sizeFactor = Font.Size;
                Font = new Font(Font.Name, sizeFactor);
            }
        }


        #region properties

        public bool sizeable { get; set; }

        public bool myOnlyDigit { get; set; }

        public bool myNegativeAllowed { get; set; }

        public bool myCommaAllowed { get; set; }

        public int myAfterComma { get; set; }

        public bool myIpFormat { get; set; }

        public bool myUpper { get; set; }

        public bool myEnterNotAllowed { get; set; }

        public bool myLeftZeroAllowed { get; set; }

        #endregion
        #region Format

        /// <summary>
        /// Inserts one character on behalf of other code. It does nothing on a read-only box or at
        /// MaxLength. With the caret at 0, the whole text is replaced by c without any filtering.
        /// Otherwise c goes through eventKeyPress and the possibly converted character is inserted
        /// at the caret, which then moves to the end.
        /// </summary>
        public void SetFormated(char c)
        {// można wpisać przez zewnątrz programu
            if (ReadOnly)
                return;
            if (Text.Length == MaxLength)
                return;
            KeyPressEventArgs e = new KeyPressEventArgs(c);
            if (SelectionStart == 0)
            {
                Text = "";
                Text = c.ToString();
                SelectionStart = 1;
                SelectionLength = 0;
            }
            else
            {
                c = eventKeyPress(e);
                if (!e.Handled)
                {
                    Text = Text.Insert(SelectionStart, c.ToString());
                    SelectionLength = 0;
                    SelectionStart = Text.Length;
                }
            }
        }

        /// <summary>
        /// An apostrophe is always rejected, whatever the flags. In digit mode, '.' and '*' are
        /// judged as ','. Character 8 (backspace) and 127 always pass the character filter.
        /// </summary>
        public char eventKeyPress(KeyPressEventArgs e)
        {
            char c = e.KeyChar;
            if (e.KeyChar == '\'')
            {
                e.Handled = true;
                return c;
            }

            if (myUpper)
                c = Char.ToUpper(c);

            if (myOnlyDigit)
            {
                if (c == '.' || c == '*')
                {
                    c = ',';
                }

                if ((c < '0' || c > '9') && (c != ',' || !myCommaAllowed) && c != 127 && c != 8 && (c != '-' || !myNegativeAllowed))
                {
                    e.Handled = true;
                    return c;
                }

                // Blocks leading zeros: a '0' at position 0 in front of text that does not start
                // with ',' (giving "05"), and a second '0' after a leading "0". Typing '0' before
                // ",5" is allowed and gives "0,5".
                if (!myLeftZeroAllowed)
                {
                    if ((c == '0' && SelectionStart == 0 && Text.Length > 0 && Text[0] != ',') ||
                         (c == '0' && SelectionStart == 1 && Text[0] == '0'))
                    {
                        e.Handled = true;
                        return c;
                    }
                }

                // A '-' is accepted only at position 0 and only if the text has none yet. Any key
                // with a '-' at or after the caret is rejected: in "-12" with the caret at 0, a
                // typed '5' is refused.
                if (myNegativeAllowed)
                {
                    if (c == '-' && (SelectionStart > 0 || U.OkFormat(this.Text, '-') == 1))
                    {
                        e.Handled = true;
                        return c;
                    }
                    if (Text.IndexOf('-', SelectionStart) > -1)
                    {
                        e.Handled = true;
                        return c;
                    }
                }

                // A second ',' is refused. A digit typed after the comma is refused once the
                // fraction already has myAfterComma digits. Example, with myAfterComma 2: "12,34"
                // with the caret at 5 gives 5 > 2 and 2 > 1, so it is refused, while "12,3" still
                // takes one more digit. With myAfterComma 0, no digit after the comma is ever
                // accepted.
                if (myCommaAllowed)
                {
                    if (U.OkFormat(this.Text, ',') == 1 && c == ',')
                    {
                        e.Handled = true;
                        return c;
                    }

                    string[] by2 = Text.Trim().Split(new char[] { ',' });

                    // Without a comma, or for a non-digit, the key is accepted here at once, and
                    // the IP checks below are not reached.
                    if ((by2.Length > 1) && (c >= '0' && c <= '9'))
                    {
                        if (SelectionStart > by2[0].Length && by2[1].Trim().Length > myAfterComma - 1)
                        {
                            e.Handled = true;
                            return c;
                        }
                    }
                    else
                        return c;
                }
            }

            // Backspace and 127 pass; only digits, ',', '.' and '*' are accepted. The conversion
            // to ',' reaches the text only through SetFormated, since OnTextChanged converts only
            // in digit mode.
            if (myIpFormat)
            { // IP
                if (c == 127 || c == 8)
                    return c;
                if (c == '.' || c == '*')
                {
                    c = ',';
                }
                if (c != ',' && Char.IsDigit(c) == false)
                {
                    e.Handled = true;
                    return c;
                }
            }

            return c;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Typing over a selection first removes the selected text, so the checks see the text
            // without it. A letter in a digits-only box, which the checks refuse, leaves it.
            if (SelectionLength > 0)
                if ((char.IsDigit(e.KeyChar) || (char.IsLetter(e.KeyChar) && !myOnlyDigit) || e.KeyChar == '.') || e.KeyChar == ',')
                {
                    int start = SelectionStart;
                    Text = Text.Remove(SelectionStart, SelectionLength);
                    SelectionStart = start;
                }

            // The returned character is dropped here, so a key that is not rejected goes in as
            // typed.
            eventKeyPress(e);
        }

        /// <summary>
        /// OnTextBlock stops the Text assignment below, which raises TextChanged again, from
        /// running this code twice. In digit mode, a trailing '.' or '*' is turned into ','.
        /// Example: typing '.' after "12" gives "12," with the caret at the end. An empty digit box
        /// returns before myTextChanged is raised.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            if (OnTextBlock) return;
            OnTextBlock = true;

            if (myOnlyDigit)
            {
                if (Text.Length < 1)
                {
                    OnTextBlock = false;
                    return;
                }
                char c = Text[Text.Length - 1];
                if (c == '.' || c == '*')
                {
                    Text = Text.Replace(c, ',');
                    SelectionStart = Text.Length;
                }
            }

            if (myTextChanged != null)
                myTextChanged(null, e);

            OnTextBlock = false;
        }

        #endregion

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (OnFocusBlock) return;
            OnFocusBlock = true;

            // A read-only box passes the focus back to the sibling myTextBox last marked focused,
            // keeping its selection, or to the parent if none is marked. The static OnFocusBlock stops the
            // Focus call from re-entering this code.
            if (ReadOnly)
            {
                bool f = false;
                foreach (Control c in Parent.Controls)
                {
                    if (c.GetType().ToString().IndexOf("myTextBox") == -1)
                        continue;

                    if ((c as myTextBox).focused)
                    {
                        int b = (c as myTextBox).SelectionStart;
                        int l = (c as myTextBox).SelectionLength;
                        c.Focus();
                        (c as myTextBox).Select(b, l);

                        f = true;
                    }
                }
                if (!f) Parent.Focus();
            }
            else
            {
                // Clears the focused mark on every sibling whose type name contains myTextBox,
                // then marks this box, so at most one sibling holds the mark.
                foreach (Control c in Parent.Controls)
                {
                    if (c.GetType().ToString().IndexOf("myTextBox") == -1)
                        continue;
                    (c as myTextBox).focused = false;
                }
                focused = true;
            }

            OnFocusBlock = false;
        }

        /// <summary>
        /// Boxes with decimals are reformatted on leave with "N" plus myAfterComma in the current
        /// culture. Example, with myAfterComma 2 where ',' is the decimal separator: "1234,5"
        /// becomes 1234,50 with the culture's group separator added. Empty or unparsable text
        /// becomes "0".
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            if (myOnlyDigit && myAfterComma > 0)
            {
                try
                {
                    decimal d = Convert.ToDecimal(Text);
                    Text = d.ToString("N" + myAfterComma.ToString());
                }
                catch
                {
                    Text = "0";
                }
            }

        }
        #region public methods

        // przez te metody ustawia się wartość nie poprzez przygotowane wcześniej metody
        public void Set(Decimal d)
        {
            // OnTextBlock keeps this assignment from raising myTextChanged; the number is written
            // with myAfterComma decimals.
            OnTextBlock = true;
            Text = d.ToString("N" + myAfterComma.ToString());
            OnTextBlock = false;
        }
        public void Set(int d)
        {
            OnTextBlock = true;
            Text = d.ToString();
            OnTextBlock = false;
        }

        /// <summary>
        /// Empty or unparsable text gives 0 instead of an exception.
        /// </summary>
        public Decimal ToDecimal()
        {
            try
            {
                return Convert.ToDecimal(Text);
            }
            catch
            {
                return Decimal.Zero;
            }
        }

        /// <summary>
        /// Math.Round rounds halves to even, so 2,5 gives 2 and 3,5 gives 4. Text that does not
        /// parse, or a value outside the int range, gives 0.
        /// </summary>
        public int ToInt()
        {
            try
            {
                decimal d = Convert.ToDecimal(Text);
                return Convert.ToInt32(Math.Round(d));
            }
            catch
            {
                return 0;
            }
        }


        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

    }

    public class UtilFun
    {
        /// <summary>
        /// Returns how many times C occurs in the trimmed text, as the number of parts minus one:
        /// "1,5" with ',' gives 1, and "" gives 0.
        /// </summary>
        public int OkFormat(string Text, char C)
        {
            string[] vt = Text.Trim().Split(new char[] { C });
            return vt.Length - 1;
        }
    }
}
