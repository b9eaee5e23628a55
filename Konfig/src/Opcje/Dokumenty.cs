using SerwerGT;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace Konfig.Opcje
{
    /// <summary>
    /// Documents of Subiekt, for one company.
    /// </summary>
    public class Dokumenty : Okno
    {
        public ComboBox podmiot, id_ceny_dok, cena_dok_brutto, flaga1, flaga2, flaga3, flaga4, pole1, pole2, pole3, id_pole_poz_dok1;
        public CheckBox zeruj_stany_RWPW, stanyNaMinus, zamowieniaRoznicowe, nowePozycjeKompletacja, KompletneKompletacje, FlagiWlasne;
        public TextBox opak1, opak2, opak3;
        ComboBox[] flagi, pola;

        public Dokumenty()
        {
            opcje.Load();
            podmiot = Podmiot(WczytajPodmiot);
            id_ceny_dok = Wybor("Cena na dokumencie");
            cena_dok_brutto = Wybor("Cena dokumentu");
            // The initial value true is replaced by the template once a company is loaded.
            zeruj_stany_RWPW = Znacznik("Zeruj stany RW/PW", true);
            stanyNaMinus = Znacznik("Stany na minus", true);
            flagi = new[] { flaga1 = Wybor("Flaga 1"), flaga2 = Wybor("Flaga 2"), flaga3 = Wybor("Flaga 3"), flaga4 = Wybor("Flaga 4") };
            pola = new[] { pole1 = Wybor("Pole własne 1"), pole2 = Wybor("Pole własne 2"), pole3 = Wybor("Pole własne 3") };
            id_pole_poz_dok1 = Wybor("Pole pozycji dokumentu");
            zamowieniaRoznicowe = Znacznik("Zamówienia różnicowe", opcje.o.zamowieniaRoznicowe);
            nowePozycjeKompletacja = Znacznik("Nowe pozycje w kompletacji", opcje.o.nowePozycjeKompletacja);
            KompletneKompletacje = Znacznik("Kompletne kompletacje", opcje.o.KompletneKompletacje);
            FlagiWlasne = Znacznik("Flagi własne", opcje.o.FlagiWlasne);
            opak1 = Tekst("Opakowanie 1", opcje.o.opak1);
            opak2 = Tekst("Opakowanie 2", opcje.o.opak2);
            opak3 = Tekst("Opakowanie 3", opcje.o.opak3);
            // This is set only after every combo exists, because selecting a company fires
            // WczytajPodmiot, which fills them. If the last company is not in the list, nothing is
            // selected and the combos stay empty.
            podmiot.SelectedItem = opcje.o.ostatniPodmiot;
            Zakoncz("Dokumenty");
        }

        /// <summary>
        /// Names are chosen from the company's flags or fields (by their position in the list).
        /// </summary>
        void Nazwy(ComboBox c, DataTable dt, string wybrana)
        {
            // Position 0 is the blank entry with id -1; each row gets its position as id. For rows
            // "A" and "B" the ids are -1, 1 and 2.
            List<Pozycja> lista = new List<Pozycja> { new Pozycja { id = -1, nazwa = "" } };
            foreach (DataRow r in dt.Rows)
                lista.Add(new Pozycja { id = lista.Count, nazwa = r["nazwa"].ToString() });
            // A null or empty name selects the blank entry. An unknown name yields 0, which
            // matches no id, so nothing is selected.
            Wypelnij(c, lista, lista.Where(p => p.nazwa == (wybrana ?? "")).Select(p => p.id).FirstOrDefault());
        }

        void WczytajPodmiot()
        {
            // Called only from the company's selection change, so a company is chosen.
            string p = podmiot.SelectedItem.ToString();
            List<Pozycja> ceny = new List<Pozycja>();
            foreach (DataRow r in new SerwerGT.sql.CenyDokumenty().Fill(p).Rows)
                ceny.Add(new Pozycja { id = System.Convert.ToInt32(r["id"]), nazwa = r["nazwa"].ToString() });
            // These prices get no blank entry; their ids come from the database.
            Wypelnij(id_ceny_dok, ceny, szablony.o.id_ceny_dok);
            // 0 is netto and 1 is brutto.
            Wypelnij(cena_dok_brutto, Pozycje(new Dictionary<int, string> { { 0, "netto" }, { 1, "brutto" } }), szablony.o.cena_dok_brutto);
            zeruj_stany_RWPW.Checked = szablony.o.zeruj_stany_RWPW;
            stanyNaMinus.Checked = szablony.o.stanyNaMinus;
            SerwerGT.sql.FlagiPolaWlasne fpw = new SerwerGT.sql.FlagiPolaWlasne();
            string[] f = { szablony.o.flaga1, szablony.o.flaga2, szablony.o.flaga3, szablony.o.flaga4 };
            for (int i = 0; i < flagi.Length; i++) Nazwy(flagi[i], fpw.Fill(p, SerwerGT.sql.FlagiPolaWlasne.Typ.FlagaWlasna), f[i]);
            string[] pw = { szablony.o.pole1, szablony.o.pole2, szablony.o.pole3 };
            for (int i = 0; i < pola.Length; i++) Nazwy(pola[i], fpw.Fill(p, SerwerGT.sql.FlagiPolaWlasne.Typ.PoleWlasne), pw[i]);
            // Each field's id is the numeric value of its jakie.
            Wypelnij(id_pole_poz_dok1, suOrders.polaDodatkowePozDok.Select(d => new Pozycja { id = (int)d.jakie, nazwa = d.nazwa }), szablony.o.id_pole_poz_dok1);
        }

        /// <summary>
        /// Flags and fields are stored by name rather than position, so no selection saves "".
        /// </summary>
        static string Nazwa(ComboBox c)
        {
            return c.SelectedItem == null ? "" : c.SelectedItem.ToString();
        }

        public override bool Zapisz()
        {
            // A company must be chosen first; choosing it also remembers it as the last one.
            string p = ZapiszPodmiot(podmiot);
            if (p == null) return false;
            szablony.o.id_ceny_dok = Wybrana(id_ceny_dok);
            szablony.o.cena_dok_brutto = Wybrana(cena_dok_brutto);
            szablony.o.zeruj_stany_RWPW = zeruj_stany_RWPW.Checked;
            szablony.o.stanyNaMinus = stanyNaMinus.Checked;
            szablony.o.flaga1 = Nazwa(flaga1);
            szablony.o.flaga2 = Nazwa(flaga2);
            szablony.o.flaga3 = Nazwa(flaga3);
            szablony.o.flaga4 = Nazwa(flaga4);
            szablony.o.pole1 = Nazwa(pole1);
            szablony.o.pole2 = Nazwa(pole2);
            szablony.o.pole3 = Nazwa(pole3);
            szablony.o.id_pole_poz_dok1 = Wybrana(id_pole_poz_dok1);
            // Each template option is saved on its own, for company p.
            szablony.Save(new { szablony.o.id_ceny_dok }, p);
            szablony.Save(new { szablony.o.cena_dok_brutto }, p);
            szablony.Save(new { szablony.o.zeruj_stany_RWPW }, p);
            szablony.Save(new { szablony.o.stanyNaMinus }, p);
            szablony.Save(new { szablony.o.flaga1 }, p);
            szablony.Save(new { szablony.o.flaga2 }, p);
            szablony.Save(new { szablony.o.flaga3 }, p);
            szablony.Save(new { szablony.o.flaga4 }, p);
            szablony.Save(new { szablony.o.pole1 }, p);
            szablony.Save(new { szablony.o.pole2 }, p);
            szablony.Save(new { szablony.o.pole3 }, p);
            szablony.Save(new { szablony.o.id_pole_poz_dok1 }, p);
            // These options are not part of the company template, so they are saved without a
            // company.
            opcje.o.zamowieniaRoznicowe = zamowieniaRoznicowe.Checked;
            opcje.o.nowePozycjeKompletacja = nowePozycjeKompletacja.Checked;
            opcje.o.KompletneKompletacje = KompletneKompletacje.Checked;
            opcje.o.FlagiWlasne = FlagiWlasne.Checked;
            opcje.o.opak1 = opak1.Text;
            opcje.o.opak2 = opak2.Text;
            opcje.o.opak3 = opak3.Text;
            opcje.Save(new { opcje.o.zamowieniaRoznicowe });
            opcje.Save(new { opcje.o.nowePozycjeKompletacja });
            opcje.Save(new { opcje.o.KompletneKompletacje });
            opcje.Save(new { opcje.o.FlagiWlasne });
            opcje.Save(new { opcje.o.opak1 });
            opcje.Save(new { opcje.o.opak2 });
            opcje.Save(new { opcje.o.opak3 });
            return true;
        }
    }
}
