/*
 * Turns ADO recordsets from SQL queries into lists of goods and their related items: prices, extra
 * units, extra barcodes, features and kit components. Each Wyslij method runs its query through
 * ZrobZapytanie and copies the recordset into a DataTable with OleDbDataAdapter. It then maps
 * every row, and a row that throws is logged under login.nazwa_terminala and skipped. The methods
 * that read price or p1–p4 columns first call szablony.Load for login.podmiot, because the column
 * choice depends on szablony.o. WyslijTowaryCalosc folds joined rows into one goods record each
 * and attaches sub-lists through ZrobPodKody, ZrobPodJM and ZrobPodCechy, while DajSlownik and
 * SqlWhere are generic query helpers.
 */
using ADODB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace SerwerGT
{
    public class towary
    {

        /// <summary>
        /// Supplies podmiot for szablony.Load and nazwa_terminala for every log entry written by
        /// the mapping methods.
        /// </summary>
        orders.Login login;
        ADODB.Connection conn;

        public towary(orders.Login login, ADODB.Connection conn)
        {
            this.login = login;
            this.conn = conn;
        }


        /// <summary>
        /// Names the kinds of goods query; the values follow the same order as the Wyslij methods
        /// below, starting with the whole joined goods query.
        /// </summary>
        public enum JakieZapytanieTowary
        {
            Calosc = 0,
            tylkoTowary = 1,
            tylkoCeny = 2,
            tylkoWielokody = 3,
            tylkoJMDodatkowe = 4,
            tylkoCechy = 5,
            tylkoSkladniki = 6
        }

        /// <summary>
        /// Expects a joined query with one or more rows per goods id, ordered by ascending id, and
        /// returns one Towar per id. The result comes back through Convert.ChangeType, which hands
        /// back the list unchanged only when T is exactly List&lt;orders.Towar&gt;; any other T
        /// makes it throw.
        /// </summary>
        public T WyslijTowaryCalosc<T>(string sql, Connection conn) where T : class
        {

            List<orders.Towar> o = new List<orders.Towar>();
            Recordset rs = ZrobZapytanie(sql, conn);

            // A null recordset means the query failed and was already logged by ZrobZapytanie, so
            // the caller gets an empty list.
            if (rs== null) return (T)Convert.ChangeType(o, typeof(T));

            int lastID = 0;
            orders.Towar t = null;

            szablony.Load(login.podmiot);
            OleDbDataAdapter da = new OleDbDataAdapter();
            DataTable dt = new DataTable();
            // The rows are copied out and rs is closed here so the same Recordset object can be
            // reopened below for the kit query.
            da.Fill(dt, rs);

            rs.Close();
            foreach (DataRow dr in dt.Rows)
            {

                try
                {
                    // A row starts a new goods record only when its id is above the last one
                    // added. Example: ids 5, 5, 7 give two records, and the second row of id 5
                    // only adds sub-items. Rows that are not sorted would be folded into whichever
                    // record came before them.
                    if ((int)dr["id"] > lastID)
                    {
                        t = new orders.Towar();
                        t.id = (int)dr["id"];
                        t.symbol = dr["symbol"].ToString();
                        t.nazwa = dr["nazwa"].ToString();
                        t.ean = dr["ean"].ToString();
                        t.jm = dr["jm"].ToString();
                        // A missing or DBNull id_grupy makes the cast throw; the error is
                        // swallowed and id_grupy keeps its default.
                        try
                        {
                            t.id_grupy = (int)dr["id_grupy"];
                        }
                        catch { }
                        // Convert.ToInt32 accepts any numeric column type, unlike the direct casts
                        // in WyslijTowary, but still throws on DBNull.
                        t.id_vat = Convert.ToInt32(dr["id_vat"]);
                        t.rodzaj = Convert.ToInt32(dr["rodzaj"]);
                        t.jmZakup = dr["jmZakup"].ToString();
                        t.jmSprzedaz = dr["jmSprzedaz"].ToString();
                    // For rodzaj 8 the components are read with a second query on tw_Komplet,
                    // keyed by this goods id, through the reused rs and the conn argument.
                    if (t.rodzaj == 8)
                        {
                            rs.Open("SELECT * FROM tw_Komplet WHERE kpl_IdKomplet = " + t.id, conn, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, 1);
                            DataTable dtkpl = new DataTable();
                            da.Fill(dtkpl, rs);
                            rs.Close();

                            t.skladniki = new List<orders.Skladnik>();
                            foreach (DataRow drs in dtkpl.Rows)
                            {
                                t.skladniki.Add(new orders.Skladnik()
                                {
                                    ilosc = Convert.ToDouble(drs["kpl_Liczba"]),
                                    pid = (int)drs["kpl_Id"],
                                    pid_skladnika = (int)drs["kpl_IdSkladnik"]
                                });
                            }

                        }

                        // The price column name is built from the template index. Example:
                        // id_cena1 = 2 reads column "cena2" into cena1. A negative index leaves
                        // that price unset.
                        if (szablony.o.id_cena1 >= 0) t.ceny.cena1 = Convert.ToDouble(dr["cena" + szablony.o.id_cena1]);
                        if (szablony.o.id_cena2 >= 0) t.ceny.cena2 = Convert.ToDouble(dr["cena" + szablony.o.id_cena2]);
                        if (szablony.o.id_cena3 >= 0) t.ceny.cena3 = Convert.ToDouble(dr["cena" + szablony.o.id_cena3]);

                    // Only the sign of each id_pole index matters here; the columns read are
                    // always p1 to p4.
                    if (szablony.o.id_pole1 >= 0) t.pole1 = dr["p1"].ToString();
                    if (szablony.o.id_pole2 >= 0) t.pole2 = dr["p2"].ToString();
                    if (szablony.o.id_pole3 >= 0) t.pole3 = dr["p3"].ToString();
                    if (szablony.o.id_pole4 >= 0) t.pole4 = dr["p4"].ToString();

                    // The record is added and lastID is set before the sub-items, so the next rows
                    // with the same id go to the else branch. If a row throws before this point,
                    // no record is added for that id and lastID stays behind.
                    o.Add(t);
                        lastID = t.id;

                        // Sub-lists are created only when this first row of the goods has a value.
                        // Later rows extend a list only if it already exists, so a goods whose
                        // first row had an empty ean_dod gets no extra codes from later rows.
                        if (!String.IsNullOrEmpty(dr["ean_dod"].ToString())) ZrobPodKody(dr["ean_dod"].ToString(), dr["ean_przelicznik"], (int)dr["id"], (int)dr["kk_id"], t);

                        if (!String.IsNullOrEmpty(dr["jm_nazwa"].ToString())) ZrobPodJM(dr["jm_przelicznik"], dr["jm_nazwa"].ToString(), (int)dr["jm_id"], t);

                        // Feature columns can be DBNull on a row without features, and that cast
                        // failure is ignored here.
                        try {
                            if (!String.IsNullOrEmpty(dr["cht_Id"].ToString())) ZrobPodCechy((int)dr["cht_Id"], (int)dr["cht_IdCecha"], t);
                        }
                        catch { }
                    }
                    else
                    {
                        // Continuation rows add only codes, units and features not already in the
                        // lists, because each ZrobPod method skips duplicates. Ids must be
                        // positive: a first row with id 0 or less arrives here with t still null.
                        if (t.kody_dodatkowe != null)
                        {
                            ZrobPodKody(dr["ean_dod"].ToString(), dr["ean_przelicznik"], (int)dr["id"], (int)dr["kk_id"], t);
                        }
                        if (t.jm_dodatkowe != null)
                        {
                            ZrobPodJM(dr["jm_przelicznik"], dr["jm_nazwa"].ToString(), (int)dr["jm_id"], t);
                        }
                        // This call has no local try, unlike the one for the first row, so a
                        // DBNull cht_Id here falls through to the outer catch and is logged.
                        if (t.cechy != null)
                        {
                            ZrobPodCechy((int)dr["cht_Id"], (int)dr["cht_IdCecha"], t);
                        }

                    }

                }
                catch (Exception e)
                {
                    // t is null only if the very first row failed before a record was made; the
                    // whole mapping then stops and returns what it has. Otherwise the error is
                    // logged under the last record's symbol, which can belong to the previous
                    // goods when the id read itself fails.
                    if (t == null) return (T)Convert.ChangeType(o, typeof(T));
                    Program.WriteLogGT(login.nazwa_terminala, "Błąd wysłania towaru: " + t.symbol, e.Message);
                }
            }

            return (T)Convert.ChangeType(o, typeof(T));

        }

        /// <summary>
        /// Maps one Towar per row without sub-lists or prices. The direct (int) casts of id, id_vat
        /// and rodzaj need columns that are exactly Int32; any other type or DBNull skips the row
        /// with a log entry.
        /// </summary>
        public T WyslijTowary<T>(string sql, Connection conn) where T : class
        {

            List<orders.Towar> o = new List<orders.Towar>();



            Recordset rs = ZrobZapytanie(sql, conn);

            if (rs == null) return (T)Convert.ChangeType(o, typeof(T));


            szablony.Load(login.podmiot);
            OleDbDataAdapter da = new OleDbDataAdapter();
            DataTable dt = new DataTable();
            da.Fill(dt, rs);


            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    orders.Towar t = new orders.Towar();
                    t.id = (int)dr["id"];
                    t.symbol = dr["symbol"].ToString();
                    t.nazwa = dr["nazwa"].ToString();
                    t.ean = dr["ean"].ToString();
                    t.jm = dr["jm"].ToString();
                    try
                    {
                        t.id_grupy = (int)dr["id_grupy"];
                    }
                    catch
                    {
                    }
                    t.id_vat = (int)dr["id_vat"];
                    t.rodzaj = (int)dr["rodzaj"];
                    t.jmZakup = dr["jmZakup"].ToString();
                    t.jmSprzedaz = dr["jmSprzedaz"].ToString();


                if (szablony.o.id_pole1 >= 0) t.pole1 = dr["p1"].ToString();
                    if (szablony.o.id_pole2 >= 0) t.pole2 = dr["p2"].ToString();
                    if (szablony.o.id_pole3 >= 0) t.pole3 = dr["p3"].ToString();
                    if (szablony.o.id_pole4 >= 0) t.pole4 = dr["p4"].ToString();

                    o.Add(t);
                }
                catch (Exception e)
                {
                    // The symbol is read again from the row, because the Towar built in the try
                    // block is not in scope here.
                    Program.WriteLogGT(login.nazwa_terminala, "Błąd wysłania towaru: " + dr["symbol"].ToString(), e.Message);
                }
            }

            rs.Close();
            return (T)Convert.ChangeType(o, typeof(T));
        }

        /// <summary>
        /// Maps one price record per row, keyed by goods id. The same template indices as
        /// WyslijTowaryCalosc pick the columns: id_cena2 = 0 reads "cena0" into cena2, and an index
        /// of -1 leaves that price unset.
        /// </summary>
        public T WyslijCeny<T>(string sql, Connection conn) where T : class
        {

            List<orders.Cena> l = new List<orders.Cena>();


            Recordset rs = ZrobZapytanie(sql, conn);

            if (rs == null) return (T)Convert.ChangeType(l, typeof(T));


            szablony.Load(login.podmiot);
            OleDbDataAdapter da = new OleDbDataAdapter();
            DataTable dt = new DataTable();
            da.Fill(dt, rs);

            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    orders.Cena t = new orders.Cena();
                    t.id_towaru = (int)dr["id"];
                    if (szablony.o.id_cena1 > -1) t.cena1 = Convert.ToDouble(dr["cena" + szablony.o.id_cena1]);
                    if (szablony.o.id_cena2 > -1) t.cena2 = Convert.ToDouble(dr["cena" + szablony.o.id_cena2]);
                    if (szablony.o.id_cena3 > -1) t.cena3 = Convert.ToDouble(dr["cena" + szablony.o.id_cena3]);

                    l.Add(t);
                }
                catch (Exception e)
                {
                    Program.WriteLogGT(login.nazwa_terminala, "Błąd wysłania cen: ", e.Message);
                }
            }

            rs.Close();
            return (T)Convert.ChangeType(l, typeof(T));
        }

        /// <summary>
        /// Reads extra units of measure. przelicznik falls back to 1 when the column is DBNull or
        /// not numeric, while a bad id or jm_id skips the whole row.
        /// </summary>
        public T WyslijJMDodatkowe<T>(string sql, Connection conn) where T : class
        {

            List<orders.JMDodatkowa> l = new List<orders.JMDodatkowa>();

            Recordset rs = ZrobZapytanie(sql, conn);

            if (rs == null) return (T)Convert.ChangeType(l, typeof(T));
            OleDbDataAdapter da = new OleDbDataAdapter();
            DataTable dt = new DataTable();
            da.Fill(dt, rs);

            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    orders.JMDodatkowa t = new orders.JMDodatkowa();
                    t.id_towaru = Convert.ToInt32(dr["id"]);
                    try
                    {
                        t.przelicznik = Convert.ToDouble(dr["przelicznik"]);
                    }
                    catch
                    {
                        t.przelicznik = 1;
                    }
                    t.nazwa = dr["nazwa"].ToString();
                    t.id = (int)dr["jm_id"];

                    l.Add(t);
                }
                catch (Exception e)
                {
                    Program.WriteLogGT(login.nazwa_terminala, "Błąd wysłania JM dodatkowych: ", e.Message);
                }
            }

            rs.Close();
            return (T)Convert.ChangeType(l, typeof(T));
        }
        /// <summary>
        /// Every column goes through Convert.ToInt32, so numeric columns of any integer type work,
        /// but DBNull in any of them skips the row.
        /// </summary>
        public T WyslijCechy<T>(string sql, Connection conn) where T : class
        {

            List<orders.CechaTowar> l = new List<orders.CechaTowar>();

            Recordset rs = ZrobZapytanie(sql, conn);

            if (rs == null) return (T)Convert.ChangeType(l, typeof(T));
            OleDbDataAdapter da = new OleDbDataAdapter();
            DataTable dt = new DataTable();
            da.Fill(dt, rs);

            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    orders.CechaTowar t = new orders.CechaTowar();
                    t.id = Convert.ToInt32(dr["id"]);
                    t.id_towaru = Convert.ToInt32(dr["id_towaru"]);
                    t.id_cechy = Convert.ToInt32(dr["id_cechy"]);

                    l.Add(t);
                }
                catch (Exception e)
                {
                    Program.WriteLogGT(login.nazwa_terminala, "Błąd wysłania cech: ", e.Message);
                }
            }

            rs.Close();
            return (T)Convert.ChangeType(l, typeof(T));
        }

        /// <summary>
        /// The id column holds the goods id and kk_id holds the extra code's own id, the same
        /// pairing ZrobPodKody receives from the joined query.
        /// </summary>
        public T WyslijWielokody<T>(string sql, Connection conn) where T : class
        {

            List<orders.Wielokod> l = new List<orders.Wielokod>();

            Recordset rs = ZrobZapytanie(sql, conn);

            if (rs == null) return (T)Convert.ChangeType(l, typeof(T));
            OleDbDataAdapter da = new OleDbDataAdapter();
            DataTable dt = new DataTable();
            da.Fill(dt, rs);

            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    orders.Wielokod t = new orders.Wielokod();
                    t.ean_dod = dr["ean_dod"].ToString();
                    try
                    {
                        t.przelicznik = Convert.ToDouble(dr["przelicznik"]);
                    }
                    catch
                    {
                        t.przelicznik = 1;
                    }
                    t.id_towaru = (int)dr["id"];
                    t.id = (int)dr["kk_id"];

                    l.Add(t);
                }
                catch (Exception e)
                {
                    Program.WriteLogGT(login.nazwa_terminala, "Bład wysłania wielokodu: " + dr["ean_dod"].ToString(), e.Message);
                }
            }

            rs.Close();
            return (T)Convert.ChangeType(l, typeof(T));
        }

        /// <summary>
        /// Each of the four columns must convert to a number, and a DBNull in any of them skips the
        /// row.
        /// </summary>
        public T WyslijSkladniki<T>(string sql, Connection conn) where T : class
        {

            List<orders.Skladnik> l = new List<orders.Skladnik>();

            Recordset rs = ZrobZapytanie(sql, conn);

            if (rs == null) return (T)Convert.ChangeType(l, typeof(T));
            OleDbDataAdapter da = new OleDbDataAdapter();
            DataTable dt = new DataTable();
            da.Fill(dt, rs);

            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    orders.Skladnik t = new orders.Skladnik();
                    t.ilosc = Convert.ToDouble(dr["ilosc"]);
                    t.pid = Convert.ToInt32(dr["pid"]);
                    t.pid_kompletu = Convert.ToInt32(dr["pid_kompletu"]);
                    t.pid_skladnika = Convert.ToInt32(dr["pid_skladnika"]);

                    l.Add(t);
                }
                catch (Exception e)
                {
                    Program.WriteLogGT(login.nazwa_terminala, "Błąd wysłania skladnika: ", e.Message);
                }
            }

            rs.Close();
            return (T)Convert.ChangeType(l, typeof(T));
        }

        /// <summary>
        /// Adds an extra barcode to t, creating the list on first use. An empty code is ignored. A
        /// code already present is skipped, so the first przelicznik seen for a code wins, and an
        /// unreadable przelicznik becomes 1.
        /// </summary>
        public void ZrobPodKody(string eanDod, object przelicznik, int idTowaru, int id, orders.Towar t)
        {
            if (eanDod != "")
            {
                if (t.kody_dodatkowe == null)
                {
                    t.kody_dodatkowe = new List<orders.Wielokod>();
                }
                else
                {
                    if (t.kody_dodatkowe.Where(q => q.ean_dod == eanDod).Count() > 0) return;
                }

                double Przelicznik = 1;
                try
                {
                    Przelicznik = Convert.ToDouble(przelicznik);
                }
                catch { }
                t.kody_dodatkowe.Add(new orders.Wielokod(eanDod, Przelicznik, idTowaru, id));
            
            }
        }
        /// <summary>
        /// Works like ZrobPodKody for extra units, with duplicates matched by unit name. Example:
        /// rows "opak" with 6 and then "opak" with 12 keep only the 6.
        /// </summary>
        public void ZrobPodJM(object przelicznik, string nazwa, int id, orders.Towar t)
        {
            if (nazwa != "")
            {
                if (t.jm_dodatkowe == null)
                {
                    t.jm_dodatkowe = new List<orders.JMDodatkowa>();
                }
                else
                {
                    if (t.jm_dodatkowe.Where(q => q.nazwa == nazwa).Count() > 0) return;
                }

                double Przelicznik = 1;
                try
                {
                    Przelicznik = Convert.ToDouble(przelicznik);
                }
                catch { }
                t.jm_dodatkowe.Add(new orders.JMDodatkowa(Przelicznik, nazwa, id));

            }
        }

        /// <summary>
        /// Duplicates are matched on the feature link id, not on id_cechy. Unlike the other two
        /// helpers there is no empty check, so every call with a new id adds an entry.
        /// </summary>
        public void ZrobPodCechy(int id, int id_cechy, orders.Towar t)
        {
            if (t.cechy == null)
            {
                t.cechy = new List<orders.CechaTowar>();
            }
            else
            {
                if (t.cechy.Where(q => q.id==id).Count() > 0) return;
            }
            t.cechy.Add(new orders.CechaTowar()
            {
                id = id,
                id_cechy =  id_cechy
            });
        }

        /// <summary>
        /// Opens a static, read-only recordset so the whole result can be copied into a DataTable.
        /// On any failure it logs without a terminal name and returns null, which every Wyslij
        /// method turns into an empty list.
        /// </summary>
        public Recordset ZrobZapytanie(string sql, Connection conn)
        {
            Recordset rs = new Recordset();
            try
            {
                rs.Open(sql, conn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, 1);
                return rs;
            }
            catch (Exception e)
            {
                Program.WriteLogGT(null, "Błąd zapytania SQL", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds one T per row by passing the values of the comma-separated fields in pola, in
        /// that order, to a constructor of T. Example: pola "id, nazwa" calls new T(idValue,
        /// nazwaValue). A failed query returns null rather than an empty list, and a missing field
        /// or constructor throws to the caller.
        /// </summary>
        public List<T> DajSlownik<T>(string sql, Connection conn, string pola) where T : class
        {

            Recordset rs = new Recordset();
            List<T> l = new List<T>();
            try
            {
                rs.Open(sql, conn, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, 1);
            }
            catch
            {
                return null;
            }

            string[] d = pola.Split(',');
            int k = d.Length;

            while (!rs.EOF)
            {
                object[] o = new object[k];

                for (int i = 0; i < k; i++)
                {

                    // Names are trimmed, so spaces after the commas in pola are allowed.
                    o[i] = rs.Fields[d[i].Trim()].Value;

                }

                T t = (T)Activator.CreateInstance(typeof(T), o);

                l.Add(t);

                rs.MoveNext();
            }
            rs.Close();
            return l;
        }



        /// <summary>
        /// Appends a condition to sql in place. Example: "SELECT * FROM t" with "a=1" becomes
        /// "SELECT * FROM t WHERE a=1", and a second call with "b=2" adds " AND b=2".
        /// </summary>
        public static void SqlWhere(ref string sql, string where)
        {
            // The check is case-sensitive and matches "WHERE" anywhere in the text, including
            // inside a subquery, so lowercase "where" gets a second WHERE and an inner WHERE turns
            // the first condition into AND.
            if (!sql.Contains("WHERE"))
            {
                sql = sql + " WHERE ";
            }
            else
            {
                sql = sql + " AND ";
            }
            sql = sql + where;
        }
    }
}
