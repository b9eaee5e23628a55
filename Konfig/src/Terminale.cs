using SerwerGT;
using System;
using System.Data;
using System.Windows.Forms;

namespace Konfig
{
    /// <summary>
    /// The terminals with their licence; a trial is activated, a token or a key entered here.
    /// </summary>
    public class Terminale : form
    {
        public ListView lista = new ListView();
        public TextBox token = new TextBox();
        public TextBox klucz = new TextBox();
        public Button aktywuj = new Button { Text = "Aktywuj wersję testową" };
        public Button wpiszToken = new Button { Text = "Zamów klucz tokenem" };
        public Button wpiszKlucz = new Button { Text = "Wpisz klucz" };
        public Label komunikat = new Label();
        DataTable dt;

        public Terminale()
        {
            Text = "Terminale";
            ClientSize = new System.Drawing.Size(760, 380);
            lista.SetBounds(10, 10, 740, 240);
            lista.View = View.Details;
            lista.FullRowSelect = true;
            lista.MultiSelect = false;
            foreach (string k in new[] { "Nazwa", "Device ID", "NIP", "Wersja", "Zalogowany", "Ostatni kontakt", "Licencja" })
                lista.Columns.Add(k, k == "Licencja" ? 200 : 90);
            Controls.Add(new Label { Text = "Token", Left = 10, Top = 263, Width = 60 });
            token.SetBounds(75, 260, 250, 20);
            wpiszToken.SetBounds(335, 258, 190, 25);
            Controls.Add(new Label { Text = "Klucz", Left = 10, Top = 293, Width = 60 });
            klucz.SetBounds(75, 290, 250, 20);
            wpiszKlucz.SetBounds(335, 288, 190, 25);
            aktywuj.SetBounds(540, 258, 210, 25);
            komunikat.SetBounds(10, 325, 740, 40);
            aktywuj.Click += aktywuj_Click;
            wpiszToken.Click += wpiszToken_Click;
            wpiszKlucz.Click += wpiszKlucz_Click;
            Controls.AddRange(new Control[] { lista, token, wpiszToken, klucz, wpiszKlucz, aktywuj, komunikat });
            SetColor(this);
            Wczytaj();
        }

        /// <summary>
        /// The licence of a terminal in words.
        /// </summary>
        static string OpisLicencji(DataRow r)
        {
            string msg;
            // msg carries the days left for a trial or the end date of a yearly licence.
            var l = new SerwerGT.sql.Terminale().Licencja(r["device_id"].ToString(), r["nip"].ToString(), out msg);
            switch (l)
            {
                case SerwerGT.sql.Terminale.JakaLicencja.Czasowa: return "Wersja testowa, pozostało dni: " + msg;
                case SerwerGT.sql.Terminale.JakaLicencja.Pelna: return "Licencja";
                case SerwerGT.sql.Terminale.JakaLicencja.CzasowaSkonczona: return "Wersja testowa skończona";
                case SerwerGT.sql.Terminale.JakaLicencja.Przeterminowana: return "Licencja roczna wygasła";
                case SerwerGT.sql.Terminale.JakaLicencja.KonczySie: return "Licencja roczna do " + msg;
                case SerwerGT.sql.Terminale.JakaLicencja.NowaRoczna: return "Wymagana nowa licencja roczna";
            }
            // Any other result reads as blocked when blokada is above 0; an empty blokada counts
            // as not blocked.
            return r["blokada"] != DBNull.Value && Convert.ToInt32(r["blokada"]) > 0 ? "Zablokowana" : "Brak licencji";
        }

        void Wczytaj()
        {
            lista.Items.Clear();
            dt = new SerwerGT.sql.Terminale().Fill();
            if (dt == null) return;
            foreach (DataRow r in dt.Rows)
                lista.Items.Add(new ListViewItem(new[] { r["nazwa"].ToString(), r["device_id"].ToString(), r["nip"].ToString(), r["ver"].ToString(),
                    r["zalogowany"].ToString() == "1" ? "tak" : "nie", r["czas"].ToString(), OpisLicencji(r) }));
        }

        DataRow Wybrany()
        {
            // The list items follow dt's rows in order; MultiSelect is off, so only the first
            // index matters.
            if (lista.SelectedIndices.Count > 0) return dt.Rows[lista.SelectedIndices[0]];
            komunikat.Text = "Wybierz terminal";
            return null;
        }

        void aktywuj_Click(object sender, EventArgs e)
        {
            DataRow r = Wybrany();
            if (r == null) return;
            string nip = r["nip"].ToString();
            http h = new http();
            // The trial key is requested by NIP. On failure nothing local is changed.
            if (h.Get<http.ActiveStartKey>("GetStartActiveKey/" + nip, false) != http.GetResult.Ok)
            {
                komunikat.Text = "Aktywacja wersji testowej nie powiodła się";
                return;
            }
            SerwerGT.sql.Startery s = new SerwerGT.sql.Startery();
            // The existing starter for this NIP is loaded first, so InsertOrUpdate keeps its other
            // values.
            s.Fill(nip);
            s.ak = h.ask.response.ActiveKey;
            s.data_instalacji = h.ask.response.data_instalacji;
            s.ostatnia_data = DateTime.Today;
            int dni = (int)(DateTime.Today - s.data_instalacji).TotalDays;
            // Days left are 30 minus the days since installation, never below 0. Installed 12 days
            // ago gives 18, 40 days ago gives 0, and today or later gives 30.
            s.ilosc_dni = Math.Max(0, dni > 0 ? 30 - dni : 30);
            s.InsertOrUpdate(nip);
            komunikat.Text = "Wersja testowa aktywna";
            Wczytaj();
        }

        void wpiszToken_Click(object sender, EventArgs e)
        {
            DataRow r = Wybrany();
            if (r == null) return;
            http h = new http();
            // The path is token/nip/device_id, with the token trimmed.
            if (h.Get<http.ActiveKey>(string.Format("GetActiveKey/{0}/{1}/{2}", token.Text.Trim(), r["nip"], r["device_id"]), false) != http.GetResult.Ok)
            {
                komunikat.Text = "Nie otrzymano klucza dla tego tokena";
                return;
            }
            // The received key is stored for the terminal's pid, together with the token that got
            // it.
            new SerwerGT.sql.Terminale().ZapiszKlucz(Convert.ToInt32(r["pid"]), h.ak, token.Text.Trim());
            komunikat.Text = "Klucz zapisany";
            Wczytaj();
        }

        void wpiszKlucz_Click(object sender, EventArgs e)
        {
            DataRow r = Wybrany();
            if (r == null) return;
            license l = new license();
            string ak = klucz.Text.Trim();
            // In yearly-licence mode the key is checked by the second check.
            if (!(l.LicencjaRoczna() ? l.CheckActiveKey2(ak) : l.CheckActiveKey(ak)))
            {
                komunikat.Text = "Niepoprawny klucz aktywacyjny";
                return;
            }
            // The terminal keeps the token it already has.
            new SerwerGT.sql.Terminale().ZapiszKlucz(Convert.ToInt32(r["pid"]), ak, r["token"].ToString());
            komunikat.Text = "Klucz zapisany";
            Wczytaj();
        }
    }
}
