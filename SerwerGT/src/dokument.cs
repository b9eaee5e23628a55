using ADODB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace SerwerGT
{
    public class dokument
    {
        public List<orders.Dokument> WypelnijDokumenty(string sql)
        {
             Recordset rs = new RecordsetClass();
                rs.Open(sql, optimaStatic.Sesja.Connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, 1);
                //dokumenty
                OleDbDataAdapter da = new OleDbDataAdapter();
                DataTable dt = new DataTable();
                da.Fill(dt, rs);
                rs.Close();

                List<orders.Dokument> dokumenty = new List<orders.Dokument>();
                foreach (DataRow r in dt.Rows)
                {
                    dokumenty.Add(new orders.Dokument()
                    {
                        data = Convert.ToDateTime(r["data"]).ToString("yyyy-MM-dd"),
                        id = Convert.ToInt32(r["id"]),
                        id_kontrahenta = Convert.ToInt32(r["id_kontrahenta"]),
                        id_magazynu = Convert.ToInt32(r["id_magazynu"]),
                        id_typ = Convert.ToInt32(r["id_typ"]),
                        nr = r["nr"].ToString(),
                        id_magazynu_do = Convert.ToInt32(r["id_magazynu_do"]),
                        uwagi = r["uwagi"].ToString()
                    });
                }
                return dokumenty;
        }
    }
}
