/*
 * Wraps one SQLite connection to konfig.db and offers helpers that run commands, fetch a single
 * value or fill a DataTable, each with positional @p0, @p1… parameters. The database is built from
 * konfig.sql next to the program when it has no konfig table. The static db field exposes the
 * instance to other classes, so the constructor must run before anything uses DB.db, and OpenDB
 * must run before any query. The helpers report errors through return values (0, -1, null) instead
 * of throwing. Convert brings the schema up to verDB from the version stored in opcje.o.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Data;
using System.Data.Common;

namespace SerwerGT
{
    public class DB
    {
        /// <summary>
        /// Set by the constructor to the newest instance; szablony reads and writes through it.
        /// </summary>
        public static DB db;
        SQLiteConnection ConnectionToDB;
        /// <summary>
        /// Schema version that Convert upgrades to; raise it together with a new step in Convert.
        /// </summary>
        int verDB = 2;
        /// <summary>
        /// One adapter is shared by every GetDTFromDB call, and each call replaces its
        /// SelectCommand.
        /// </summary>
        SQLiteDataAdapter SQA = new SQLiteDataAdapter();
        /// <summary>
        /// Reset to the current time after each successful command or query.
        /// </summary>
        DateTime LastTimeErr = DateTime.Now;

        public DB()
        {
            db = this;
        }

        public Boolean OpenDB()
        {
            // Default location is under the machine-wide application data folder; Program.dev
            // switches to konfig.db in the working directory.
            string PathToDB = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\telnelix_soft\\XMAG\\konfig.db";
            try
            {
                if (Program.dev)
                {
                    PathToDB = "konfig.db";
                }
                ConnectionToDB = new SQLiteConnection(String.Format("Data Source={0};version={1};", PathToDB, 3));
                ConnectionToDB.Open();
                // A null here means the konfig table is not in sqlite_master or the query itself
                // failed; either case runs the konfig.sql script.
                if (GetValueSQL("SELECT name FROM sqlite_master WHERE name = 'konfig'") == null)
                    SQLCmd(System.IO.File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "konfig.sql")));
            }
            catch (Exception e)
            {
                // Errors are only logged; the method returns true in every case.
                Program.WriteLogGT("", "Błąd otwarcia bazy: "+PathToDB, e.Message);
            }
            return true;
        }

        /// <summary>
        /// Returns the affected row count. On an exception it returns -1 when the message mentions
        /// a unique constraint and 0 otherwise, so 0 covers both "no rows matched" and a failure.
        /// szablony.Save relies on 0 to switch to INSERT.
        /// </summary>
        public int SQLCmd(String Command, params object[] p)
        {
            try
            {
                using (SQLiteCommand cmd = Polecenie(Command, p))
                {
                    int ile = cmd.ExecuteNonQuery();
                    LastTimeErr = DateTime.Now;
                    return ile;
                }
            }
            catch(Exception e)
            {
                if (e.Message.ToLower().Contains("unique")) return -1;
                return 0;
            }
        }

        /// <summary>
        /// Returns the first column of the first row; null comes back both when no row is found and
        /// when the command throws.
        /// </summary>
        public object GetValueSQL(String Command, params object[] p)
        {
            using (SQLiteCommand cmd = Polecenie(Command, p))
            try
            {
                var wartosc = cmd.ExecuteScalar();
                LastTimeErr = DateTime.Now;
                return wartosc;
                
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an empty table when nothing matches, and null after logging an error, so callers
        /// must check for null.
        /// </summary>
        public DataTable GetDTFromDB(String SQLCommand, params object[] p)
        {
            DataTable dt = new DataTable();
            try
            {
                
                SQA.SelectCommand = Polecenie(SQLCommand, p);
                
                SQA.Fill(dt);
                
                   

                LastTimeErr = DateTime.Now;
                
                
            }
            catch (Exception e)
            {
                Program.WriteLogGT("","DB-Error", e.Message);
                return null;
            }
            return dt;
        }

        /// <summary>
        /// The values p are the parameters @p0, @p1, ... of the command.
        /// </summary>
        SQLiteCommand Polecenie(String Command, object[] p)
        {
            SQLiteCommand cmd = new SQLiteCommand(Command, ConnectionToDB);
            // Values are matched by position: p[0] binds to @p0 and p[1] to @p1. The caller
            // disposes the returned command.
            for (int i = 0; i < p.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, p[i]);
            return cmd;
        }

        public void CloseConnectionDB()
        {
            // Skips the close when OpenDB never created a connection.
            if(ConnectionToDB!=null)
                ConnectionToDB.Close();
        }


        /// <summary>
        /// Runs through SQLCmd, so a failed BEGIN is swallowed; each call needs a matching
        /// EndTransaction or Rollback on the same connection.
        /// </summary>
        public void BeginTransaction()
        {
            SQLCmd("BEGIN;");

        }

        public void EndTransaction()
        {
            SQLCmd("COMMIT;");
        }

        public void Rollback()
        {
            SQLCmd("ROLLBACK;");
        }

        /// <summary>
        /// Rebuilds the database file. On error it shows a message box and returns false, while the
        /// other helpers stay silent.
        /// </summary>
        public bool Vacuum()
        {
            using (SQLiteCommand cmd = new SQLiteCommand(ConnectionToDB))
            {
                cmd.CommandText = "vacuum;";
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Błąd pakowania\n\n" + e.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs each step above the stored version, up to verDB. CREATE errors are ignored and the
        /// version is still saved.
        /// </summary>
        public void Convert()
        {

            // Steps are cumulative: a stored 0 runs both CREATE steps, a stored 1 runs only the
            // second, and a stored 2 skips the block. A new step goes here in version order.
            if (opcje.o.verDB < verDB)
            {
                if (opcje.o.verDB < 1)
                {
                    string sql = "CREATE TABLE flagi_pola_wlasne ( ";
                    sql += "[nazwa] varchar(100), ";
                    sql += "[typ] int, ";
                    sql += "[podmiot] varchar(100), ";
                    sql += "[pid] integer PRIMARY KEY AUTOINCREMENT NOT NULL";
                    sql += ");";

                    SQLCmd(sql);
                }
                if (opcje.o.verDB < 2)
                {
                    string sql = "CREATE TABLE zuzycie_zamowienia ( ";
                    sql += "[typ_dok] varchar(2), ";
                    sql += "[ilosc] numeric(18,3), ";
                    sql += "[id] int, ";
                    sql += "[pid] integer PRIMARY KEY AUTOINCREMENT NOT NULL";
                    sql += ");";
                    SQLCmd(sql);
                }

                // The version is saved even when a CREATE failed, because SQLCmd does not throw.
                opcje.o.verDB = verDB;
                opcje.Save(new { opcje.o.verDB });
            }

        }
    }
}
