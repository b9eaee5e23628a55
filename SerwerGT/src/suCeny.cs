/*
 * Builds Subiekt price lists as pid/string tables from the price-name columns of tw_Parametr.
 * CenyGM gives the named prices, and WszystkieCenyNaDokument adds fixed document price rules on
 * top. pid 0 is "Kartotekowa", 1–8 are the named prices, and 11–18 are their netto variants in
 * template mode. Negative numbers, 20 and 21 are the document rules.
 */
using System;
using System.Linq;
using System.Data;
using ADODB;

namespace SerwerGT
{
    public class suCeny: ceny
    {
        public override DataTable CenyGM(navireo SubGT,bool doSzablonu)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("pid", Type.GetType("System.Int32"));
            dt.Columns.Add("string", Type.GetType("System.String"));

            ADODB.Recordset rs = new Recordset();
            string SQLCommand = "select twp_NazwaCeny1, twp_NazwaCeny2, twp_NazwaCeny3, twp_NazwaCeny4, twp_NazwaCeny5, twp_NazwaCeny6";
            SQLCommand += ",twp_NazwaCeny7, twp_NazwaCeny8, twp_NazwaCeny9, twp_NazwaCeny10 from tw_Parametr";
            rs.Open(SQLCommand, SubGT.Polaczenie, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockUnspecified, 0);
            System.Data.OleDb.OleDbDataAdapter oda = new System.Data.OleDb.OleDbDataAdapter();
            DataTable rst = new DataTable();

            // Copies the ADODB recordset into a DataTable; rst.Rows[0] below expects tw_Parametr
            // to have a row.
            oda.Fill(rst, rs);
            dt.NewRow();
            // Template mode adds a blank pid -1 choice before "Kartotekowa".
            if (doSzablonu) dt.Rows.Add(-1, "");

            dt.Rows.Add(0, "Kartotekowa");

            // i runs from 1 to 8 and reads columns 0–7 (twp_NazwaCeny1..8); pid equals the price
            // number and empty names are skipped. For example, "Hurt" in column 1 gives pid 2,
            // shown as "Hurt - brutto" in template mode.
            for (int i = 1; i < 9; i++)
            {
                string s = rst.Rows[0][i - 1].ToString();
                if (s == "") continue;
                DataRow dr = dt.NewRow(); dr["pid"] = i; dr["string"] = s + (doSzablonu ? " - brutto" : "");
                dt.Rows.Add(dr);

            }
            if (doSzablonu)
            {
                // Netto copies take pid i+10, so "Hurt" as price 2 also gives pid 12 "Hurt-netto".
                for (int i = 1; i < 9; i++)
                {
                    string s = rst.Rows[0][i - 1].ToString();
                    if (s == "") continue;
                    DataRow dr = dt.NewRow(); dr["pid"] = i+10; dr["string"] = s + "-netto";
                    dt.Rows.Add(dr);
                }
            }
            rs.Close();
            return dt;
        }

        public override DataTable WszystkieCenyNaDokument(navireo SubGT)
        {
            // Passing false leaves out the -1 blank entry and the suffixes, so -1 below can mean
            // the last delivery price without a clash.
            DataTable dt = CenyGM(SubGT, false);
            dt.Rows.Add(-1, "Cena z ostatniej dostawy");
            dt.Rows.Add(-2, "Średnia ważona cena z istniejących dostaw");
            dt.Rows.Add(-3, "Średnia arytmetyczna cena z istniejących dostaw");
            dt.Rows.Add(-4, "Cena z najstarszej, istniejącej dostawy");
            dt.Rows.Add(-5, "Cena z najmłodszej, istniejącej dostawy");
            dt.Rows.Add(-6, "Minimalna cena z istniejących dostaw");
            dt.Rows.Add(-7, "Maksymalna cena z istniejących dostaw");
            dt.Rows.Add(-8, "Minimalna cena dostawy");
            dt.Rows.Add(-9, "Maksymalna cena dostawy");
            dt.Rows.Add(-10, "Ostatnia cena sprzedaży");
            dt.Rows.Add(-11, "Ostatnia cena sprzedaży kontrahenta");
            dt.Rows.Add(-12, "Ostatnia cena zakupu");
            dt.Rows.Add(-13, "Ostatnia cena zakupu kontrahenta");
            dt.Rows.Add(-14, "Ostatnia cena przychodu");
            dt.Rows.Add(20, "Cena domyślna");
            dt.Rows.Add(21, "Cena z kolektora");
            // The sort applies to DefaultView only; dt.Rows, which PobierzCeny iterates, keeps
            // insertion order.
            dt.DefaultView.Sort = "pid desc";
            return dt;
        }
    }
}
