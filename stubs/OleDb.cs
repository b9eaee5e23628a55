// Stand-in for System.Data.OleDb.OleDbDataAdapter, whose Fill of a DataTable from an ADO recordset
// Mono does not implement; the recordset is the ADODB stand-in's (stubs/ADODB.cs). Compiled into
// SerwerGT itself (SerwerGT/SerwerGT.csproj): in stubs.dll it would be ambiguous with
// System.Data's class of the same name, while in the project's own compilation it is taken first.

namespace System.Data.OleDb
{
    public class OleDbDataAdapter
    {
        /// <summary>
        /// Adds the recordset's rows, from its current one to the end, as its Fields give them;
        /// answers the number of rows added.
        /// </summary>
        public int Fill(DataTable dataTable, object ADODBRecordSet)
        {
            var rs = (ADODB.Recordset)ADODBRecordSet;
            for (int i = 0; i < rs.Fields.Count; i++)
                if (!dataTable.Columns.Contains(rs.Fields[i].Name)) dataTable.Columns.Add(rs.Fields[i].Name, typeof(object));
            int n = 0;
            for (; !rs.EOF; rs.MoveNext(), n++)
            {
                DataRow r = dataTable.NewRow();
                for (int i = 0; i < rs.Fields.Count; i++) r[rs.Fields[i].Name] = rs.Fields[i].Value;
                dataTable.Rows.Add(r);
            }
            return n;
        }
    }
}
