// Stand-in for ADODB, Microsoft's COM data library (not available outside Windows).
// A small working replacement: Recordset.Open really runs the SQL through System.Data.SQLite
// on the database file of a Connection, with the T-SQL forms of the project's SQL taken as SQL
// Server takes them.
// Integers come back as Int32 and reals as Decimal, as SQL Server's int and numeric columns do.
using System;
using System.Data;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace ADODB
{
    public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenForwardOnly = 0, adOpenKeyset = 1, adOpenDynamic = 2, adOpenStatic = 3 }
    public enum LockTypeEnum { adLockUnspecified = -1, adLockReadOnly = 1, adLockPessimistic = 2, adLockOptimistic = 3, adLockBatchOptimistic = 4 }

    /// <summary>
    /// A SQLite database file; its tables are reachable also as CDN.table, as the ERP's SQL names them.
    /// </summary>
    public class Connection
    {
        public SQLiteConnection Polaczenie;

        public Connection(string plik)
        {
            if (!System.IO.File.Exists(plik))
                throw new System.IO.FileNotFoundException("Brak bazy: " + plik);
            Polaczenie = new SQLiteConnection(string.Format("Data Source={0};version=3;", plik));
            Polaczenie.Open();
            var cmd = new SQLiteCommand("ATTACH DATABASE @plik AS CDN", Polaczenie);
            cmd.Parameters.AddWithValue("@plik", plik);
            cmd.ExecuteNonQuery();
        }

        public void Close()
        {
            Polaczenie.Close();
        }
    }

    public class Field
    {
        internal DataColumn kolumna;
        internal DataRow wiersz;
        public string Name { get { return kolumna.ColumnName; } }
        public object Value
        {
            get
            {
                if (wiersz == null) throw new InvalidOperationException("BOF lub EOF");
                object v = wiersz[kolumna];
                if (v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue) v = (int)(long)v;
                if (v is double) v = Convert.ToDecimal(v);
                return v;
            }
        }
    }

    public class Fields
    {
        internal DataTable tabela;
        internal DataRow wiersz;
        public int Count { get { return tabela == null ? 0 : tabela.Columns.Count; } }
        public Field this[object nazwa]
        {
            get
            {
                DataColumn k = tabela == null ? null : nazwa is int ? tabela.Columns[(int)nazwa] : tabela.Columns[nazwa.ToString()];
                if (k == null) throw new IndexOutOfRangeException("Brak pola: " + nazwa);
                return new Field { kolumna = k, wiersz = wiersz };
            }
        }
    }

    public class Recordset
    {
        DataTable dane;
        int pozycja;
        public Fields Fields = new Fields();

        /// <summary>
        /// A SELECT is read whole; any other statement is executed.
        /// </summary>
        public void Open(string sql, object polaczenie, CursorTypeEnum kursor, LockTypeEnum blokada, int opcje)
        {
            sql = SqlServera(sql);
            var cmd = new SQLiteCommand(sql, ((Connection)polaczenie).Polaczenie);
            dane = new DataTable();
            if (sql.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
                new SQLiteDataAdapter(cmd).Fill(dane);
            else
                cmd.ExecuteNonQuery();
            Ustaw(0);
        }

        /// <summary>
        /// The T-SQL forms that SQLite does not read, taken as SQL Server takes them:
        /// SELECT TOP(n) as a row limit, a number written against AS ("23.0AS"),
        /// CONVERT(varchar(n), date, 120) as the first n characters of yyyy-mm-dd hh:mi:ss (the form
        /// the dates are stored in) and RIGHT(text, n) as the last n characters.
        /// </summary>
        static string SqlServera(string sql)
        {
            var top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s*\(\s*(\d+)\s*\)", RegexOptions.IgnoreCase);
            if (top.Success) sql = "SELECT" + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            sql = Regex.Replace(sql, @"\bCONVERT\s*\(\s*varchar\s*\(\s*(\d+)\s*\)\s*,\s*([\w.]+)\s*,\s*120\s*\)", "substr($2, 1, $1)", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bRIGHT\s*\(\s*([\w.]+)\s*,\s*(\d+)\s*\)", "substr($1, -$2)", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\b(\d+(\.\d+)?)AS\b", "$1 AS", RegexOptions.IgnoreCase);
        }

        void Ustaw(int p)
        {
            pozycja = p;
            Fields.tabela = dane;
            Fields.wiersz = pozycja < dane.Rows.Count ? dane.Rows[pozycja] : null;
        }

        public bool EOF { get { return dane == null || pozycja >= dane.Rows.Count; } }

        public void MoveFirst()
        {
            if (dane == null || dane.Rows.Count == 0) throw new InvalidOperationException("BOF lub EOF");
            Ustaw(0);
        }

        public void MoveNext()
        {
            if (EOF) throw new InvalidOperationException("BOF lub EOF");
            Ustaw(pozycja + 1);
        }

        public void Close()
        {
            dane = null;
            Fields.tabela = null;
            Fields.wiersz = null;
        }
    }

    public class RecordsetClass : Recordset { }
}
