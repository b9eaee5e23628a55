using System.Linq;
using System.Windows.Forms;
using Konfig.Opcje;
using SerwerGT;
using Xunit;

namespace Tests
{
    public class OknaTests
    {
        /// <summary>
        /// Reads the options as a terminal receives them for the given scheme id.
        /// </summary>
        static orders.Opcje Terminal(int schemat)
        {
            return new parametryOpcje(new subiekt()).DajOpcje<orders.Opcje>(new orders.ParamOpcje { id = schemat });
        }

        /// <summary>
        /// Selects by display text. First throws if no item matches, which fails the test.
        /// </summary>
        static void Wybierz(ComboBox c, string nazwa)
        {
            c.SelectedItem = c.Items.Cast<object>().First(p => p.ToString() == nazwa);
        }

        [Fact]
        public void Skanowanie_zapisuje_opcje_skanowania()
        {
            Pomoc.NowaBaza();
            using (var o = new Skanowanie())
            {
                o.dzwiek.Checked = false;
                o.poczatekEAN.Text = "3";
                o.koniecEAN.Text = "13";
                o.znacznikKoncaEAN.Text = "#";
                o.blokujPowtorzeniaEAN.Checked = true;
                o.kodyObce.Text = "2";
                o.kodJakoSymbol.Checked = true;
                o.domyslnaIlosc.SelectionStart = 0;
                // SetFormated turns the typed dot into a comma, and the value is saved as 2.5.
                foreach (char z in "2.5") o.domyslnaIlosc.SetFormated(z);
                Assert.Equal("2,5", o.domyslnaIlosc.Text);
                Assert.True(o.Zapisz());
            }
            var t = Terminal(1);
            Assert.Equal(3, t.poczatekEAN);
            Assert.Equal(13, t.koniecEAN);
            Assert.Equal("#", t.znacznikKoncaEAN);
            Assert.True(t.blokujPowtorzeniaEAN);
            Assert.Equal(2, t.kodyObce);
            Assert.True(t.kodJakoSymbol);
            Assert.Equal(2.5, t.domyslnaIlosc);
            // The in-memory values are overwritten first, so the assertions prove Load reads the
            // saved ones.
            opcje.o.dzwiek = true;
            opcje.o.domyslnaIlosc = 1;
            opcje.Load();
            Assert.False(opcje.o.dzwiek);
            Assert.Equal(2.5m, opcje.o.domyslnaIlosc);
        }

        [Fact]
        public void Pole_liczbowe_bez_liczby_nie_zapisuje_niczego()
        {
            Pomoc.NowaBaza();
            using (var o = new KodyWazone())
            {
                o.wlaczKodyWazone.Checked = true;
                // An empty or non-numeric field makes Zapisz fail, and the message names the
                // field. Nothing at all is written, including the checked switch.
                o.startWagi.Text = "";
                Assert.False(o.Zapisz());
                Assert.Equal("Wpisz liczbę w polu: Początek wagi", o.komunikat.Text);
                o.startWagi.Text = "x";
                Assert.False(o.Zapisz());
            }
            Assert.Null(DB.db.GetValueSQL("SELECT wartosc FROM konfig WHERE nazwa = 'wlaczKodyWazone'"));
        }

        [Fact]
        public void Kody_wazone_docieraja_do_terminala()
        {
            Pomoc.NowaBaza();
            using (var o = new KodyWazone())
            {
                o.wlaczKodyWazone.Checked = true;
                // The prefix list is split on commas into an array.
                o.listaPrefiksow.Text = "21,22";
                o.dlugoscIndeksu.Text = "5";
                o.startWagi.Text = "9";
                Assert.True(o.Zapisz());
            }
            var t = Terminal(1);
            Assert.True(t.wlaczKodyWazone);
            Assert.Equal(new[] { "21", "22" }, t.prefiksy);
            Assert.Equal(5, t.dlugoscIndeksu);
            Assert.Equal(9, t.startWagi);
        }

