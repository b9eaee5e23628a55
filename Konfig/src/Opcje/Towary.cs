using SerwerGT;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Konfig.Opcje
{
    /// <summary>
    /// The prices and fields of goods sent to terminals, for one company.
    /// </summary>
    public class Towary : Okno
    {
        public ComboBox podmiot, id_cena1, id_cena2, id_cena3, id_pole1, id_pole2, id_pole3, id_pole4;
        public CheckBox kod_dostawcy;
        public TextBox domyslnaNazwa;

        public Towary()
        {
            opcje.Load();
            podmiot = Podmiot(WczytajPodmiot);
            id_cena1 = Wybor("Cena 1");
            id_cena2 = Wybor("Cena 2");
            id_cena3 = Wybor("Cena 3");
            id_pole1 = Wybor("Pole 1");
            id_pole2 = Wybor("Pole 2");
            id_pole3 = Wybor("Pole 3");
            id_pole4 = Wybor("Pole 4");
            kod_dostawcy = Znacznik("Kod dostawcy", opcje.o.kod_dostawcy);
            domyslnaNazwa = Tekst("Domyślna nazwa", opcje.o.domyslnaNazwa);
            // This is set only after every combo exists, because selecting a company fires
            // WczytajPodmiot, which fills them.
            podmiot.SelectedItem = opcje.o.ostatniPodmiot;
            Zakoncz("Towary");
        }

        /// <summary>
        /// The template of the chosen company, with its prices to choose from.
        /// </summary>
        void WczytajPodmiot()
        {
            string p = podmiot.SelectedItem.ToString();
            // The blank entry (id -1) lets a price be left unset. A database row whose id is also
            // -1 is skipped so that the blank is not duplicated.
            List<Pozycja> ceny = new List<Pozycja> { new Pozycja { id = -1, nazwa = "" } };
            foreach (DataRow r in new SerwerGT.sql.Ceny().Fill(p).Rows)
                if (System.Convert.ToInt32(r["id"]) != -1)
                    ceny.Add(new Pozycja { id = System.Convert.ToInt32(r["id"]), nazwa = r["nazwa"].ToString() });
            Wypelnij(id_cena1, ceny, szablony.o.id_cena1);
            Wypelnij(id_cena2, ceny, szablony.o.id_cena2);
            Wypelnij(id_cena3, ceny, szablony.o.id_cena3);
            // The field list depends on the ERP. It is built once and shared by the four combos.
            IEnumerable<Pozycja> pola = Pozycje(Program.jakiGM == SerwerGT.Program.JakiGM.Optima ? opOrders.polaDodatkowe : suOrders.polaDodatkowe).ToList();
            Wypelnij(id_pole1, pola, szablony.o.id_pole1);
            Wypelnij(id_pole2, pola, szablony.o.id_pole2);
            Wypelnij(id_pole3, pola, szablony.o.id_pole3);
            Wypelnij(id_pole4, pola, szablony.o.id_pole4);
        }

        /// <summary>
        /// The two options of the scheme are saved without a company; its prices and fields need one.
        /// </summary>
        public override bool Zapisz()
        {
            // These are saved before the company check, so they are kept even when no company is
            // chosen.
            opcje.o.kod_dostawcy = kod_dostawcy.Checked;
            opcje.o.domyslnaNazwa = domyslnaNazwa.Text;
            opcje.Save(new { opcje.o.kod_dostawcy });
            opcje.Save(new { opcje.o.domyslnaNazwa });
            string p = ZapiszPodmiot(podmiot);
            if (p == null) return false;
            // No selection stores -1, the same as the blank entry.
            szablony.o.id_cena1 = Wybrana(id_cena1);
            szablony.o.id_cena2 = Wybrana(id_cena2);
            szablony.o.id_cena3 = Wybrana(id_cena3);
            szablony.o.id_pole1 = Wybrana(id_pole1);
            szablony.o.id_pole2 = Wybrana(id_pole2);
            szablony.o.id_pole3 = Wybrana(id_pole3);
            szablony.o.id_pole4 = Wybrana(id_pole4);
            szablony.Save(new { szablony.o.id_cena1 }, p);
            szablony.Save(new { szablony.o.id_cena2 }, p);
            szablony.Save(new { szablony.o.id_cena3 }, p);
            szablony.Save(new { szablony.o.id_pole1 }, p);
            szablony.Save(new { szablony.o.id_pole2 }, p);
            szablony.Save(new { szablony.o.id_pole3 }, p);
            szablony.Save(new { szablony.o.id_pole4 }, p);
            return true;
        }
    }
}
