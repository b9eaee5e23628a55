using System;
using System.Linq;
using System.Windows.Forms;
using Konfig;
using SerwerGT;
using Xunit;

namespace Tests
{
    public class TerminaleTests
    {
        const string Nip = "5261040827";

        static Terminale Okno()
        {
            Pomoc.NowaBaza();
            new SerwerGT.sql.Terminale().Insert("nazwa, device_id, nip, ak, blokada", "'T1', 'AB12CD', '" + Nip + "', '', 0");
            new SerwerGT.sql.Terminale().Insert("nazwa, device_id, nip, ak, blokada", "'T2', 'EF34', '" + Nip + "', '', 1");
            new SerwerGT.sql.Terminale().Insert("nazwa, device_id, nip, ak, blokada", "'T3', 'GH56', '7010011111', '', 0");
            new SerwerGT.sql.Startery { ilosc_dni = 9, data_instalacji = DateTime.Today, ostatnia_data = DateTime.Today }.InsertOrUpdate(Nip);
            var o = new Terminale();
            o.Show();
            // Selecting the third row (T3, whose NIP has no starter record) is what the key and
            // activation tests act on.
            o.lista.Items[2].Selected = true;
            return o;
        }

        [Fact]
        public void Lista_terminali_ze_stanem_licencji()
        {
            using (var o = Okno())
            {
                // Column 6 holds the licence state: T1 gets 9 days from its NIP's starter, T2 is
                // blocked, and T3 has no starter.
                Assert.Equal(new[] { "T1 Wersja testowa, pozostało dni: 9", "T2 Zablokowana", "T3 Brak licencji" },
                    o.lista.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[6].Text));
            }
        }

        [Fact]
        public void Bledny_klucz_jest_odrzucony_i_nie_zapisany()
        {
            using (var o = Okno())
            {
                o.klucz.Text = "XYZ-123";
                o.wpiszKlucz.PerformClick();
                Assert.Equal("Niepoprawny klucz aktywacyjny", o.komunikat.Text);
                Assert.Equal("", new SerwerGT.sql.Terminale().Fill().Rows[2]["ak"]);
            }
        }

        [Fact]
        public void Aktywacja_odrzucona_przez_serwer_licencji_nie_zaklada_wersji_testowej()
        {
            using (var o = Okno())
            {
                // A modal form opened by the click would block PerformClick; this timer ticks
                // inside that modal loop and closes every form except the tested window.
                var zamknij = new Timer { Interval = 200 };
                zamknij.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != o).ToList()) f.Close();
                };
                zamknij.Start();
                o.aktywuj.PerformClick();
                zamknij.Stop();
                Assert.Equal("Aktywacja wersji testowej nie powiodła się", o.komunikat.Text);
                // False means no starter row was written for T3's NIP.
                Assert.False(new SerwerGT.sql.Startery().Fill("7010011111"));
            }
        }
    }
}