        [Fact]
        public void Drukarki_Czytnik_i_Wyswietlanie_zapisuja_swoje_opcje()
        {
            Pomoc.NowaBaza();
            using (var o = new Drukarki())
            {
                o.typDruk.Text = "2";
                // Choices are stored as indexes: "16 cali" as 2 and "300 DPI" as 1. Reopening the
                // window selects them again.
                Wybierz(o.wielkoscEtykiety, "16 cali");
                Wybierz(o.rozdzielczosc, "300 DPI");
                o.ip.Text = "127.0.0.1";
                o.portDruk.Text = "6101";
                Assert.True(o.Zapisz());
            }
            using (var o = new Czytnik()) { o.rfid.Text = "1"; Assert.True(o.Zapisz()); }
            using (var o = new Wyswietlanie()) { o.motyw.Text = "2"; Assert.True(o.Zapisz()); }
            var t = Terminal(1);
            Assert.Equal(2, t.typDruk);
            Assert.Equal(2, t.wielkoscEtykiety);
            Assert.Equal(1, t.rozdzielczosc);
            Assert.Equal("127.0.0.1", t.ip);
            Assert.Equal(6101, t.portDruk);
            Assert.Equal(2, t.motyw);
            opcje.o.rfid = 0;
            opcje.Load();
            Assert.Equal(1, opcje.o.rfid);
            using (var o = new Drukarki())
                Assert.Equal("16 cali", o.wielkoscEtykiety.SelectedItem.ToString());
        }

        [Fact]
        public void Ustawienia_sieci_zapisuja_port_i_serwer_SQL()
        {
            Pomoc.NowaBaza();
            Konfig.Program.jakiGM = SerwerGT.Program.JakiGM.Subiekt;
            using (var o = new Serwer())
            {
                // There is no cdn_konfig when jakiGM is Subiekt.
                Assert.Null(o.cdn_konfig);
                o.port.Text = "9090";
                o.serwerSQL.Text = "localhost";
                o.hasloSQL.Text = "tajne";
                o.pathXML.Text = "subiekt.xml";
                Assert.True(o.Zapisz());
            }
            opcje.o.port = 0;
            opcje.Load();
            Assert.Equal(9090, opcje.o.port);
            Assert.Equal("localhost", opcje.o.serwerSQL);
            Assert.Equal("tajne", opcje.o.hasloSQL);
            Assert.Equal("subiekt.xml", opcje.o.pathXML);
        }

        [Fact]
        public void Towary_zapisuja_ceny_i_pola_szablonu_podmiotu()
        {
            Pomoc.NowaBaza();
            Konfig.Program.jakiGM = SerwerGT.Program.JakiGM.Subiekt;
            using (var o = new Towary())
            {
                // With no entity chosen, Zapisz returns false, but the general fields are still
                // saved, as the assertions after the block show.
                o.domyslnaNazwa.Text = "Towar";
                o.kod_dostawcy.Checked = true;
                Assert.False(o.Zapisz());
                Assert.Equal("Wybierz podmiot", o.komunikat.Text);
            }
            Assert.Equal("Towar", Terminal(1).domyslnaNazwa);
            Assert.True(Terminal(1).kod_dostawcy);
            var c = new SerwerGT.sql.Ceny { podmiot = "Firma", nazwa = "Detaliczna" };
            c.InsertOrUpdate(1);
            c.nazwa = "Hurtowa";
            c.InsertOrUpdate(2);
            using (var o = new Towary())
            {
                // Price ids come from InsertOrUpdate, so "Hurtowa" is stored as 2. The empty
                // choice is stored as -1.
                Wybierz(o.podmiot, "Firma");
                Wybierz(o.id_cena1, "Hurtowa");
                Wybierz(o.id_cena2, "");
                Wybierz(o.id_pole1, "PKWiU");
                Assert.True(o.Zapisz());
            }
            szablony.o.id_cena1 = 0;
            szablony.Load("Firma");
            Assert.Equal(2, szablony.o.id_cena1);
            Assert.Equal(-1, szablony.o.id_cena2);
            Assert.Equal((int)suOrders.PolaDodatkowe.PKWiU, szablony.o.id_pole1);
            using (var o = new Towary())
                Assert.Equal("Hurtowa", o.id_cena1.SelectedItem.ToString());
        }

