// Stand-in for the COM objects of the optima ERP (CDNBase, CDNHeal, CDNHeal2, CDNTwrb1, CDNHlmn),
// available only on Windows with that ERP installed. A small working replacement: each object is
// a row of a table of the company's SQLite database (schema: optima.sql), each collection the rows
// of one table; AdoSession.Save writes what was added, changed or deleted since the last save.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace CDNBase
{
    public interface IPodmiot { int ID { get; } }

    public interface ICollection : IEnumerable
    {
        object this[object klucz] { get; }
        object AddNew(object o = null);
        int Count { get; }
        void Delete(object klucz);
    }

    public class AdoSession
    {
        public ADODB.Connection Connection;
        internal List<Wiersz> zmiany = new List<Wiersz>();

        public AdoSession(ADODB.Connection connection)
        {
            Connection = connection;
        }

        public object CreateObject(string nazwa, object o = null)
        {
            switch (nazwa)
            {
                case "CDN.Kontrahenci": return new CDNHeal.Kontrahenci(this);
                case "CDN.Towary": return new CDNTwrb1.Towary(this);
                case "CDN.DokumentyHaMag": return new CDNHlmn.DokumentyHaMag(this);
                case "CDN.PodArkuszInwNagColl": return new CDNHlmn.PodArkuszInwNagColl(this);
                case "CDN.CfgCeny": return new CDNHeal2.CfgCeny(this);
            }
            throw new ArgumentException("Nieznany obiekt: " + nazwa);
        }

        public void Save()
        {
            foreach (var w in zmiany) w.Zapisz();
            zmiany.Clear();
        }

        internal DataTable Wczytaj(string sql)
        {
            var dt = new DataTable();
            new SQLiteDataAdapter(sql, Connection.Polaczenie).Fill(dt);
            return dt;
        }
    }

    /// <summary>
    /// One row of a table; the first column is its id.
    /// </summary>
    public class Wiersz
    {
        internal AdoSession sesja;
        internal DataRow wiersz;
        internal string tabela;
        internal Wiersz rodzic;
        internal string kolumnaRodzica;
        internal bool usun;

        internal void Init(AdoSession sesja, string tabela, DataRow wiersz)
        {
            this.sesja = sesja;
            this.tabela = tabela;
            this.wiersz = wiersz;
        }

        internal virtual void Nowy() { }

        protected object Daj(string kolumna)
        {
            object v = wiersz[kolumna];
            return v == DBNull.Value ? null : v;
        }

        /// <summary>
        /// A text property set to null stores an empty text, as the ERP's objects do (a null BSTR is "").
        /// </summary>
        protected internal void Ustaw(string kolumna, object v)
        {
            wiersz[kolumna] = v ?? (wiersz.Table.Columns[kolumna].DataType == typeof(string) ? (object)"" : DBNull.Value);
            if (!sesja.zmiany.Contains(this)) sesja.zmiany.Add(this);
        }

        public int ID { get { return Convert.ToInt32(Daj(wiersz.Table.Columns[0].ColumnName) ?? 0); } }

        internal void Zapisz()
        {
            var cmd = new SQLiteCommand(sesja.Connection.Polaczenie);
            string klucz = wiersz.Table.Columns[0].ColumnName;
            if (usun)
            {
                if (ID == 0) return;
                cmd.CommandText = string.Format("DELETE FROM {0} WHERE {1} = @id", tabela, klucz);
                cmd.Parameters.AddWithValue("@id", ID);
                cmd.ExecuteNonQuery();
                return;
            }
            if (rodzic != null) wiersz[kolumnaRodzica] = rodzic.ID;
            if (wiersz.Table.Columns.Contains("Twr_Ts_Mod")) wiersz["Twr_Ts_Mod"] = DateTime.Now;
            var kolumny = wiersz.Table.Columns.Cast<DataColumn>().Skip(1).ToList();
            for (int i = 0; i < kolumny.Count; i++)
                cmd.Parameters.AddWithValue("@p" + i, wiersz[kolumny[i]]);
            if (ID == 0)
            {
                cmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tabela,
                    string.Join(",", kolumny.Select(k => k.ColumnName)), string.Join(",", kolumny.Select((k, i) => "@p" + i)));
                cmd.ExecuteNonQuery();
                wiersz[0] = (int)sesja.Connection.Polaczenie.LastInsertRowId;
            }
            else
            {
                cmd.CommandText = string.Format("UPDATE {0} SET {1} WHERE {2} = @id", tabela,
                    string.Join(",", kolumny.Select((k, i) => k.ColumnName + " = @p" + i)), klucz);
                cmd.Parameters.AddWithValue("@id", ID);
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// The rows of one table, of one parent row where the collection belongs to one; the indexer
    /// takes a SQL condition such as "Twr_TwrId=5", or a position.
    /// </summary>
    public class Kolekcja<T> : ICollection where T : Wiersz, new()
    {
        AdoSession sesja;
        string tabela;
        Wiersz rodzic;
        string kolumnaRodzica;
        DataTable wiersze;
        List<T> elementy = new List<T>();

        internal Kolekcja(AdoSession sesja, string tabela, Wiersz rodzic = null, string kolumnaRodzica = null)
        {
            this.sesja = sesja;
            this.tabela = tabela;
            this.rodzic = rodzic;
            this.kolumnaRodzica = kolumnaRodzica;
            wiersze = sesja.Wczytaj(string.Format("SELECT * FROM {0} WHERE {1}", tabela, rodzic == null ? "1=1" : kolumnaRodzica + " = " + rodzic.ID));
            foreach (DataRow r in wiersze.Rows) elementy.Add(Nowy(r));
        }

        T Nowy(DataRow r)
        {
            var t = new T();
            t.Init(sesja, tabela, r);
            t.rodzic = rodzic;
            t.kolumnaRodzica = kolumnaRodzica;
            return t;
        }

        IEnumerable<T> Aktualne { get { return elementy.Where(e => !e.usun); } }

        public object this[object klucz]
        {
            get
            {
                if (klucz is int) return Aktualne.ElementAt((int)klucz);
                var r = wiersze.Select(klucz.ToString()).FirstOrDefault(w => Aktualne.Any(e => e.wiersz == w));
                if (r == null) throw new ArgumentException("Brak obiektu: " + klucz);
                return elementy.First(e => e.wiersz == r);
            }
        }

        public object AddNew(object o = null)
        {
            var r = wiersze.NewRow();
            wiersze.Rows.Add(r);
            var t = Nowy(r);
            elementy.Add(t);
            sesja.zmiany.Add(t);
            t.Nowy();
            return t;
        }

        public int Count { get { return Aktualne.Count(); } }

        public void Delete(object klucz)
        {
            var t = (T)this[klucz];
            t.usun = true;
            if (!sesja.zmiany.Contains(t)) sesja.zmiany.Add(t);
        }

        public IEnumerator GetEnumerator() { return Aktualne.GetEnumerator(); }
    }
}

namespace CDNHeal
{
    public class Adres
    {
        internal KontrahentClass k;
        public string Miasto { get { return k.Tekst("Knt_Miasto"); } set { k.UstawTekst("Knt_Miasto", value); } }
        public string KodPocztowy { get { return k.Tekst("Knt_KodPocztowy"); } set { k.UstawTekst("Knt_KodPocztowy", value); } }
        public string Ulica { get { return k.Tekst("Knt_Ulica"); } set { k.UstawTekst("Knt_Ulica", value); } }
    }

    public interface IKontrahent : CDNBase.IPodmiot
    {
        string Akronim { get; set; }
        string Nazwa1 { get; set; }
        string NipE { get; set; }
        Adres Adres { get; }
        int Rodzaj_Dostawca { get; set; }
        int Rodzaj_Odbiorca { get; set; }
    }

    public class KontrahentClass : CDNBase.Wiersz, IKontrahent
    {
        internal string Tekst(string k) { return (string)Daj(k); }
        internal void UstawTekst(string k, string v) { Ustaw(k, v); }
        public string Akronim { get { return Tekst("Knt_Kod"); } set { Ustaw("Knt_Kod", value); } }
        public string Nazwa1 { get { return Tekst("Knt_Nazwa1"); } set { Ustaw("Knt_Nazwa1", value); } }
        public string NipE { get { return Tekst("Knt_NipE"); } set { Ustaw("Knt_NipE", value); } }
        public Adres Adres { get { return new Adres { k = this }; } }
        public int Rodzaj_Dostawca { get { return Convert.ToInt32(Daj("Knt_Rodzaj_Dostawca")); } set { Ustaw("Knt_Rodzaj_Dostawca", value); } }
        public int Rodzaj_Odbiorca { get { return Convert.ToInt32(Daj("Knt_Rodzaj_Odbiorca")); } set { Ustaw("Knt_Rodzaj_Odbiorca", value); } }
    }

    public class Kontrahenci : CDNBase.Kolekcja<KontrahentClass>
    {
        internal Kontrahenci(CDNBase.AdoSession s) : base(s, "CDN.Kontrahenci") { }
    }
}

namespace CDNHeal2
{
    public class CfgCena : CDNBase.Wiersz
    {
        public string Nazwa { get { return (string)Daj("DfC_Nazwa"); } }
        public int Nieaktywna { get { return Convert.ToInt32(Daj("DfC_Nieaktywna")); } }
    }

    public class CfgCeny : CDNBase.Kolekcja<CfgCena>
    {
        internal CfgCeny(CDNBase.AdoSession s) : base(s, "CDN.DefCeny") { }
    }
}

namespace CDNTwrb1
{
    public class TwrEAN : CDNBase.Wiersz
    {
        public string EAN { get { return (string)Daj("TwE_EAN"); } set { Ustaw("TwE_EAN", value); } }
        public string JM { get { return (string)Daj("TwE_JM"); } set { Ustaw("TwE_JM", value); } }
    }

    public class Cena : CDNBase.Wiersz
    {
        public decimal Wartosc { get { return Convert.ToDecimal(Daj("TwC_Wartosc")); } set { Ustaw("TwC_Wartosc", value); } }
    }

    public class TwrJMZ : CDNBase.Wiersz
    {
        public string JM { get { return (string)Daj("TwJZ_JM"); } set { Ustaw("TwJZ_JM", value); } }
        public decimal JMPrzelicznikL { get { return Convert.ToDecimal(Daj("TwJZ_JMPrzelicznikL")); } set { Ustaw("TwJZ_JMPrzelicznikL", value); } }
        public decimal JMPrzelicznikM { get { return Convert.ToDecimal(Daj("TwJZ_JMPrzelicznikM")); } set { Ustaw("TwJZ_JMPrzelicznikM", value); } }
    }

    public interface ITowar
    {
        string Kod { get; set; }
        string EAN { get; set; }
        string Nazwa { get; set; }
        int TwGGIDNumer { get; set; }
        string JM { get; set; }
        string JMZ { get; set; }
        int Typ { get; set; }
        decimal Stawka { get; set; }
        decimal StawkaZak { get; set; }
        int Flaga { get; set; }
        int FlagaZak { get; set; }
        string ProducentKod { get; set; }
        string KodDostawcy { get; set; }
        string NumerKat { get; set; }
        string Opis { get; set; }
        string SWW { get; set; }
        CDNBase.ICollection KodyKreskowe { get; }
        CDNBase.ICollection Ceny { get; }
        CDNBase.ICollection JednostkiMiary { get; }
    }

    public class Towar : CDNBase.Wiersz, ITowar
    {
        CDNBase.ICollection kody, ceny, jednostki;

        /// <summary>
        /// A new product gets a price row for each price of the configuration.
        /// </summary>
        internal override void Nowy()
        {
            foreach (DataRow r in sesja.Wczytaj("SELECT DfC_DfCId FROM CDN.DefCeny").Rows)
                ((Cena)Ceny.AddNew()).Ustaw("TwC_TwCNumer", r[0]);
        }

        public string Kod { get { return (string)Daj("Twr_Kod"); } set { Ustaw("Twr_Kod", value); } }
        public string EAN { get { return (string)Daj("Twr_EAN"); } set { Ustaw("Twr_EAN", value); } }
        public string Nazwa { get { return (string)Daj("Twr_Nazwa"); } set { Ustaw("Twr_Nazwa", value); } }
        public int TwGGIDNumer { get { return Convert.ToInt32(Daj("Twr_TwGGIDNumer")); } set { Ustaw("Twr_TwGGIDNumer", value); } }
        public string JM { get { return (string)Daj("Twr_JM"); } set { Ustaw("Twr_JM", value); } }
        public string JMZ { get { return (string)Daj("Twr_JMZ"); } set { Ustaw("Twr_JMZ", value); } }
        public int Typ { get { return Convert.ToInt32(Daj("Twr_Typ")); } set { Ustaw("Twr_Typ", value); } }
        public decimal Stawka { get { return Convert.ToDecimal(Daj("Twr_Stawka")); } set { Ustaw("Twr_Stawka", value); } }
        public decimal StawkaZak { get { return Convert.ToDecimal(Daj("Twr_StawkaZak")); } set { Ustaw("Twr_StawkaZak", value); } }
        public int Flaga { get { return Convert.ToInt32(Daj("Twr_Flaga")); } set { Ustaw("Twr_Flaga", value); } }
        public int FlagaZak { get { return Convert.ToInt32(Daj("Twr_FlagaZak")); } set { Ustaw("Twr_FlagaZak", value); } }
        public string ProducentKod { get { return (string)Daj("Twr_PrdId"); } set { Ustaw("Twr_PrdId", value); } }
        public string KodDostawcy { get { return (string)Daj("Twr_KodDostawcy"); } set { Ustaw("Twr_KodDostawcy", value); } }
        public string NumerKat { get { return (string)Daj("Twr_NumerKat"); } set { Ustaw("Twr_NumerKat", value); } }
        public string Opis { get { return (string)Daj("Twr_Opis"); } set { Ustaw("Twr_Opis", value); } }
        public string SWW { get { return (string)Daj("Twr_SWW"); } set { Ustaw("Twr_SWW", value); } }
        public CDNBase.ICollection KodyKreskowe { get { return kody ?? (kody = new CDNBase.Kolekcja<TwrEAN>(sesja, "CDN.TwrEan", this, "TwE_TwrID")); } }
        public CDNBase.ICollection Ceny { get { return ceny ?? (ceny = new CDNBase.Kolekcja<Cena>(sesja, "CDN.TwrCeny", this, "TwC_TwrId")); } }
        public CDNBase.ICollection JednostkiMiary { get { return jednostki ?? (jednostki = new CDNBase.Kolekcja<TwrJMZ>(sesja, "CDN.TwrJMZ", this, "TwJZ_TwrID")); } }
    }

    public class Towary : CDNBase.Kolekcja<Towar>
    {
        internal Towary(CDNBase.AdoSession s) : base(s, "CDN.Towary") { }
    }
}

namespace CDNHlmn
{
    public class ElementHaMag : CDNBase.Wiersz
    {
        /// <summary>
        /// The product's name, unit and VAT rate are taken into the line with the product.
        /// </summary>
        public int TowarID
        {
            get { return Convert.ToInt32(Daj("TrE_TwrId")); }
            set
            {
                var t = sesja.Wczytaj("SELECT Twr_Nazwa, Twr_JM, Twr_Stawka, Twr_Flaga FROM CDN.Towary WHERE Twr_TwrId = " + value);
                if (t.Rows.Count == 0) throw new ArgumentException("Brak towaru: " + value);
                Ustaw("TrE_TwrId", value);
                Ustaw("TrE_TwrNazwa", t.Rows[0][0]);
                Ustaw("TrE_JM", t.Rows[0][1]);
                Ustaw("TrE_Stawka", t.Rows[0][2]);
                Ustaw("TrE_Flaga", t.Rows[0][3]);
            }
        }
        public string TowarNazwa { get { return (string)Daj("TrE_TwrNazwa"); } }
        public string StawkaVAT
        {
            get { return Convert.ToInt32(Daj("TrE_Flaga")) == 1 ? "ZW" : Convert.ToDecimal(Daj("TrE_Stawka")).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " %"; }
        }
        public double Ilosc { get { return Convert.ToDouble(Daj("TrE_Ilosc")); } set { Ustaw("TrE_Ilosc", value); } }
        public double IloscJM { get { return Convert.ToDouble(Daj("TrE_IloscJM")); } set { Ustaw("TrE_IloscJM", value); } }
        public string JM { get { return (string)Daj("TrE_JM"); } set { Ustaw("TrE_JM", value); } }
        public decimal Cena0 { get { return Convert.ToDecimal(Daj("TrE_Cena0")); } set { Ustaw("TrE_Cena0", value); } }
        public decimal CenaT { get { return Convert.ToDecimal(Daj("TrE_CenaT")); } set { Ustaw("TrE_CenaT", value); } }
    }

    public class DokumentHaMag : CDNBase.Wiersz
    {
        CDNBase.ICollection elementy;

        /// <summary>
        /// A new document takes the next number of its type.
        /// </summary>
        internal override void Nowy()
        {
            Ustaw("TrN_NumerNr", Convert.ToInt32(sesja.Wczytaj("SELECT COUNT(*) FROM CDN.TraNag").Rows[0][0]) + 1);
        }

        public int Rodzaj { get { return Convert.ToInt32(Daj("TrN_Rodzaj")); } set { Ustaw("TrN_Rodzaj", value); } }
        public int TypDokumentu
        {
            get { return Convert.ToInt32(Daj("TrN_TypDokumentu")); }
            set { Ustaw("TrN_TypDokumentu", value); Ustaw("TrN_NumerPelny", string.Format("{0}/{1}", value, Daj("TrN_NumerNr"))); }
        }
        public DateTime DataDok { get { return Convert.ToDateTime(Daj("TrN_DataDok")); } set { Ustaw("TrN_DataDok", value.Date); } }
        public DateTime DataWys { get { return Convert.ToDateTime(Daj("TrN_DataWys")); } set { Ustaw("TrN_DataWys", value.Date); } }
        public string Opis { get { return (string)Daj("TrN_Opis"); } set { Ustaw("TrN_Opis", value); } }
        public string Uwagi { get { return Opis; } set { Opis = value; } }
        public string NumerPelny { get { return (string)Daj("TrN_NumerPelny"); } }
        public int MagazynZrodlowyID { get { return Convert.ToInt32(Daj("Trn_MagZrdId")); } set { Ustaw("Trn_MagZrdId", value); } }
        public int MagazynDocelowyID { get { return Convert.ToInt32(Daj("Trn_MagDocId")); } set { Ustaw("Trn_MagDocId", value); } }
        public CDNBase.IPodmiot Podmiot { set { Ustaw("TrN_OdbId", value.ID); } }
        public CDNBase.IPodmiot Odbiorca { get { return (CDNBase.IPodmiot)new CDNHeal.Kontrahenci(sesja)["Knt_KntId = " + Convert.ToInt32(Daj("TrN_OdbId"))]; } }
        public CDNBase.ICollection Elementy { get { return elementy ?? (elementy = new CDNBase.Kolekcja<ElementHaMag>(sesja, "CDN.TraElem", this, "TrE_TrNId")); } }
    }

    public class DokumentyHaMag : CDNBase.Kolekcja<DokumentHaMag>
    {
        internal DokumentyHaMag(CDNBase.AdoSession s) : base(s, "CDN.TraNag") { }
    }

    public class PodArkuszInwElem : CDNBase.Wiersz
    {
        public CDNTwrb1.Towar Towar { set { } }
        public int TwrId { get { return Convert.ToInt32(Daj("PAE_TwrId")); } set { Ustaw("PAE_TwrId", value); } }
        public string TwrEAN { get { return (string)Daj("PAE_TwrEAN"); } set { Ustaw("PAE_TwrEAN", value); } }
        public string TwrKod { get { return (string)Daj("PAE_TwrKod"); } set { Ustaw("PAE_TwrKod", value); } }
        public string TwrNazwa { get { return (string)Daj("PAE_TwrNazwa"); } set { Ustaw("PAE_TwrNazwa", value); } }
        public double Ilosc { get { return Convert.ToDouble(Daj("PAE_Ilosc")); } set { Ustaw("PAE_Ilosc", value); } }
        public string JM { get { return (string)Daj("PAE_JM"); } set { Ustaw("PAE_JM", value); } }
        public int Lp { get { return Convert.ToInt32(Daj("PAE_Lp")); } set { Ustaw("PAE_Lp", value); } }
    }

    public class PodArkuszInwNag : CDNBase.Wiersz
    {
        CDNBase.ICollection elementy;
        public string Opis { get { return (string)Daj("PAN_Opis"); } set { Ustaw("PAN_Opis", value); } }
        public int TrNId { get { return Convert.ToInt32(Daj("PAN_TrNId")); } set { Ustaw("PAN_TrNId", value); } }
        public CDNBase.ICollection PodArkElementy { get { return elementy ?? (elementy = new CDNBase.Kolekcja<PodArkuszInwElem>(sesja, "CDN.PodArkuszInwElem", this, "PAE_PANId")); } }
    }

    public class PodArkuszInwNagColl : CDNBase.Kolekcja<PodArkuszInwNag>
    {
        internal PodArkuszInwNagColl(CDNBase.AdoSession s) : base(s, "CDN.PodArkuszInwNag") { }
    }
}
