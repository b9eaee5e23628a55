using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SerwerGT;
using System.Windows.Forms;

namespace Konfig.Opcje
{
    /// <summary>
    /// A settings window: fields one under another, a message line and the button Zapisz.
    /// </summary>
    public class Okno : form
    {
        /// <summary>
        /// A combo entry: ToString gives the shown name, and id is the value that gets saved.
        /// </summary>
        public class Pozycja
        {
            public int id;
            public string nazwa;
            public override string ToString() { return nazwa; }
        }

        /// <summary>
        /// The top of the next row. Each field adds 28, so with three fields y ends at 99 and
        /// Zakoncz makes the window 139 high.
        /// </summary>
        int y = 15;
        public Label komunikat = new Label();
        public Button zapisz = new Button();

        protected T Pole<T>(string etykieta, T c) where T : Control
        {
            // The label sits 3 pixels lower so that it lines up with the control's text.
            Controls.Add(new Label { Text = etykieta, Left = 15, Top = y + 3, Width = 200 });
            c.Left = 220;
            c.Top = y;
            c.Width = 200;
            Controls.Add(c);
            y += 28;
            return c;
        }

        protected CheckBox Znacznik(string tekst, bool wartosc)
        {
            CheckBox c = new CheckBox { Text = tekst, Checked = wartosc, Left = 15, Top = y, Width = 400 };
            Controls.Add(c);
            y += 28;
            return c;
        }

        protected myTextBox Liczba(string etykieta, decimal wartosc, int poPrzecinku = 0)
        {
            // Commas are allowed only when poPrzecinku > 0. Name holds the label so that Sprawdz
            // can name the field.
            myTextBox t = Pole(etykieta, new myTextBox { myOnlyDigit = true, myCommaAllowed = poPrzecinku > 0, myAfterComma = poPrzecinku, Name = etykieta });
            // Without decimal places the value is cast to int, which drops the fraction.
            if (poPrzecinku > 0) t.Set(wartosc); else t.Set((int)wartosc);
            return t;
        }

        protected TextBox Tekst(string etykieta, string wartosc)
        {
            return Pole(etykieta, new TextBox { Text = wartosc });
        }

        protected ComboBox Wybor(string etykieta)
        {
            return Pole(etykieta, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
        }

        protected ComboBox Lista(string etykieta, IEnumerable<Pozycja> pozycje, int wybrana)
        {
            ComboBox c = Wybor(etykieta);
            Wypelnij(c, pozycje, wybrana);
            return c;
        }

        protected void Wypelnij(ComboBox c, IEnumerable<Pozycja> pozycje, int wybrana)
        {
            // Clearing first lets the combo be refilled when the company changes and resets the
            // selection. If no id matches, nothing stays selected.
            c.Items.Clear();
            foreach (Pozycja p in pozycje)
            {
                c.Items.Add(p);
                if (p.id == wybrana) c.SelectedItem = p;
            }
        }

        protected static IEnumerable<Pozycja> Pozycje(IDictionary<int, string> slownik)
        {
            return slownik.Select(p => new Pozycja { id = p.Key, nazwa = p.Value });
        }

        protected static int Wybrana(ComboBox c)
        {
            // -1 means nothing chosen, the same id as a blank entry.
            return c.SelectedItem == null ? -1 : ((Pozycja)c.SelectedItem).id;
        }

        /// <summary>
        /// A company of those the local database knows; choosing one loads its template.
        /// </summary>
        protected ComboBox Podmiot(Action wczytaj)
        {
            ComboBox c = Wybor("Podmiot");
            foreach (DataRow r in new SerwerGT.sql.Ceny().Podmioty().Rows)
                c.Items.Add(r["podmiot"].ToString());
            // The company's template is loaded before wczytaj reads from it.
            c.SelectedIndexChanged += (s, e) => { szablony.Load(c.SelectedItem.ToString()); wczytaj(); };
            return c;
        }

        /// <summary>
        /// The chosen company, remembered as the last one; null when none is chosen.
        /// </summary>
        protected string ZapiszPodmiot(ComboBox c)
        {
            if (c.SelectedItem == null)
            {
                komunikat.Text = "Wybierz podmiot";
                return null;
            }
            opcje.o.ostatniPodmiot = c.SelectedItem.ToString();
            opcje.Save(new { opcje.o.ostatniPodmiot });
            return opcje.o.ostatniPodmiot;
        }

        /// <summary>
        /// A number field must hold a number.
        /// </summary>
        protected bool Sprawdz(params myTextBox[] pola)
        {
            foreach (myTextBox t in pola)
            {
                decimal d;
                // An empty field fails. The check stops at the first bad field and focuses it.
                if (!decimal.TryParse(t.Text, out d))
                {
                    komunikat.Text = "Wpisz liczbę w polu: " + t.Name;
                    t.Focus();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Saves the window's options; false when a field is wrong.
        /// </summary>
        public virtual bool Zapisz() { return true; }

        protected void Zakoncz(string tytul)
        {
            Text = tytul;
            // The message and the button go below the last row.
            komunikat.SetBounds(15, y + 5, 280, 20);
            zapisz.SetBounds(330, y, 90, 25);
            zapisz.Text = "Zapisz";
            // "Zapisano" is shown only on success; on false, Zapisz's own message stays.
            zapisz.Click += (s, e) => { if (Zapisz()) komunikat.Text = "Zapisano"; };
            Controls.Add(komunikat);
            Controls.Add(zapisz);
            ClientSize = new System.Drawing.Size(440, y + 40);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            SetColor(this);
        }
    }
}
