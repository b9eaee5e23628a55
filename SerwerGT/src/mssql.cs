/*
 * Holds SQL Server connection settings and reads lists from the server. The static server and user
 * are shared by all instances and are set by ReadFromXML, either from the options or from the XML
 * file at opcje.o.pathXML; SetServerPath calls it only for Subiekt. GetUsers and GetListOfDB
 * connect using those values and the instance's pass, log any failure and return null instead of
 * throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net.Sockets;
using System.Xml;

namespace SerwerGT
{
    public class mssql
    {
        /// <summary>
        /// Shared by every instance; it stays null until ReadFromXML sets it.
        /// </summary>
        public static string server;
        /// <summary>
        /// Read from the options when the instance is created, with null replaced by an empty
        /// string. A later change to hasloSQL does not reach an existing instance.
        /// </summary>
        private string pass = opcje.o.hasloSQL == null ? "" : opcje.o.hasloSQL;
        public static string user = "sa";
        public string podmiot;
        public void SetServerPath()
        {        
            // Only Subiekt reads the settings here, and errors are logged rather than rethrown.
            if (Program.jakiGM == Program.JakiGM.Subiekt)
            {
                try
                {
                    ReadFromXML();
                }
                catch (Exception e) { Program.WriteLogGT("", "Błąd odczytu pliku: " + opcje.o.pathXML, e.Message); }
            }


        }
        public DataTable GetUsers()
        {
            DataTable rr = new DataTable();
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = server;
                builder.UserID = user;
                builder.Password = pass;
                builder.InitialCatalog = this.podmiot;
                // When autentykacja is true, the Windows account is used and SqlClient ignores
                // UserID and Password.
                builder.IntegratedSecurity = opcje.o.autentykacja;
                // For Optima, operators come from the cdn_konfig database instead of podmiot.
                if (Program.jakiGM == Program.JakiGM.Optima)
                    builder.InitialCatalog = opcje.o.cdn_konfig;


                using (SqlConnection conn = new SqlConnection(builder.ConnectionString))
                {
                    conn.Open();
                    string sql = "";
                    // For any other product, sql stays empty, executing the command fails, and the
                    // method returns null.
                    switch (Program.jakiGM)
                    {
                        case Program.JakiGM.Subiekt:
                            // Returns active users only, and a null warehouse id becomes 0 so that
                            // id_mag is always numeric.
                            sql = "SELECT (uz_Nazwisko + ' ' + uz_Imie) AS nazwa, CASE WHEN uz_IdMagazynu IS NULL THEN 0 ELSE uz_IdMagazynu END AS id_mag, uz_Id AS id "
                               + "FROM pd_Uzytkownik WHERE uz_Status = 1";
                            break;
                        case Program.JakiGM.Optima:
                            // For Optima, id_mag is a constant 0.
                            sql = "SELECT Ope_Kod AS nazwa, 0 AS id_mag,Ope_OpeId AS id FROM CDN.Operatorzy";
                            break;                        
                    }


                    using (SqlCommand comm = new SqlCommand(sql, conn))
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter(comm))
                        {
                            adapter.Fill(rr);
                        }
                    }
                    conn.Close();
                }
                return rr;
            }
            catch (Exception e) { Program.WriteLogGT("", String.Format( "Błąd logowania do MSSQL server: {0}, user: {1}, auten: {2}", server, user, opcje.o.autentykacja), e.Message); }

            // Reached only after an exception, which has already been logged.
            return null;
        }

        public DataTable GetListOfDB()
        {
            try
            {
                using (SqlConnection con = new SqlConnection(String.Format("Data Source={0}; Integrated Security={3}; user id={1}; password={2}", server, user, pass, opcje.o.autentykacja)))
                {
                    con.Open();
                    // Returns one row per database on the server; this connection string selects
                    // no catalog.
                    DataTable dt = con.GetSchema("Databases");
                    con.Close();
                    return dt; 
                }
            }
            catch (Exception e) { Program.WriteLogGT("", String.Format("Błąd logowania do MSSQL server: {0}, user: {1}, auten: {2}", server, user, opcje.o.autentykacja), e.Message); }

            return null;
        }



        public static void ReadFromXML()
        {
            // Options take precedence: with Navireo or a non-empty serwerSQL, the XML file is not
            // read, and an empty user falls back to sa.
            if (Program.navireo || !(String.IsNullOrEmpty(opcje.o.serwerSQL))) // parametry dla Navireo
            {
                server = opcje.o.serwerSQL;
                user = opcje.o.userSQL;
                if (String.IsNullOrEmpty(user))
                    user = "sa";

                if (string.IsNullOrEmpty(server))
                {
                    Program.WriteLog("Brak nazwy serwera SQL");
                }
            }
            else
            {
                try
                {
                    using (XmlReader xml = XmlReader.Create(opcje.o.pathXML))
                    {
                        // ReadToFollowing only moves forward, so sql_login must come after
                        // sql_server in the file.
                        xml.ReadToFollowing("sql_server");
                        server = xml.ReadElementString();
                        xml.ReadToFollowing("sql_login");
                        // Keeps the part before the first backslash; for example, a login X\Y
                        // gives X.
                        user = xml.ReadElementString().Split('\\')[0];
                    }
                }
                catch
                {
                    // The failure is logged and not rethrown, so server or user may keep earlier
                    // values.
                    Program.WriteLog(String.Format("Brak lub zły format pliku; {0}", opcje.o.pathXML));
                }
            }
        }

    }
}