        [Fact]
        public void Dokumenty_zapisuja_szablon_dokumentow_podmiotu()
        {
            Pomoc.NowaBaza();
            new SerwerGT.sql.Ceny { podmiot = "Firma", nazwa = "Detaliczna" }.InsertOrUpdate(1);
            new SerwerGT.sql.CenyDokumenty { podmiot = "Firma", nazwa = "Cena z kolektora" }.InsertOrUpdate(21);
            new SerwerGT.sql.CenyDokumenty { podmiot = "Firma", nazwa = "Cena domyślna" }.InsertOrUpdate(20);
            new SerwerGT.sql.FlagiPolaWlasne { podmiot = "Firma", nazwa = "Pilne", typ = SerwerGT.sql.FlagiPolaWlasne.Typ.FlagaWlasna }.Insert();
            new SerwerGT.sql.FlagiPolaWlasne { podmiot = "Firma", nazwa = "Uwagi kuriera", typ = SerwerGT.sql.FlagiPolaWlasne.Typ.PoleWlasne }.Insert();
            // Choosing the entity fills the lists, and the document price starts at "Cena z
            // kolektora". "brutto" is stored as 1 and an unset flag as an empty string.
            // FlagiWlasne and opak1 go to the general options, not the entity template.
            using (var o = new Dokumenty())
            {
                Wybierz(o.podmiot, "Firma");
                Assert.Equal("Cena z kolektora", o.id_ceny_dok.SelectedItem.ToString());
                Wybierz(o.id_ceny_dok, "Cena domyślna");
                Wybierz(o.cena_dok_brutto, "brutto");
                Wybierz(o.flaga2, "Pilne");
                Wybierz(o.pole1, "Uwagi kuriera");
                Wybierz(o.id_pole_poz_dok1, "PKWiU");
                o.stanyNaMinus.Checked = false;
                o.FlagiWlasne.Checked = true;
                o.opak1.Text = "Paleta";
                Assert.True(o.Zapisz());
            }
            szablony.Load("Firma");
            Assert.Equal(20, szablony.o.id_ceny_dok);
            Assert.Equal(1, szablony.o.cena_dok_brutto);
            Assert.Equal("Pilne", szablony.o.flaga2);
            Assert.Equal("", szablony.o.flaga1);
            Assert.Equal("Uwagi kuriera", szablony.o.pole1);
            Assert.Equal((int)suOrders.PolaDodatkPozDok.PKWiU, szablony.o.id_pole_poz_dok1);
            Assert.False(szablony.o.stanyNaMinus);
            opcje.Load();
            Assert.True(opcje.o.FlagiWlasne);
            Assert.Equal("Paleta", opcje.o.opak1);
        }

        [Fact]
        public void Drugi_schemat_ma_wlasne_ustawienia()
        {
            Pomoc.NowaBaza();
            // The default scheme gets id 1, and its reader value 3 is saved before the second
            // scheme exists.
            new SerwerGT.sql.Schematy { nazwa = "Domyślny" }.Insert();
            using (var o = new Czytnik()) { o.rfid.Text = "3"; Assert.True(o.Zapisz()); }
            using (var s = new Schematy())
            {
                // The form is shown because Button.PerformClick does nothing on a control that
                // cannot be selected, and a hidden control cannot.
                s.Show();
                // Adding with an empty name only shows the message.
                s.dodaj.PerformClick();
                Assert.Equal("Wpisz nazwę schematu", s.komunikat.Text);
                s.nazwa.Text = "Magazyn";
                s.dodaj.PerformClick();
                s.lista.SelectedIndex = 1;
                s.nazwa.Text = "Magazyn 2";
                s.zmien.PerformClick();
                s.lista.SelectedIndex = 1;
                // Choosing the renamed scheme makes it current, and its list entry gets the
                // "(bieżący)" suffix.
                s.wybierz.PerformClick();
                Assert.Equal("Magazyn 2 (bieżący)", s.lista.Items[1].ToString());
            }
            var schematy = new parametryOpcje(new subiekt()).DajSchematy<System.Collections.Generic.List<orders.Schemat>>();
            Assert.Equal(new[] { "1 Domyślny", "2 Magazyn 2" }, schematy.Select(s => s.id + " " + s.nazwa));
            using (var o = new Czytnik())
            {
                // Saves now go to scheme 2, so scheme 1 keeps 3 while the current scheme reads 7.
                Assert.Equal(2, opcje.nr_szablonu);
                o.rfid.Text = "7";
                Assert.True(o.Zapisz());
            }
            opcje.Load(1);
            Assert.Equal(3, opcje.o.rfid);
            opcje.Load();
            Assert.Equal(7, opcje.o.rfid);
        }
    }
}
