/*
 * Provides the price list for this backend by reading it from the optimaStatic session's CfgCeny
 * collection instead of the navireo wrapper.
 */
using System;
using InsERT;
using CDNHeal2;
using SerwerGT;
using System.Data;
using CDNBase;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace SerwerGT
{
    public class opCeny : ceny
    {
        public override System.Data.DataTable CenyGM(navireo nic, bool doSzablonu)
        {
            System.Data.DataTable dane = new System.Data.DataTable();
            dane.Columns.Add("pid", System.Type.GetType("System.Int32"));
            dane.Columns.Add("string", System.Type.GetType("System.String"));

                // Both parameters are ignored; only entries with Nieaktywna equal to 0 are kept,
                // with ID going into pid and Nazwa into string.
                CfgCeny ceny = (CfgCeny)optimaStatic.Sesja.CreateObject("CDN.CfgCeny", null);
                foreach (CfgCena c in ceny)
                    if (c.Nieaktywna == 0)
                    {
                        DataRow dr = dane.NewRow();
                        dr["pid"] = c.ID;
                        dr["string"] = c.Nazwa;
                        dane.Rows.Add(dr);
                    }

            return dane;
        }

        public override System.Data.DataTable WszystkieCenyNaDokument(navireo SubGT)
        {
            // Returns null instead of a table, so callers must check for null.
            return null;
        }
    }
}
