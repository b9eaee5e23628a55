/*
 * Implements the inherited operations against the static optimaStatic session. Login and logout
 * are delegated to that session, and Login also stores the login data that later calls use for
 * logging and for podmiot. Lists are read with SQL over the session's ADODB connection, through
 * towary.DajSlownik or the opTowary and opDokument helpers. Writes go through the session's CDN
 * objects. Every generic result is a List or a NazwyCenPol converted with Convert.ChangeType. T
 * must be exactly that type, or the conversion throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ADODB;
using CDNBase;
using System.Data.OleDb;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using CDNTwrb1;
using CDNHeal2;
using CDNHeal;
using static SerwerGT.orders;
using static SerwerGT.threadServer;


namespace SerwerGT
{
    public class optima:GM
    {
        /// <summary>
        /// Holds the digits of the NIP after the first successful GetNIP; an empty result is not
        /// stored, so the query runs again next time.
        /// </summary>
        string nip = null;

        public override Err Login(Login login)
        {
            // Stored before delegating, and kept even if the login fails.
            this.login = login;
            return optimaStatic.Login(login);
        }

        public override void Logout()
        {
            optimaStatic.Logout();
        }

        /// <summary>
        /// Lists the active databases by connecting straight to CDN_KNF_Konfiguracja with the
        /// network settings, not through the session.
        /// </summary>
        public override T WyslijPodmioty<T>()
        {
            System.Data.DataTable table = new System.Data.DataTable();
            List<Podmiot> podmioty = new List<Podmiot>();
            try
            {
                var builder = new SqlConnectionStringBuilder();
                builder.DataSource = opcje.o.serwerSQL;
                builder.UserID = opcje.o.userSQL;
                builder.Password = opcje.o.hasloSQL;
                builder.InitialCatalog = "CDN_KNF_Konfiguracja";
                // When this is true, SqlClient ignores UserID and Password.
                builder.IntegratedSecurity = opcje.o.autentykacja;

                using (SqlConnection con = new SqlConnection(builder.ConnectionString))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand("SELECT Baz_Nazwa FROM CDN.Bazy WHERE Baz_Nieaktywna=0", con))
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter(cmd))
                        {
                            adp.Fill(table);
                        }

                    }

                    con.Close(); 
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged: table stays empty and an empty list is returned.
                Program.WriteLogGT(login.nazwa_terminala, String.Format("Błąd logowania do MSSQL server: {0}, user: {1}, auten: {2}", opcje.o.serwerSQL, opcje.o.userSQL, opcje.o.autentykacja), ex.Message);
                
            }


            foreach (DataRow row in table.Rows)
                podmioty.Add(new Podmiot
                {
                    nazwa = row["Baz_Nazwa"].ToString()
                });

            // The list is not IConvertible, so Convert.ChangeType returns it only when T is
            // exactly List<Podmiot>.
            return (T)Convert.ChangeType(podmioty, typeof(T));
        }

        public override string GetNIP()
        {
            if (!String.IsNullOrEmpty(nip))
                return nip;

            ADODB.Recordset rs = new ADODB.RecordsetClass();
            // Reads the stamp marked current; only its first row is used.
            string sql = "SELECT * FROM CDN.Pieczatki WHERE PC_Aktualna=1";
            rs.Open(sql, optimaStatic.Sesja.Connection, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, 1);

            OleDbDataAdapter adp = new OleDbDataAdapter();

            DataTable tbl = new DataTable();

            // OleDbDataAdapter copies the rows of the ADODB recordset into tbl.
            adp.Fill(tbl, rs);

            rs.Close();
            
            // A missing row or an empty PC_NipE is logged and yields "" without caching.
            if (tbl.Rows.Count == 0 || tbl.Rows[0]["PC_NipE"].ToString() == "")
            {
                Program.WriteLogGT(login.nazwa_terminala, "Brak nipu w Optimie", null);
                return "";
            }
            nip = tbl.Rows[0]["PC_NipE"].ToString();
            // Keeps only digits; for example "PL 123-456-78-90" becomes "1234567890".
            nip = Regex.Replace(nip, "[^0-9]", "");
            return nip;
        }


        /// <summary>
        /// Each goods method here gets its SQL from opTowary.SqlPobierzTowary for one
        /// JakieZapytanieTowary variant and passes it, with the session connection, to a new towary
        /// instance.
        /// </summary>
        public override T WyslijTowaryCalosc<T>(ParamTowary pt)
        {
            opTowary t = new opTowary();
            return new towary(login, optimaStatic.Sesja.Connection).WyslijTowaryCalosc<T>(t.SqlPobierzTowary(pt, towary.JakieZapytanieTowary.Calosc, this), optimaStatic.Sesja.Connection);
        }

        public override T WyslijTowary<T>(ParamTowary pt)
        {
            opTowary t = new opTowary();
            return new towary(login, optimaStatic.Sesja.Connection).WyslijTowary<T>(t.SqlPobierzTowary(pt, towary.JakieZapytanieTowary.tylkoTowary, this), optimaStatic.Sesja.Connection);
        }

        public override T WyslijCeny<T>(ParamTowary pt)
        {
            opTowary t = new opTowary();
            return new towary(login, optimaStatic.Sesja.Connection).WyslijCeny<T>(t.SqlPobierzTowary(pt, towary.JakieZapytanieTowary.tylkoCeny, this), optimaStatic.Sesja.Connection);
        }

        public override T WyslijJMDodatkowe<T>(ParamTowary pt)
        {
            opTowary t = new opTowary();
            return new towary(login, optimaStatic.Sesja.Connection).WyslijJMDodatkowe<T>(t.SqlPobierzTowary(pt, towary.JakieZapytanieTowary.tylkoJMDodatkowe, this), optimaStatic.Sesja.Connection);
        }

        public override T WyslijWielokody<T>(ParamTowary pt)
        {
            opTowary t = new opTowary();
            return new towary(login, optimaStatic.Sesja.Connection).WyslijWielokody<T>(t.SqlPobierzTowary(pt, towary.JakieZapytanieTowary.tylkoWielokody, this), optimaStatic.Sesja.Connection);
        }

        public override T ZalozTowary<T>(List<orders.Towar> towary)
        {
            opTowary t = new opTowary();
            return t.ZalozTowary<T>(towary, login);
        }

        public override T WyslijVAT<T>()
        {
            // The rates are fixed values built in the query, not read from a table: five rows with
            // ids 1 to 4 and 7, where ids 4 and 7 both have rate 0.0. The last argument names the
            // columns to map.
            List<VAT> vat = new towary(login, optimaStatic.Sesja.Connection).DajSlownik<VAT>("SELECT 1 AS vat_Id, 23.0AS vat_Stawka, '23%' AS vat_Symbol UNION " +
                        "SELECT 2 AS vat_Id, 8.0 AS vat_Stawka, '8%' AS vat_Symbol UNION SELECT 3 AS vat_Id, 5.0 AS vat_Stawka, '5%' AS vat_Symbol UNION " +
                        "SELECT 4 AS vat_Id, 0.0 AS vat_Stawka, '0%' AS vat_Symbol UNION SELECT 7 AS vat_Id, 0.0 AS vat_Stawka, 'ZW' AS vat_Symbol " +
                        "ORDER BY vat_Id", optimaStatic.Sesja.Connection, "vat_Id, vat_Stawka, vat_Symbol");
            return (T)Convert.ChangeType(vat, typeof(T));
        }

        public override T WyslijGrupy<T>()
        {
            // Keeps rows with TwG_GIDTyp = -16 and TwG_GrONumer above -1, ordered by TwG_TwGID.
            List<Grupy> grp = new towary(login, optimaStatic.Sesja.Connection).DajSlownik<Grupy>("SELECT TwG_GIDNumer,TwG_Kod FROM CDN.TwrGrupy " +
                "where TwG_GIDTyp = -16 and TwG_GrONumer > -1 order by TwG_TwGID", optimaStatic.Sesja.Connection, "TwG_GIDNumer,TwG_Kod");
            return (T)Convert.ChangeType(grp, typeof(T));
        }

        public override T WyslijJM<T>()
        {
            // Only Gru_Nazwa is mapped, although Gru_GruId is selected and used for ordering.
            List<JM> jm = new towary(login, optimaStatic.Sesja.Connection).DajSlownik<JM>("SELECT Gru_GruId,Gru_Nazwa FROM CDN.Grupy WHERE Gru_Typ=32 " +
                "ORDER BY Gru_GruId", optimaStatic.Sesja.Connection, "Gru_Nazwa");
            return (T)Convert.ChangeType(jm, typeof(T));
        }

        public override T WyslijNazwyCenPol<T>()
        {
            NazwyCenPol ncp = new NazwyCenPol();

            opCeny c = new opCeny();
            // opCeny ignores both arguments, so null is acceptable here.
            System.Data.DataTable sl = c.CenyGM(null, true);

            szablony.Load(login.podmiot);

            try
            {            
                // A value of -1 leaves the name unset. If no pid matches, First() throws, the
                // exception is swallowed, and cena1 keeps its default. For example, id_cena1 = 5
                // takes the string of the row where pid = 5.
                if (szablony.o.id_cena1 > -1)
                    ncp.cena1 = sl.Select("pid = " + szablony.o.id_cena1).First()["string"].ToString();
            }
            catch { }

            try
            {
                if (szablony.o.id_cena2 > -1)
                    ncp.cena2 = sl.Select("pid = " + szablony.o.id_cena2).First()["string"].ToString();
            }
            catch { }

            try
            {
                if (szablony.o.id_cena3 > -1)
                    ncp.cena3 = sl.Select("pid = " + szablony.o.id_cena3).First()["string"].ToString();
            }
            catch { }

            // The field indices are shifted by one, so id_pole1 = 0 gives pole1 = 1; a negative
            // value leaves the default.
            if (szablony.o.id_pole1 > -1)
                ncp.pole1 = szablony.o.id_pole1 + 1;

            if (szablony.o.id_pole2 > -1)
                ncp.pole2 = szablony.o.id_pole2 + 1;

            if (szablony.o.id_pole3 > -1)
                ncp.pole3 = szablony.o.id_pole3 + 1;

            if (szablony.o.id_pole4 > -1)
                ncp.pole4 = szablony.o.id_pole4 + 1;
            ADODB.Recordset rs = new ADODB.RecordsetClass();
            try
            {
                // These two are set before the queries, so they survive even if a query below
                // fails.
                ncp.onlyNumericEAN = false;
                ncp.nowePozycjeKompletacji = opcje.o.nowePozycjeKompletacja;
                // Stores the latest goods modification time with milliseconds. With no goods, MAX
                // returns NULL, the cast throws, and data and ileTowarow keep their defaults.
                rs.Open("SELECT MAX(Twr_Ts_Mod) AS data FROM CDN.Towary", optimaStatic.Sesja.Connection, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, 1);
                DateTime data = (DateTime)rs.Fields["data"].Value;
                ncp.data = data.ToString("yyyy-MM-dd HH:mm:ss.fff");
                rs.Close();
                rs.Open("SELECT COUNT(Twr_TwrId) AS ile FROM CDN.Towary", optimaStatic.Sesja.Connection, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, 1);
                ncp.ileTowarow = (int)rs.Fields["ile"].Value;
                rs.Close();
            }
            catch { try { rs.Close(); } catch { } }
            
            return (T)Convert.ChangeType(ncp, typeof(T));
        }

        /// <summary>
        /// This and the next three overrides return empty lists of the expected type, so callers
        /// get no data rather than an error.
        /// </summary>
        public override T WyslijCechy<T>()
        {
            List<Cecha> cechy = new List<Cecha>();
            return (T)Convert.ChangeType(cechy, typeof(T));
        }

        public override T WyslijZdjecia<T>(ParamTowary pt)
        {
            List<Zdjecie> zdjecia = new List<Zdjecie>();
            return (T)Convert.ChangeType(zdjecia, typeof(T));
        }

        public override T WyslijCechy<T>(ParamTowary pt)
        {
            List<CechaTowar> cechyTowar = new List<CechaTowar>();
            return (T)Convert.ChangeType(cechyTowar, typeof(T));
        }

        public override T WyslijSkladniki<T>(ParamTowary pt)
        {
            List<Skladnik> skladniki = new List<Skladnik>();
            return (T)Convert.ChangeType(skladniki, typeof(T));
        }

        public override T WyslijStany<T>(ParamStany ps)
        {
            // Stock is TwI_Ilosc minus TwI_Braki; only positive stock with a warehouse id is
            // returned.
            string wa = "SELECT TwI_TwrId, TwI_MagId, (TwI_Ilosc-TwI_Braki) AS stan FROM CDN.TwrIlosci " +
                        "WHERE (TwI_Ilosc-TwI_Braki) > 0 AND TwI_MagId IS NOT NULL ";
            // Filters are added only for positive ids. id_magazynu = 2 with id_towaru = 0 adds
            // "AND TwI_MagId = 2"; with id_towaru = 7 it adds "AND TwI_MagId = 2 AND TwI_TwrId =
            // 7".
            if (ps.id_magazynu > 0 || ps.id_towaru > 0)
            {
                wa += "AND ";
                if (ps.id_magazynu > 0)
                    wa += "TwI_MagId = " + ps.id_magazynu;
                if (ps.id_magazynu > 0 && ps.id_towaru > 0)
                    wa += " AND ";
                if (ps.id_towaru > 0)
                    wa += "TwI_TwrId = " + ps.id_towaru;
            }

            List<Stany> stany = new towary(login, optimaStatic.Sesja.Connection).DajSlownik<Stany>(wa, optimaStatic.Sesja.Connection, "TwI_MagId, stan, TwI_TwrId");
            return (T)Convert.ChangeType(stany, typeof(T));
        }

        public override T WyslijMagazyny<T>()
        {
            string wa = "SELECT Mag_MagId, Mag_Symbol, Mag_Nazwa FROM CDN.Magazyny WHERE Mag_NieAktywny=0 ORDER BY Mag_MagId";
            List<Magazyny> mag = new towary(login, optimaStatic.Sesja.Connection).DajSlownik<Magazyny>(wa, optimaStatic.Sesja.Connection, " Mag_MagId, Mag_Nazwa, Mag_Symbol");
            return (T)Convert.ChangeType(mag, typeof(T));
        }

        public override T WyslijKontrahentow<T>(ParamKontrahenci pk)
        {
            // rodzaj is 0 for both flags set, 1 for supplier only and 2 for recipient only; with
            // neither flag set the CASE yields NULL. The '!NIEOKREŚLONY!' code is excluded.
            string wa = "SELECT Knt_KntId, Knt_Nazwa1, Knt_Kod, Knt_NipE, CASE WHEN Knt_Rodzaj_Odbiorca=1 AND Knt_Rodzaj_Dostawca=1 THEN 0 WHEN " +
                "Knt_Rodzaj_Odbiorca=0 AND Knt_Rodzaj_Dostawca=1 THEN 1 WHEN Knt_Rodzaj_Odbiorca=1 AND Knt_Rodzaj_Dostawca=0 THEN 2 END AS rodzaj, " +
                "Knt_Ulica, Knt_Miasto, Knt_KodPocztowy " +
                "FROM CDN.Kontrahenci WHERE Knt_Kod <> '!NIEOKREŚLONY!' ";
            // A positive id narrows the list to that one contractor.
            if (pk.id > 0)
                wa += " AND Knt_KntId = " + pk.id;
            List<Kontrahent> kh = new towary(login, optimaStatic.Sesja.Connection).DajSlownik<Kontrahent>(wa, optimaStatic.Sesja.Connection, "Knt_KntId, Knt_Nazwa1, Knt_Kod, Knt_NipE,rodzaj,Knt_Ulica, Knt_Miasto, Knt_KodPocztowy");
            return (T)Convert.ChangeType(kh, typeof(T));
        }

        public override T ZalozKontrahentow<T>(List<Kontrahent> kontrahenci)
        {
            List<Err> zpo = new List<Err>();
            Kontrahenci cdn_kontrahenci = (Kontrahenci)optimaStatic.Sesja.CreateObject("CDN.Kontrahenci", null);
            foreach (var k in kontrahenci)
            {
                try
                {
                    // Each contractor is saved on its own by Sesja.Save, so the ones saved earlier
                    // stay saved when a later one fails.
                    IKontrahent i = (IKontrahent)cdn_kontrahenci.AddNew(null);
                    i.Akronim = k.symbol;
                    i.Nazwa1 = k.nazwa;
                    i.NipE = k.nip;
                    i.Adres.Miasto = k.miasto;
                    i.Adres.KodPocztowy = k.kod;
                    i.Adres.Ulica = k.adres;
                    // jaki follows the same codes as rodzaj above: 0 sets both flags, 1 only
                    // supplier, 2 only recipient; any other value clears both.
                    i.Rodzaj_Dostawca = (k.jaki == 0 || k.jaki == 1) ? 1 : 0;
                    i.Rodzaj_Odbiorca = (k.jaki == 0 || k.jaki == 2) ? 1 : 0;
                    
                    optimaStatic.Sesja.Save();
                    // The id is read after Save and returned for the created contractor.
                    zpo.Add(new Err()
                    {
                        id = i.ID
                    });
                }
                catch (Exception ex)
                {
                    Program.WriteLogGT(login.nazwa_terminala, "Błąd zakładania nowego kontrahenta", ex.Message);
                    // A failure adds error 21 with its message, so the result has exactly one
                    // entry per input contractor, in input order.
                    zpo.Add(new Err()
                    {
                        err = 21,
                        errMsg = ex.Message
                    });
                }
            }
            
            return (T)Convert.ChangeType(zpo, typeof(T));
        }

        /// <summary>
        /// Returns List&lt;Err&gt; directly with no conversion; T is not used.
        /// </summary>
        public override List<Err> ZalozDokumenty<T>(List<Dokument> dokumenty)
        {
            List<Err> ret = new List<Err>();

            opDokument dok = new opDokument();

            foreach (var d in dokumenty)
            {
                Err err = null;

                switch (d.id_typ)
                {
                    case 100000:     
                        // With id_typ 100000, AIP runs only when d.id <= 0; a positive id leaves
                        // err null, and that null is added to the result.
                        if (d.id <= 0)
                            err = dok.AIP(d, login.nazwa_terminala);
                        break;
                    default:
                        // For other types a positive id goes to Kompletuj and any other id to
                        // ZrobDokumnet.
                        if (d.id > 0)
                            err = dok.Kompletuj(d, login.nazwa_terminala);
                        else
                            err = dok.ZrobDokumnet(d, login.nazwa_terminala);
                        break;
                }

                // One entry per document, in input order.
                ret.Add(err);
            }
            
            return ret;

        }

        public override T WyslijListeDokumenty<T>(ParamDokumenty pd)
        {
            // The query is built by opDokument; only the conversion to T happens here.
            return (T)Convert.ChangeType(new opDokument().PobierzListeDokumentow(pd), typeof(T));
        }

        public override T WyslijDokumenty<T>(List<Dokument> lista)
        {
            return (T)Convert.ChangeType(new opDokument().PobierzDokumenty(lista), typeof(T));
        }

    }
}
