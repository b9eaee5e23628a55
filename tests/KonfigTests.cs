using System;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Konfig;
using SerwerGT;
using Xunit;

namespace Tests
{
    public class KonfigTests
    {
        const string Nip = "5261040827";

        /// <summary>
        /// Invokes a private instance method of Main. LicencjaStartowa takes no arguments, and
        /// every other name is treated as an event handler with (sender, EventArgs), with the form
        /// passed as sender.
        /// </summary>
        static object Wywolaj(Konfig.Main m, string metoda)
        {
            return typeof(Konfig.Main).GetMethod(metoda, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(m, metoda == "LicencjaStartowa" ? null : new object[] { m, EventArgs.Empty });
        }

        /// <summary>
        /// Reads the private tray icon field so the tests can inspect its text, balloon and image.
        /// </summary>
        static NotifyIcon Ikona(Konfig.Main m)
        {
            return (NotifyIcon)typeof(Konfig.Main).GetField("notifyIcon1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m);
        }

        /// <summary>
        /// Each call starts on a fresh database. jakiGM is set before the form is built and loaded.
        /// </summary>
        static Konfig.Main Start()
        {
            Pomoc.NowaBaza();
            Konfig.Program.jakiGM = SerwerGT.Program.JakiGM.Subiekt;
            var m = new Konfig.Main();
            Wywolaj(m, "Main_Load");
            return m;
        }

        [Fact]
        public void Start_na_nowej_bazie_zaklada_schemat_Domyslny_i_ustawienia()
        {
            var m = Start();
            try
            {
                DataTable dt = new SerwerGT.sql.Schematy().Fill();
                Assert.Equal("Domyślny", dt.Rows[0]["nazwa"]);
                Assert.Equal(1, dt.Rows.Count);
                Assert.Equal("True", DB.db.GetValueSQL("SELECT wartosc FROM konfig WHERE nazwa = 'zainicjowany'"));
                opcje.ZapiszAllert(true);
                opcje.Load();
                Assert.True(opcje.allert);
            }
            finally { m.Dispose(); }
        }

        [Fact]
        public void LicencjaStartowa_liczy_dni_wersji_testowej()
        {
            var m = Start();
            try
            {
                new SerwerGT.sql.Terminale().Insert("nazwa, device_id, nip", "'T1', 'AB12CD', '" + Nip + "'");
                // Worked case: 5 days left and the last check two days ago give 5 - 2 = 3 days and
                // today's date. The installation date does not enter the count.
                new SerwerGT.sql.Startery { ilosc_dni = 5, data_instalacji = DateTime.Today.AddDays(-25), ostatnia_data = DateTime.Today.AddDays(-2) }.InsertOrUpdate(Nip);
                opcje.ZapiszAllert(false);
                Wywolaj(m, "LicencjaStartowa");
                var s = new SerwerGT.sql.Startery();
                s.Fill(Nip);
                Assert.Equal(3, s.ilosc_dni);
                Assert.Equal(DateTime.Today, s.ostatnia_data);
                opcje.Load();
                Assert.True(opcje.allert);

                // A last-check date in the future leaves the days unchanged and only resets the
                // date to today.
                s.ostatnia_data = DateTime.Today.AddDays(2);
                s.InsertOrUpdate(Nip);
                Wywolaj(m, "LicencjaStartowa");
                s.Fill(Nip);
                Assert.Equal(3, s.ilosc_dni);
                Assert.Equal(DateTime.Today, s.ostatnia_data);

                // Four days against 3 remaining clamps to 0 rather than going negative, and writes
                // the end-of-trial message.
                s.ostatnia_data = DateTime.Today.AddDays(-4);
                s.InsertOrUpdate(Nip);
                Wywolaj(m, "LicencjaStartowa");
                s.Fill(Nip);
                Assert.Equal(0, s.ilosc_dni);
                Assert.Equal("Okres testowania zakończony", new SerwerGT.sql.Info().GetLastInfo()["t1"]);
            }
            finally { m.Dispose(); }
        }

        [Fact]
        public void Timer_pokazuje_ikone_alarmu_i_dymek_z_ostatniej_informacji()
        {
            var m = Start();
            try
            {
                // After the tick the message appears as the balloon text and GetLastInfo returns
                // null, so a shown message is not shown again.
                new SerwerGT.sql.Info { t1 = "Aktualizacja", id_web = -1 }.Insert();
                opcje.ZapiszAllert(true);
                Wywolaj(m, "timer1_Tick");
                var ikona = Ikona(m);
                Assert.Equal("Aktualizacja", ikona.BalloonTipText);
                Assert.Null(new SerwerGT.sql.Info().GetLastInfo());
                // A single pixel is sampled to tell the alarm icon from the normal one.
                Color alarm = ikona.Icon.ToBitmap().GetPixel(8, 8);

                opcje.ZapiszAllert(false);
                Wywolaj(m, "timer1_Tick");
                Assert.NotEqual(alarm, Ikona(m).Icon.ToBitmap().GetPixel(8, 8));
                Assert.StartsWith("Serwer XMAG-Subiekt", Ikona(m).Text);
            }
            finally { m.Dispose(); }
        }

        [Fact]
        public void Okno_Info_pokazuje_wiadomosci_od_najnowszej()
        {
            // Newest first. Column 1 holds t1 and column 3 the link.
            Pomoc.NowaBaza();
            new SerwerGT.sql.Info { t1 = "Starsza", info2 = "a", data = DateTime.Today.AddDays(-1) }.Insert();
            new SerwerGT.sql.Info { t1 = "Nowsza", info2 = "b", link = "http://localhost/" }.Insert();
            using (var okno = new Info())
            {
                Assert.Equal(2, okno.lista.Items.Count);
                Assert.Equal("Nowsza", okno.lista.Items[0].SubItems[1].Text);
                Assert.Equal("http://localhost/", okno.lista.Items[0].SubItems[3].Text);
                Assert.Equal("Starsza", okno.lista.Items[1].SubItems[1].Text);
            }
        }

        /// <summary>
        /// The caret goes to the end, as when typing. True means the key was rejected.
        /// </summary>
        static bool Odrzucony(myTextBox t, string tekst, char c)
        {
            t.Text = tekst;
            t.SelectionStart = tekst.Length;
            var e = new KeyPressEventArgs(c);
            t.eventKeyPress(e);
            return e.Handled;
        }

        [Fact]
        public void myTextBox_przyjmuje_tylko_poprawna_liczbe()
        {
            // Two decimals and a sign. A second comma, a third decimal and a minus anywhere but
            // the start are refused.
            var t = new myTextBox { myOnlyDigit = true, myCommaAllowed = true, myAfterComma = 2, myNegativeAllowed = true };
            Assert.False(Odrzucony(t, "12", '3'));
            Assert.True(Odrzucony(t, "12", 'a'));
            Assert.False(Odrzucony(t, "12", ','));
            Assert.True(Odrzucony(t, "12,5", ','));
            Assert.False(Odrzucony(t, "12,5", '1'));
            Assert.True(Odrzucony(t, "12,51", '1'));
            Assert.False(Odrzucony(t, "", '-'));
            Assert.True(Odrzucony(t, "12", '-'));
            // Without the comma and sign flags, both characters are refused.
            var calkowita = new myTextBox { myOnlyDigit = true };
            Assert.True(Odrzucony(calkowita, "12", ','));
            Assert.True(Odrzucony(calkowita, "12", '-'));
        }
    }
}
