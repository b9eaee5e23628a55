using System;
using System.Data;
using SerwerGT;
using SerwerGT.sql;
using Xunit;

namespace Tests
{
    public class LicencjaTests
    {
        const string Nip = "5261040827";

        /// <summary>
        /// The default device matches the one inserted by Terminal.
        /// </summary>
        static Terminale.JakaLicencja Licencja(string device = "AB12CD")
        {
            string msg;
            return new Terminale().Licencja(device, Nip, out msg);
        }

        /// <summary>
        /// The arguments go straight into the SQL values, so ak must not contain a quote.
        /// </summary>
        static void Terminal(string ak = "", int blokada = 0)
        {
            new Terminale().Insert("nazwa, device_id, nip, ak, blokada", string.Format("'T1', 'AB12CD', '{0}', '{1}', {2}", Nip, ak, blokada));
        }

        static void Trial(int dni)
        {
            new Startery { ilosc_dni = dni, data_instalacji = DateTime.Today, ostatnia_data = DateTime.Today }.InsertOrUpdate(Nip);
        }

        /// <summary>
        /// Expected order: no terminal means Brak, and a terminal without a trial is still Brak.
        /// With 12 days the result is Czasowa and msg carries the days left. An unknown device is
        /// Brak, and 0 days means CzasowaSkonczona.
        /// </summary>
        [Fact]
        public void Licencja_wg_wersji_testowej_podmiotu()
        {
            Pomoc.NowaBaza();
            Assert.Equal(Terminale.JakaLicencja.Brak, Licencja());
            Terminal();
            Assert.Equal(Terminale.JakaLicencja.Brak, Licencja());
            Trial(12);
            string msg;
            Assert.Equal(Terminale.JakaLicencja.Czasowa, new Terminale().Licencja("AB12CD", Nip, out msg));
            Assert.Equal("12", msg);
            Assert.Equal(Terminale.JakaLicencja.Brak, Licencja("INNY"));
            Trial(0);
            Assert.Equal(Terminale.JakaLicencja.CzasowaSkonczona, Licencja());
        }

        [Fact]
        public void Zablokowany_terminal_lub_zly_klucz_nie_ma_licencji()
        {
            Pomoc.NowaBaza();
            Terminal(ak: "XYZ-123");
            Assert.Equal(Terminale.JakaLicencja.Brak, Licencja());
            Trial(5);
            Assert.Equal(Terminale.JakaLicencja.Czasowa, Licencja());
            // A key that passes CheckActiveKey still leaves only the trial licence for this
            // terminal. Blokada overrides the trial.
            string obcy = "ABCDEFG0AHIJKLMNOPQRSTUVWXYZ12345605";
            Assert.True(new license().CheckActiveKey(obcy));
            DB.db.SQLCmd("UPDATE terminale SET ak = @p0", obcy);
            Assert.Equal(Terminale.JakaLicencja.Czasowa, Licencja());
            DB.db.SQLCmd("UPDATE terminale SET blokada = 1");
            Assert.Equal(Terminale.JakaLicencja.Brak, Licencja());
        }

        [Fact]
        public void Blad_licencji_dla_terminala_zalezy_od_stanu()
        {
            Pomoc.NowaBaza();
            var ts = Pomoc.Subiekt();
            ts.gm.login.device_id = "AB12CD";
            Terminal();
            // Error codes: 15 means no licence, 17 means the trial is over, 0 means allowed.
            Assert.Equal(15, ts.Licencja().err);
            Trial(0);
            var err = ts.Licencja();
            Assert.Equal(17, err.err);
            Assert.Equal("Wersja testowa skończona, zamów token!", err.errMsg);
            Trial(3);
            Assert.Equal(0, ts.Licencja().err);
        }

        [Fact]
        public void Terminal_zapisany_przez_serwer_czyta_sie_z_blokada_false()
        {
            Pomoc.NowaBaza();
            var ts = Pomoc.Subiekt();
            // A second call for the same device updates the existing row instead of adding one,
            // and blokada is stored as 0.
            ts.AppendToTerminals(ts.gm.login);
            var t = new Terminale();
            Assert.True(t.Fill("AB12CD", Nip));
            Assert.Equal(0, t.blokada);
            ts.gm.login.nazwa_terminala = "T2";
            ts.gm.login.order = "Zyje";
            ts.AppendToTerminals(ts.gm.login);
            DataTable dt = t.Fill();
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal("T2", dt.Rows[0]["nazwa"]);
        }

        [Fact]
        public void Info_z_serwera_WWW_zapisuje_sie_raz_a_dymek_pokazuje_najnowsza()
        {
            Pomoc.NowaBaza();
            // Insert returns the number of rows written. A repeated id_web writes nothing, while
            // id_web -1 is never deduplicated.
            Assert.Equal(1, new Info { t1 = "A", id_web = 7 }.Insert());
            Assert.Equal(0, new Info { t1 = "A", id_web = 7 }.Insert());
            Assert.Equal(1, new Info { t1 = "B", id_web = -1 }.Insert());
            Assert.Equal(1, new Info { t1 = "C", id_web = -1 }.Insert());
            var info = new Info();
            DataRow r = info.GetLastInfo();
            Assert.Equal("C", r["t1"]);
            // Update marks the row as read, so GetLastInfo moves to the next newest. Fill still
            // returns all rows.
            info.Update(Convert.ToInt32(r["pid"]));
            Assert.Equal("B", info.GetLastInfo()["t1"]);
            Assert.Equal(3, info.Fill().Rows.Count);
        }

        [Fact]
        public void Startery_bez_dat_czytaja_sie_jako_MinValue()
        {
            Pomoc.NowaBaza();
            var s = new Startery();
            Assert.False(s.Fill(Nip));
            // A row saved without dates reads back as DateTime.MinValue.
            new Startery { ilosc_dni = 30 }.InsertOrUpdate(Nip);
            Assert.True(s.Fill(Nip));
            Assert.Equal(DateTime.MinValue, s.ostatnia_data);
            s.ostatnia_data = new DateTime(2026, 1, 2);
            s.ilosc_dni = 29;
            s.InsertOrUpdate(Nip);
            var t = new Startery();
            t.Fill(Nip);
            Assert.Equal(new DateTime(2026, 1, 2), t.ostatnia_data);
            Assert.Equal(29, t.ilosc_dni);
        }
    }
}
