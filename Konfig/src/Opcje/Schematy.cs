using SerwerGT;
using System;
using System.Data;
using System.Windows.Forms;

namespace Konfig.Opcje
{
    /// <summary>
    /// Setting schemes: terminals know a scheme by its position, so a new one goes to the end.
    /// The chosen one is the scheme the other windows edit.
    /// </summary>
    public class Schematy : form
    {
        public ListBox lista = new ListBox();
        public TextBox nazwa = new TextBox();
        public Button dodaj = new Button { Text = "Dodaj" };
        public Button zmien = new Button { Text = "Zmień nazwę" };
        public Button wybierz = new Button { Text = "Wybierz" };
        public Label komunikat = new Label();
        DataTable dt;

        public Schematy()
        {
            Text = "Schematy ustawień";
            ClientSize = new System.Drawing.Size(400, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            lista.SetBounds(15, 15, 250, 200);
            nazwa.SetBounds(280, 15, 105, 20);
            dodaj.SetBounds(280, 45, 105, 25);
            zmien.SetBounds(280, 75, 105, 25);
            wybierz.SetBounds(280, 105, 105, 25);
            komunikat.SetBounds(15, 225, 370, 20);
            dodaj.Click += dodaj_Click;
            zmien.Click += zmien_Click;
            wybierz.Click += wybierz_Click;
            // The items are added in the order of dt's rows, so an index in the list is also the
            // row's index.
            lista.SelectedIndexChanged += (s, e) => { if (lista.SelectedIndex >= 0) nazwa.Text = dt.Rows[lista.SelectedIndex]["nazwa"].ToString(); };
            Controls.AddRange(new Control[] { lista, nazwa, dodaj, zmien, wybierz, komunikat });
            SetColor(this);
            Wczytaj();
        }

        void Wczytaj()
        {
            opcje.Load();
            dt = new SerwerGT.sql.Schematy().Fill();
            lista.Items.Clear();
            for (int i = 0; i < dt.Rows.Count; i++)
                lista.Items.Add(dt.Rows[i]["nazwa"] + (i + 1 == opcje.nr_szablonu ? " (bieżący)" : ""));
        }

        bool Sprawdz()
        {
            // A name made only of spaces counts as empty.
            if (nazwa.Text.Trim() != "") return true;
            komunikat.Text = "Wpisz nazwę schematu";
            return false;
        }

        void dodaj_Click(object sender, EventArgs e)
        {
            if (!Sprawdz()) return;
            new SerwerGT.sql.Schematy { nazwa = nazwa.Text.Trim() }.Insert();
            Wczytaj();
        }

        void zmien_Click(object sender, EventArgs e)
        {
            if (lista.SelectedIndex < 0 || !Sprawdz()) return;
            // A rename goes by pid, so it does not move the scheme or change its number.
            new SerwerGT.sql.Schematy { nazwa = nazwa.Text.Trim() }.Update(Convert.ToInt32(dt.Rows[lista.SelectedIndex]["pid"]));
            Wczytaj();
        }

        void wybierz_Click(object sender, EventArgs e)
        {
            if (lista.SelectedIndex < 0) return;
            // Position 0 becomes scheme number 1.
            opcje.nr_szablonu = lista.SelectedIndex + 1;
            opcje.ZapiszNrSzablonu();
            // Reloading moves the "(bieżący)" mark to the chosen scheme.
            Wczytaj();
        }
    }
}
