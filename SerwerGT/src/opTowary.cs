/*
 * Builds SQL text that reads goods records in one of five shapes, and writes a list of incoming
 * goods back through the session's COM object model. SqlPobierzTowary filters by EAN or by name,
 * code, group and id, adds an optional change-time filter, and picks columns and joins for the
 * requested shape. ZalozTowary checks each item for a repeated EAN, a repeated code and a missing
 * unit, then loads or creates the record, sets its fields, prices, extra barcodes and extra units,
 * saves, and records one result per item. Both methods call szablony.Load first and then read
 * szablony.o for price numbers and extra field slots. All queries go through
 * optimaStatic.Sesja.Connection.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using ADODB;
using CDNTwrb1;
using CDNBase;

using System.Windows.Forms;
using System.Data;

namespace SerwerGT
{
    /// <summary>
    /// Holds no fields, so every call works only from its arguments, szablony and the shared
    /// optimaStatic session.
    /// </summary>
    public class opTowary
    {
        /// <summary>
        /// Returns only the SQL text; the EAN lookups inside are the only queries it runs. A
        /// non-empty pt.ean replaces every other filter, and the name, symbol, group and id filters
        /// apply only when it is empty.
        /// </summary>
        public string SqlPobierzTowary(orders.ParamTowary pt, towary.JakieZapytanieTowary jakie, optima op)
        {
            // Must run before szablony.o is read for price numbers and extra field slots further
            // down.
            szablony.Load(op.login.podmiot);

            string wherePole = "";
            Recordset PomRs = new Recordset();

            if (!string.IsNullOrEmpty(pt.ean))
            {
                // Set before the lookups, so if neither query finds a row the filter still uses
                // the EAN exactly as given.
                wherePole = "Twr_EAN = '" + SqlTekst(pt.ean) + "'";

                //szukanie po kodzie ean 
                try
                {
                    // The code relies on MoveFirst raising an error when no product has this main
                    // EAN, which sends control to the catch that tries the extra barcode table.
                    PomRs.Open("SELECT Twr_EAN FROM CDN.Towary WHERE Twr_EAN = '" + SqlTekst(pt.ean) + "'", optimaStatic.Sesja.Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, 1);
                    PomRs.MoveFirst();
                    PomRs.Close();
                }
                catch
                {
                    PomRs.Close();
                    //szukanie po kodzie ean wyrobu pomocniczego
                    try
                    {
                        // Finds the product that owns the given code as an extra barcode and
                        // returns that product's main EAN.
                        string sqlTekstEan = "SELECT Twr_EAN FROM CDN.Towary INNER JOIN CDN.TwrEan ON TwE_TwrID = Twr_TwrId AND TwE_EAN='" + SqlTekst(pt.ean) + "'";

                        PomRs.Open(sqlTekstEan, optimaStatic.Sesja.Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, 1);

                        OleDbDataAdapter da = new OleDbDataAdapter();
                        DataTable dt = new DataTable();
                        // Copies the ADODB recordset into a DataTable. If it is empty, Rows[0]
                        // throws, the catch closes the recordset and the filter keeps the original
                        // EAN.
                        da.Fill(dt, PomRs);

                        // pt.ean is overwritten with the main EAN, so later code sees the main
                        // code. For example, an extra barcode of a product whose main EAN is Y
                        // gives the filter Twr_EAN = 'Y'. If several products share the barcode,
                        // the first row wins.
                        pt.ean = dt.Rows[0]["Twr_EAN"].ToString();
                        wherePole = "Twr_EAN = '" + SqlTekst(pt.ean) + "'";
                        PomRs.Close();
                    }

                    catch
                    {
                        PomRs.Close();
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(pt.nazwa))
                {
                    // Search modes are 1 contains, 2 ends with, 3 starts with and 4 exact. Any
                    // other value adds no name filter. For example, nazwa "abc" with mode 3 gives
                    // Twr_Nazwa LIKE 'abc%'.
                    switch (pt.id_tryb_szukania)
                    {
                        case 1: wherePole = "Twr_Nazwa LIKE '%" + SqlTekst(pt.nazwa) + "%'"; break;
                        case 2: wherePole = "Twr_Nazwa LIKE '%" + SqlTekst(pt.nazwa) + "'"; break;
                        case 3: wherePole = "Twr_Nazwa LIKE '" + SqlTekst(pt.nazwa) + "%'"; break;
                        case 4: wherePole = "Twr_Nazwa = '" + SqlTekst(pt.nazwa) + "'"; break;
                    }
                }
                if (!string.IsNullOrEmpty(pt.symbol))
                {
                    // Each later condition is joined with AND only when an earlier one exists, so
                    // wherePole never starts with AND.
                    if (!string.IsNullOrEmpty(wherePole)) wherePole += " AND ";
                    wherePole += "Twr_Kod = '" + SqlTekst(pt.symbol) + "'";
                }
                // A group or id of zero or less adds no condition.
                if (pt.id_grupy > 0)
                {
                    if (!string.IsNullOrEmpty(wherePole)) wherePole += " AND ";
                    wherePole += "Twr_TwGGIDNumer = " + pt.id_grupy;
                }
                if (pt.id > 0)
                {
                    if (!string.IsNullOrEmpty(wherePole)) wherePole += " AND ";
                    wherePole += "Twr_TwrId = " + pt.id;
                }
            }


            string select = "";
            string innerJoin_ean = "";
            string innerJoin_ceny = "";
            string innerJoin_multi = "";
            string innerJoin_jm = "";


            switch (jakie)
            {

                case towary.JakieZapytanieTowary.tylkoTowary:
                    // id_vat maps rate 23 to 1, 8 to 2, 5 to 3, 0 with Twr_Flaga 2 to 4, and 0
                    // with Twr_Flaga 1 to 7; any other rate gives NULL. rodzaj is 2 when Twr_Typ
                    // is 0 and 1 otherwise. ZalozTowary reverses both mappings.
                    select = "SELECT Twr_TwrId AS id, Twr_EAN AS ean, Twr_Nazwa AS nazwa, Twr_Kod AS symbol, Twr_JM AS jm, Twr_TwGGIDNumer AS id_grupy, "
                           + "CASE WHEN Twr_Stawka = 23 THEN 1 WHEN Twr_Stawka = 8 THEN 2 WHEN Twr_Stawka = 5 THEN 3 WHEN Twr_Stawka = 0 AND Twr_Flaga = 2 THEN 4 WHEN Twr_Stawka = 0 AND Twr_Flaga = 1 THEN 7 END AS id_vat,"
                           + "CASE WHEN Twr_Typ = 0 THEN 2 ELSE 1 END AS rodzaj, Twr_JMZ AS jmZakup, '' AS jmSprzedaz ";
                    break;

                case towary.JakieZapytanieTowary.tylkoCeny:
                    // Each configured price becomes a column named cena plus its number. For
                    // example, id_cena1 = 2 gives column cena2, read through alias C1 joined on
                    // TwC_TwCNumer = 2. Because these are INNER JOINs, goods without a price row
                    // of that number are left out.
                    select = "SELECT Twr_TwrId AS id ";
                    if (szablony.o.id_cena1 > 0) select += string.Format(",C1.Twc_Wartosc AS cena{0} ", szablony.o.id_cena1);
                    if (szablony.o.id_cena2 > 0) select += string.Format(",C2.Twc_Wartosc AS cena{0} ", szablony.o.id_cena2);
                    if (szablony.o.id_cena3 > 0) select += string.Format(",C3.Twc_Wartosc AS cena{0} ", szablony.o.id_cena3);



                    if (szablony.o.id_cena1 > 0) innerJoin_ceny += string.Format("INNER JOIN CDN.TwrCeny C1 ON C1.TwC_TwrId=Twr_TwrId AND C1.TwC_TwCNumer={0} ", szablony.o.id_cena1);
                    if (szablony.o.id_cena2 > 0) innerJoin_ceny += string.Format("INNER JOIN CDN.TwrCeny C2 ON C2.TwC_TwrId=Twr_TwrId AND C2.TwC_TwCNumer={0} ", szablony.o.id_cena2);
                    if (szablony.o.id_cena3 > 0) innerJoin_ceny += string.Format("INNER JOIN CDN.TwrCeny C3 ON C3.TwC_TwrId=Twr_TwrId AND C3.TwC_TwCNumer={0} ", szablony.o.id_cena3);

                    break;

                case towary.JakieZapytanieTowary.tylkoWielokody:

                    // Returns one row per extra barcode that differs from the main EAN, with a
                    // fixed przelicznik of 1. The INNER JOIN leaves out goods that have no such
                    // barcode.
                    select = "SELECT Twr_TwrId AS id, ";
                    select += "TwE_EAN AS ean_dod, 1 AS przelicznik, TwE_TwEId AS kk_Id ";

                    innerJoin_multi = "INNER JOIN CDN.TwrEan ON TwE_TwrID = Twr_TwrId AND Twr_EAN <> TwE_EAN ";

                    break;

                case towary.JakieZapytanieTowary.tylkoJMDodatkowe:

                    select = "SELECT Twr_TwrId AS id, ";
                    // przelicznik is the L value divided by the M value of the unit row. For
                    // example, L = 12 and M = 1 gives 12.
                    select += "TWJZ_JM AS nazwa, TwJZ_JMPrzelicznikL/TwJZ_JMPrzelicznikM AS przelicznik, TwJZ_TwJZId AS jm_Id ";

                    innerJoin_jm += "INNER JOIN CDN.TwrJMZ ON TwJZ_TwrID = Twr_TwrId ";

                    break;
                case towary.JakieZapytanieTowary.Calosc:
                    // Combines goods, prices, extra barcodes and extra units in one result.
                    // Columns are renamed ean_przelicznik, jm_nazwa and jm_przelicznik so they do
                    // not clash with the goods columns.
                    select = "SELECT Twr_TwrId AS id, Twr_EAN AS ean, Twr_Nazwa AS nazwa, Twr_Kod AS symbol, Twr_JM AS jm, Twr_TwGGIDNumer AS id_grupy,";
                    select += "CASE WHEN Twr_Stawka = 23 THEN 1 WHEN Twr_Stawka = 8 THEN 2 WHEN Twr_Stawka = 5 THEN 3 WHEN Twr_Stawka = 0 AND Twr_Flaga = 2 THEN 4 WHEN Twr_Stawka = 0 AND Twr_Flaga = 1 THEN 7 END AS id_vat,";
                    select += "CASE WHEN Twr_Typ = 0 THEN 2 ELSE 1 END AS rodzaj, Twr_JMZ AS jmZakup, '' AS jmSprzedaz, ";
                    select += "TwE_EAN AS ean_dod, 1 AS ean_przelicznik, TwE_TwEId AS kk_Id, ";
                    select += "TWJZ_JM AS jm_nazwa, TwJZ_JMPrzelicznikL/TwJZ_JMPrzelicznikM AS jm_przelicznik, TwJZ_TwJZId AS jm_Id ";

                    if (szablony.o.id_cena1 > 0) select += string.Format(",C1.Twc_Wartosc AS cena{0} ", szablony.o.id_cena1);
                    if (szablony.o.id_cena2 > 0) select += string.Format(",C2.Twc_Wartosc AS cena{0} ", szablony.o.id_cena2);
                    if (szablony.o.id_cena3 > 0) select += string.Format(",C3.Twc_Wartosc AS cena{0} ", szablony.o.id_cena3);



                    if (szablony.o.id_cena1 > 0) innerJoin_ceny += string.Format("INNER JOIN CDN.TwrCeny C1 ON C1.TwC_TwrId=Twr_TwrId AND C1.TwC_TwCNumer={0} ", szablony.o.id_cena1);
                    if (szablony.o.id_cena2 > 0) innerJoin_ceny += string.Format("INNER JOIN CDN.TwrCeny C2 ON C2.TwC_TwrId=Twr_TwrId AND C2.TwC_TwCNumer={0} ", szablony.o.id_cena2);
                    if (szablony.o.id_cena3 > 0) innerJoin_ceny += string.Format("INNER JOIN CDN.TwrCeny C3 ON C3.TwC_TwrId=Twr_TwrId AND C3.TwC_TwCNumer={0} ", szablony.o.id_cena3);


                    // These are LEFT JOINs, so goods without extra barcodes or units still appear,
                    // but a product gets one row per barcode and unit pair. For example, 2
                    // barcodes and 3 units give 6 rows. Price joins stay INNER.
                    innerJoin_multi = "LEFT JOIN CDN.TwrEAN ON Twr_TwrId = TwE_TwrID  AND Twr_EAN <> TwE_EAN ";
                    innerJoin_jm += "LEFT JOIN CDN.TwrJMZ ON TwJZ_TwrID = Twr_TwrId ";
                    break;
            }





            // Receive the join text from the four PoleDoatkowe calls and are placed after the
            // other joins in the FROM clause.
            string polaDodatkowe_towary = "";
            string polaDodatkowe_towary_Left = "";
            string polaDodatkowe_towary_Left_Join = "";
            string innerJoin_dod = "";

            // Extra fields are added only to the two shapes that return goods columns. Aliases p1
            // to p4 keep each configured field in a fixed slot.
            if (jakie == towary.JakieZapytanieTowary.tylkoTowary || jakie == towary.JakieZapytanieTowary.Calosc)
            {
                select += PoleDoatkowe(szablony.o.id_pole1, out polaDodatkowe_towary, "p1");
                select += PoleDoatkowe(szablony.o.id_pole2, out polaDodatkowe_towary_Left, "p2");
                select += PoleDoatkowe(szablony.o.id_pole3, out polaDodatkowe_towary_Left_Join, "p3");
                select += PoleDoatkowe(szablony.o.id_pole4, out innerJoin_dod, "p4");
            }

            // The change-time filter compares text against CONVERT style 120, which is 19
            // characters long. A 23-character value is cut to 19, and a 10-character value is kept
            // whole and compared as text.
            int modData = 19;
            if (!string.IsNullOrEmpty(pt.data))
            {
                if (pt.data.Length < 19) modData = pt.data.Length;
            }


            // When pt.data is set, the time filter opens the WHERE clause, which is why the next
            // step chooses between WHERE and AND.
            string sqlTekstRs = select + "FROM CDN.Towary " + innerJoin_ceny + innerJoin_multi + innerJoin_jm + innerJoin_ean + polaDodatkowe_towary + polaDodatkowe_towary_Left + polaDodatkowe_towary_Left_Join + innerJoin_dod + (string.IsNullOrEmpty(pt.data) ? "" : string.Format("WHERE CONVERT(varchar(19), Twr_Ts_Mod,120) > '{0}' ", SqlTekst(pt.data.Substring(0,modData))));
            if (wherePole != "")
            {
                sqlTekstRs += (string.IsNullOrEmpty(pt.data) ? " WHERE " : " AND ") + wherePole;
            }

            // Calosc orders by product, then barcode, then unit, so all rows of one product are
            // adjacent. tylkoCeny gets no ORDER BY.
            switch (jakie)
            {
                case towary.JakieZapytanieTowary.Calosc://jeżeli chcę wszytkie wielokody i JM dodatkowe
                    sqlTekstRs += " ORDER BY Twr_TwrId, TwE_TwEId , TwJZ_TwJZId ";
                    break;

                case towary.JakieZapytanieTowary.tylkoJMDodatkowe://jeżeli chcę wszytkie JM dodatkowe
                    sqlTekstRs += " ORDER BY TwJZ_TwJZId";
                    break;

                case towary.JakieZapytanieTowary.tylkoWielokody://jeżeli chcę wszytkie wielokody 
                    sqlTekstRs += " ORDER BY TwE_TwEId";
                    break;

                case towary.JakieZapytanieTowary.tylkoTowary://jeżeli chcę wszytkie towary 
                    sqlTekstRs += " ORDER BY Twr_TwrId";
                    break;
            }
            return sqlTekstRs;
        }

        /// <summary>
        /// Podwaja apostrofy w tekście wklejanym do zapytania SQL
        /// </summary>
        private static string SqlTekst(string wartosc)
        {
            // For example, a'b becomes a''b, so a quote cannot end the SQL string literal early. A
            // null value is returned as null.
            return wartosc == null ? null : wartosc.Replace("'", "''");
        }

        /// <summary>
        /// funkcja zwracająca fragment zapytania SQL dla pola dodatkowego wybranego w konfiguracji
        /// </summary>
        private string PoleDoatkowe(int id_pola, out string leftJoin, string nazwaPola)
        {
            leftJoin = "";

            if (id_pola == -1) return "";

            switch ((opOrders.PolaDodatkowe)id_pola)
            {
                case opOrders.PolaDodatkowe.Id_Grupy: return ",Twr_TwGGIDNumer AS " + nazwaPola + " ";
                case opOrders.PolaDodatkowe.jm: return ",Twr_JM AS " + nazwaPola + " ";
                case opOrders.PolaDodatkowe.Kategoria_sprzedazy: return ",Twr_Kategoria AS " + nazwaPola + " ";
                case opOrders.PolaDodatkowe.Kategoria_zakupu: return ",Twr_KategoriaZak AS " + nazwaPola + " ";
                case opOrders.PolaDodatkowe.Kod: return ",Twr_Kod AS " + nazwaPola + " ";
                case opOrders.PolaDodatkowe.Kod_producenta: return ",Twr_PrdId AS " + nazwaPola + " ";
                case opOrders.PolaDodatkowe.Kod_towaru_u_dostawcy: return ",Twr_KodDostawcy AS " + nazwaPola + " ";
                case opOrders.PolaDodatkowe.Nr_katalogowy: return ",Twr_NumerKat AS " + nazwaPola + " ";
                case opOrders.PolaDodatkowe.Opis: return ",Twr_Opis AS " + nazwaPola + " ";
                // Returns the last 20 characters of the name.
                case opOrders.PolaDodatkowe.Ostatnie_20_znakow_nazwy: return ",RIGHT(twr_Nazwa, 20) AS " + nazwaPola + " ";
                case opOrders.PolaDodatkowe.PKWiU: return ",Twr_SWW AS " + nazwaPola + " ";
                // Returns a text label instead of the numeric id_vat. A rate of 0 shows as 'ZW'
                // with flag 1 and as '0%' with flag 2.
                case opOrders.PolaDodatkowe.Vat_sprzedaz: return ",CASE WHEN Twr_Stawka = 23 THEN '23%' WHEN Twr_Stawka = 8 THEN '8%' WHEN Twr_Stawka = 5 THEN '5%' WHEN Twr_Stawka = 0 AND Twr_Flaga = 2 THEN '0%' WHEN Twr_Stawka = 0 AND Twr_Flaga = 1 THEN 'ZW' END AS " + nazwaPola + " ";
                case opOrders.PolaDodatkowe.Vat_zakup: return ",CASE WHEN Twr_StawkaZak = 23 THEN '23%' WHEN Twr_StawkaZak = 8 THEN '8%' WHEN Twr_StawkaZak = 5 THEN '5%' WHEN Twr_StawkaZak = 0 AND Twr_FlagaZak = 2 THEN '0%' WHEN Twr_StawkaZak = 0 AND Twr_FlagaZak = 1 THEN 'ZW' END AS " + nazwaPola + " ";
            }

            return "";
        }



        /// <summary>
        /// Processes items one by one, and a failure on one item only skips that item. Results are
        /// Err entries with error code 3 on failure and the saved id on success. The list is
        /// returned through Convert.ChangeType, which works only when T is
        /// List&lt;threadServer.Err&gt;; any other T throws InvalidCastException.
        /// </summary>
        public T ZalozTowary<T>(List<orders.Towar> towary, orders.Login login)
        {

            // Gets one entry for every item that reaches a decision, successes included.
            List<threadServer.Err> lError = new List<threadServer.Err>();
            ITowar towarOpt = null;
            // One recordset is reused for every query in the loop and in NadajKod, so each Open
            // must be matched by a Close before the next Open.
            Recordset rs = new Recordset();

            szablony.Load(login.podmiot);

            // Loads and creates goods through this collection, so the changes are saved by
            // Sesja.Save.
            CDNTwrb1.Towary ctTowary = (Towary)optimaStatic.Sesja.CreateObject("CDN.Towary");

            foreach (orders.Towar towar in towary)
            {
                #region sprawdzenie czy towar o takim EAN nie istnieje
                threadServer.Err err = new threadServer.Err();
                // An empty EAN skips both repeat checks.
                if (!string.IsNullOrEmpty(towar.ean))//można nie podawać ean
                {
                    bool ok = true;
                    // Excludes the item's own id, so saving a product with its unchanged EAN
                    // passes. A new item (id 0) is compared with all products.
                    rs.Open(string.Format("SELECT Twr_EAN FROM CDN.Towary WHERE Twr_TwrId <> {0} AND Twr_EAN = '", towar.id) + SqlTekst(towar.ean) + "'", optimaStatic.Sesja.Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, 1);
                    try
                    {
                        // A row found means another product already uses this EAN. The no-row
                        // error is swallowed, leaving ok true.
                        rs.MoveFirst();
                        ok = false;
                    }
                    catch { }
                    rs.Close();

                    if (ok)
                    {
                        // Also rejects an EAN that another product uses as an extra barcode.
                        string sqlTekstRs = string.Format("SELECT Twr_EAN FROM CDN.Towary INNER JOIN CDN.TwrEan ON TwE_TwrID = Twr_TwrId AND TwE_EAN='{0}' WHERE Twr_TwrId <> {1}", SqlTekst(towar.ean), towar.id);
                        rs.Open(sqlTekstRs, optimaStatic.Sesja.Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, 1);
                        try
                        {
                            rs.MoveFirst();
                            ok = false;
                        }
                        catch { }
                        rs.Close();
                    }

                    if (!ok)
                    {
                        err.id = towar.id;
                        err.err = 3;
                        err.errMsg = "Błąd modyfikacji towaru: " + towar.symbol + ", powtórzony EAN";
                        lError.Add(err);
                        Program.WriteLogGT(login.nazwa_terminala, err.errMsg, null);

                        // The item is skipped before anything is loaded or changed.
                        continue;
                    }
                }
                #endregion

                // Code uniqueness is checked the same way, ignoring the item's own id.
                rs.Open(string.Format("SELECT Twr_EAN FROM CDN.Towary WHERE Twr_Kod = '{0}' AND Twr_TwrId <> {1}", SqlTekst(towar.symbol), towar.id), optimaStatic.Sesja.Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, 1);
                try
                {
                    // Reaching here means a row exists. continue still runs the finally block, so
                    // the recordset is closed.
                    rs.MoveFirst();
                    err.id = towar.id;
                    err.err = 3;
                    err.errMsg = "Błąd modyfikacji towaru: " + towar.symbol + ", taki kod już istnieje";
                    lError.Add(err);
                    Program.WriteLogGT(login.nazwa_terminala, err.errMsg, null);
                    continue;
                }
                catch { }
                finally { rs.Close(); }

                // A unit is required because it is written to the record and registered as a group
                // below.
                if (string.IsNullOrEmpty(towar.jm))
                {
                    err.id = towar.id;
                    err.err = 3;
                    err.errMsg = "Błąd modyfikacji towaru: " + towar.symbol + ", brak JM";
                    lError.Add(err);
                    Program.WriteLogGT(login.nazwa_terminala, err.errMsg, null);
                    continue;
                }
                // Makes sure a CDN.Grupy row of type 32 exists with this unit's name, and inserts
                // one when the lookup finds none. The insert runs through Recordset.Open.
                string sqlTextPom1 = string.Format("SELECT * FROM CDN.Grupy WHERE Gru_Typ=32 AND Gru_Nazwa='{0}'", SqlTekst(towar.jm));
                rs.Open(sqlTextPom1, optimaStatic.Sesja.Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, 1);
                try
                {
                    rs.MoveFirst();
                    rs.Close();
                }
                catch
                {
                    sqlTextPom1 = string.Format("INSERT INTO CDN.Grupy (Gru_Typ,Gru_Nazwa,Gru_Opis,Gru_NazwaPEF) VALUES(32,'{0}','{1}','')", SqlTekst(towar.jm), SqlTekst(towar.jm));
                    rs.Close();
                    rs.Open(sqlTextPom1, optimaStatic.Sesja.Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, 1);
                }

                try
                {
                    #region pobranie odpowiedniego towaru do modyfikacji/założenia
                    try
                    {
                        // A positive id loads an existing record. Any exception here, including a
                        // missing record, is reported as an unknown ID and the item is skipped.
                        if (towar.id > 0)
                        {
                            towarOpt = (ITowar)ctTowary["Twr_TwrId=" + towar.id];
                            if (string.IsNullOrEmpty(towar.symbol))
                            {
                                // An empty symbol gets a generated code from NadajKod. Otherwise
                                // the given symbol replaces the code.
                                towarOpt.Kod = NadajKod(rs);
                            }
                            else
                            {
                                towarOpt.Kod = towar.symbol;
                            }
                        }
                    }
                    catch
                    {
                        err.id = towar.id;
                        err.err = 3;
                        lError.Add(err);
                        Program.WriteLogGT(login.nazwa_terminala, "Błąd modyfikacji towaru, nie ma takiegi ID" + towar.symbol, null);
                        continue;
                    }
                    // Id 0 means a new record. It gets the given symbol, or a generated code when
                    // none is given.
                    if (towar.id == 0)
                    {
                        towarOpt = (ITowar)ctTowary.AddNew();
                        if (!string.IsNullOrEmpty(towar.symbol))
                        {
                            towarOpt.Kod = towar.symbol;
                        }
                        else
                        {
                            towarOpt.Kod = NadajKod(rs);
                        }
                    }
                    #endregion
                    #region ustawianie danych towaru
                    // Cleared first so that an empty incoming EAN also clears the stored EAN.
                    towarOpt.EAN = "";
                    if (!string.IsNullOrEmpty(towar.ean)) towarOpt.EAN = towar.ean;

                    towarOpt.Nazwa = towar.nazwa;
                    // A group id of zero or less keeps the record's current group.
                    if (towar.id_grupy > 0) towarOpt.TwGGIDNumer = towar.id_grupy;

                    towarOpt.JM = towar.jm;
                    towarOpt.JMZ = towar.jmZakup;
                    // Reverses the query mapping: rodzaj 2 sets Typ 0, and any other value sets
                    // Typ 1.
                    towarOpt.Typ = towar.rodzaj == 2 ? 0 : 1;

                    // Sale and purchase rates are always equal. id_vat 1, 2 and 3 give 23, 8 and
                    // 5, and any other id_vat gives 0.
                    towarOpt.Stawka = towarOpt.StawkaZak = towar.id_vat == 1 ? 23.00M : towar.id_vat == 2 ? 8.00M : towar.id_vat == 3 ? 5.00M : 0.00M;

                    // Only id_vat 7 sets flag 1, and everything else sets flag 2. This reverses
                    // the query, where rate 0 with flag 1 reads back as 7 and with flag 2 as 4.
                    if (towar.id_vat == 7)
                        towarOpt.Flaga = towarOpt.FlagaZak = 1;
                    else
                        towarOpt.Flaga = towarOpt.FlagaZak = 2;

                    #region ustawianie wielokodow
                    // New barcodes are appended and existing ones are left in place. A barcode
                    // without a unit gets "szt".
                    if (towar.kody_dodatkowe != null)
                        foreach (orders.Wielokod k in towar.kody_dodatkowe)
                        {
                            TwrEAN kk = (TwrEAN)towarOpt.KodyKreskowe.AddNew();
                            kk.EAN = k.ean_dod;
                            if (!string.IsNullOrEmpty(k.jm))
                                kk.JM = k.jm;
                            else
                                kk.JM = "szt";
                        }
                    #endregion

                    #region ustawianie cen
                    // Prices are written only for configured price numbers, into the price row
                    // with that TwC_TwCNumer.
                    if (szablony.o.id_cena1 > 0)
                    {
                        Cena C = (Cena)towarOpt.Ceny["TwC_TwCNumer = " + szablony.o.id_cena1];
                        C.Wartosc = Convert.ToDecimal(towar.ceny.cena1);
                    }
                    if (szablony.o.id_cena2 > 0)
                    {
                        Cena C = (Cena)towarOpt.Ceny["TwC_TwCNumer = " + szablony.o.id_cena2];
                        C.Wartosc = Convert.ToDecimal(towar.ceny.cena2);
                    }
                    if (szablony.o.id_cena3 > 0)
                    {
                        Cena C = (Cena)towarOpt.Ceny["TwC_TwCNumer = " + szablony.o.id_cena3];
                        C.Wartosc = Convert.ToDecimal(towar.ceny.cena3);
                    }

                    #endregion

                    #region ustawianie pol dodatkowych

                    // Runs after the main fields, so a slot mapped to, for example, Kod or JM
                    // replaces the value set above. A slot of -1 is skipped.
                    if (szablony.o.id_pole1 > -1) ZapiszPoleDodatkowe(szablony.o.id_pole1, towar.pole1, towarOpt);
                    if (szablony.o.id_pole2 > -1) ZapiszPoleDodatkowe(szablony.o.id_pole2, towar.pole2, towarOpt);
                    if (szablony.o.id_pole3 > -1) ZapiszPoleDodatkowe(szablony.o.id_pole3, towar.pole3, towarOpt);
                    if (szablony.o.id_pole4 > -1) ZapiszPoleDodatkowe(szablony.o.id_pole4, towar.pole4, towarOpt);
                    #endregion

                    #region ustawianie JM dodatkowych
                    if (towar.jm_dodatkowe != null)
                        foreach (orders.JMDodatkowa j in towar.jm_dodatkowe)
                        {
                            TwrJMZ k = (TwrJMZ)towarOpt.JednostkiMiary.AddNew();
                            // The conversion ratio is stored as przelicznik over an M of 1,
                            // matching the L/M division in the query.
                            k.JMPrzelicznikL = Convert.ToDecimal(j.przelicznik);
                            k.JMPrzelicznikM = 1;
                            k.JMPrzelicznikL = Convert.ToDecimal(j.przelicznik);
                            k.JM = j.nazwa;
                        }
                    #endregion

                    #endregion
                    #region Save i zwracanie wartości
                    // Saves the pending changes. If it fails, the catch below records the message
                    // for this item.
                    optimaStatic.Sesja.Save();

                    if (towar.id == 0)
                    {
                        // A new record's id is read back as the highest Twr_TwrId after the save.
                        rs.Open("SELECT TOP(1) Twr_TwrId FROM CDN.Towary ORDER BY Twr_TwrId DESC", optimaStatic.Sesja.Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, 1);
                        err.id = (int)rs.Fields["Twr_TwrId"].Value;
                        rs.Close();
                    }
                    else
                    {
                       err.id = towar.id;
                    }

                    // Success entry: err is left at its default value and id holds the record id.
                    lError.Add(err);
                    #endregion
                }
                catch (Exception e)
                {
                    err.id = towar.id;
                    err.err = 3;
                    err.errMsg = e.Message;
                    lError.Add(err);
                    if (towar == null) return (T)Convert.ChangeType(lError, typeof(T));
                    Program.WriteLogGT(login.nazwa_terminala, "Błąd modyfikacji towaru: " + towar.symbol, e.Message);
                    continue;
                }
            }
            // Errors and successes are returned together, in processing order.
            return (T)Convert.ChangeType(lError, typeof(T));
        }

        /// <summary>
        /// Zapisuje pole dodatkowe w towarze
        /// </summary>
        public void ZapiszPoleDodatkowe(int idPola, string pole, ITowar towarOpt)
        {
            // Any conversion or assignment error is swallowed, so a bad value leaves that field
            // unchanged and the item still saves.
            try
            {
                // Fields without a case here, such as categories or VAT, are not written.
                switch ((opOrders.PolaDodatkowe)idPola)
                {
                    case opOrders.PolaDodatkowe.Id_Grupy:
                        // Convert.ToInt32 gives 0 for a null string and throws on non-numeric
                        // text, which the catch absorbs.
                        towarOpt.TwGGIDNumer = Convert.ToInt32(pole);
                        break;
                    case opOrders.PolaDodatkowe.jm:
                        towarOpt.JM = pole;
                        break;
                    case opOrders.PolaDodatkowe.Kod:
                        towarOpt.Kod = pole;
                        break;
                    case opOrders.PolaDodatkowe.Kod_producenta:
                        towarOpt.ProducentKod = pole;
                        break;
                    case opOrders.PolaDodatkowe.Kod_towaru_u_dostawcy:
                        towarOpt.KodDostawcy = pole;
                        break;
                    case opOrders.PolaDodatkowe.Nr_katalogowy:
                        towarOpt.NumerKat = pole;
                        break;
                    case opOrders.PolaDodatkowe.Opis:
                        towarOpt.Opis = pole;
                        break;
                    case opOrders.PolaDodatkowe.PKWiU:
                        towarOpt.SWW = pole;
                        break;
                }
            }
            catch { }
        }
        /// <summary>
        /// Generuje kolejny kod alfanumeryczny na podstawie ostatniego kodu towaru,
        /// w razie błędu zwraca 1
        /// </summary>
        /// <param name="rRs">Rekordset</param>
        /// <returns>Numer wygenerowany</returns>
        private string NadajKod(Recordset rRs)
        {
            // Reads the highest Twr_Kod by text order and returns GM().AlfanumericInc of it. On
            // any error it closes the recordset and returns "1". It uses the caller's recordset,
            // which must be closed on entry.
            try
            {
                rRs.Open("SELECT TOP(1) Twr_Kod FROM CDN.Towary ORDER BY Twr_Kod DESC", optimaStatic.Sesja.Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, 1);
                string PomNumer = rRs.Fields[0].Value.ToString();
                rRs.Close();

                return new GM().AlfanumericInc(PomNumer);
            }
            catch { try { rRs.Close(); } catch { } return "1"; }
        }
    }
}
