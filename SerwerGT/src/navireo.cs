/*
 * Wraps two COM session objects, subNV and subGT, and routes every member to one of them according
 * to the static Program.navireo flag read on each call. In navireo mode Login looks up the
 * application user's id over plain SqlClient and then creates and logs in subNV. In the other mode
 * the session must be handed in through InitSubiekt. The forwarding members dereference the
 * selected field without checks, so Login or InitSubiekt must run before them. The flag must also
 * keep the same value until Logout. DokDodaj is the only member that does more than forward: it
 * turns a document type into the matching creation call.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;



namespace SerwerGT
{
    public class navireo
    {
        /// <summary>
        /// Created by Login and released and nulled by Logout; read only while Program.navireo is
        /// true.
        /// </summary>
        InsERT.Navireo subNV = null;
        /// <summary>
        /// Supplied from outside through InitSubiekt and never created here; Logout calls Zakoncz
        /// on it but neither releases nor clears it.
        /// </summary>
        InsERT.Subiekt subGT = null;

        /// <summary>
        /// Returns the ADODB connection of whichever session is active, so it is valid only after
        /// Login or InitSubiekt.
        /// </summary>
        public ADODB.Connection Polaczenie
        {
            get
            {
                if (Program.navireo)
                    return subNV.Baza.Polaczenie;
                else
                    return subGT.Baza.Polaczenie;
            }
        }

        /// <summary>
        /// Passed through in both directions as an untyped object, so any type conversion is left
        /// to the COM side.
        /// </summary>
        public object MagazynId
        {
            get
            {
                if (Program.navireo)
                    return subNV.MagazynId;
                else
                    return subGT.MagazynId;
            }
            set
            {
                if (Program.navireo)
                    subNV.MagazynId = value;
                else
                    subGT.MagazynId = value;
            }
        }

        /// <summary>
        /// Like the other manager properties below, it returns the manager of the active session as
        /// is, with no caching or null check.
        /// </summary>
        public InsERT.TowaryManager TowaryManager
        {
            get
            {
                if (Program.navireo)
                    return subNV.TowaryManager;
                else
                    return subGT.TowaryManager;
            }
        }

        /// <summary>
        /// Releases the COM reference only in navireo mode and only for a non-null object; in the
        /// other mode nothing happens. The caller's variable still points at the released object
        /// afterwards, so it must not be used again.
        /// </summary>
        public void Finally(object o)
        {
            if (Program.navireo && o != null)
            {
                Marshal.ReleaseComObject(o);
                o = null;
            }
        }

        /// <summary>
        /// Valid only in navireo mode: it resolves the user id first and creates the COM session
        /// only after that lookup succeeds.
        /// </summary>
        public threadServer.Err Login(orders.Login login)
        {
            // Subiekt mode gets a bare Exception here, because its session arrives through
            // InitSubiekt.
            if (!Program.navireo)
                throw new Exception();

            // This choice affects only the lookup connection below; aut is overwritten before
            // Zaloguj.
            InsERT.AutentykacjaEnum aut = login.autentykacja ? InsERT.AutentykacjaEnum.aeNTLAN : InsERT.AutentykacjaEnum.aeSQLAN;
            string serwer = opcje.o.serwerSQL;
            string uzytkownik = opcje.o.userSQL;

            // Returns error code 13 before any connection is attempted.
            if (String.IsNullOrEmpty(serwer))
                return new threadServer.Err("Nie wpisany serwer SQL w ustawieniach sieci", 13);
            if (String.IsNullOrEmpty(uzytkownik))
                uzytkownik = "sa";

            try
            {
                var builder = new System.Data.SqlClient.SqlConnectionStringBuilder();
                builder.DataSource = serwer;

                if (aut == InsERT.AutentykacjaEnum.aeNTLAN)
                    builder.IntegratedSecurity = true;
                else
                {
                    builder.UserID = uzytkownik;
                    // A null password becomes "" for the connection string, but Zaloguj below
                    // receives opcje.o.hasloSQL as it is.
                    builder.Password = opcje.o.hasloSQL == null ? "" : opcje.o.hasloSQL;
                }
                // The podmiot name is used as the database (initial catalog).
                builder.InitialCatalog = login.podmiot;

                // Stays null when no row matches, and that null is passed on to Zaloguj.
                int? uz_id = null;
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(builder.ConnectionString))
                {
                    con.Open();
                    System.Text.StringBuilder stBld = new System.Text.StringBuilder();
                    // Finds the user whose address record has the given full name and address type
                    // 15; values go in as parameters, not by concatenation.
                    stBld.Append("SELECT uz_Id FROM pd_Uzytkownik LEFT JOIN adr__Ewid ");
                    stBld.Append("ON uz_Id = adr_IdObiektu WHERE adr_NazwaPelna = @adr_NazwaPelna AND adr_TypAdresu = @adr_TypAdresu;");

                    using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(stBld.ToString(), con))
                    {
                        cmd.Parameters.AddWithValue("@adr_NazwaPelna", login.uzytkownik);
                        cmd.Parameters.AddWithValue("@adr_TypAdresu", 15);
                        using (System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // Only the first row is read, so if several users share a name the
                            // first one returned wins.
                            if (dr.Read())
                            {
                                uz_id = Convert.ToInt32(dr["uz_Id"]);
                            }
                        }
                    }
                    con.Close();
                }


                subNV = new InsERT.Navireo();
                // The COM login always uses SQL authentication with uzytkownik and hasloSQL, even
                // when the lookup above used Windows authentication.
                aut = InsERT.AutentykacjaEnum.aeSQLAN;
                subNV.Zaloguj(serwer, aut, uzytkownik, opcje.o.hasloSQL, login.podmiot, null, null, InsERT.AutentykacjaEnum.aeSQLAN, uz_id, login.uzytkownikHaslo);
            }
            catch (Exception ex)
            {
                // Any failure, whether in the SQL lookup, the COM creation or Zaloguj, becomes
                // error code 1 carrying the exception message.
                return new threadServer.Err(ex.Message, 1);
            }

            return new threadServer.Err();
        }

        public void Logout()
        {
            if (Program.navireo)
            {
                while (subNV.Zajeta) ;
                subNV.Zakoncz();
                // After this, every navireo-mode member throws on the null field until Login runs
                // again.
                Marshal.ReleaseComObject(subNV);
                subNV = null;
            }
            else
            {
                try
                {
                    // Errors from ending the session are swallowed, and subGT stays assigned
                    // afterwards.
                    subGT.Zakoncz();
                }
                catch { }
            }
        }

        public InsERT.DanePodmiotu DanePodmiotu
        {
            get
            {
                if (Program.navireo)
                    return subNV.DanePodmiotu;
                else
                    return subGT.DanePodmiotu;
            }
        }

        /// <summary>
        /// Must be called before any member is used in Subiekt mode; the object's lifetime stays
        /// with the caller.
        /// </summary>
        public void InitSubiekt(InsERT.Subiekt subGT)
        {
            this.subGT = subGT;
        }

        public InsERT.InwentaryzacjaManager InwentaryzacjaManager
        {
            get
            {
                if (Program.navireo)
                    return subNV.InwentaryzacjaManager;
                else
                    return subGT.InwentaryzacjaManager;
            }
        }

        public InsERT.SuDokumentyManager SuDokumentyManager
        {
            get
            {
                if (Program.navireo)
                    return subNV.SuDokumentyManager;
                else
                    return subGT.SuDokumentyManager;
            }
        }

        /// <summary>
        /// Creates a new document of the requested type in the active session.
        /// </summary>
        public object DokDodaj(InsERT.SubiektDokumentEnum typ)
        {
            object o = null;

            if (Program.navireo)
            {
                // Each of the 16 listed types maps to its own DodajXX call; for example
                // gtaSubiektDokumentFS ends up in DodajFS().
                switch (typ)
                {
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentPA:
                        o = subNV.SuDokumentyManager.DodajPA();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentPW:
                        o = subNV.SuDokumentyManager.DodajPW();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentPZ:
                        o = subNV.SuDokumentyManager.DodajPZ();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentPZv:
                        o = subNV.SuDokumentyManager.DodajPZv();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentRR:
                        o = subNV.SuDokumentyManager.DodajRR();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentRW:
                        o = subNV.SuDokumentyManager.DodajRW();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentRZ:
                        o = subNV.SuDokumentyManager.DodajRZ();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentRS:
                        o = subNV.SuDokumentyManager.DodajRS();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentWZ:
                        o = subNV.SuDokumentyManager.DodajWZ();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentWZv:
                        o = subNV.SuDokumentyManager.DodajWZv();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentZK:
                        o = subNV.SuDokumentyManager.DodajZK();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentZD:
                        o = subNV.SuDokumentyManager.DodajZD();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentZW:
                        o = subNV.SuDokumentyManager.DodajZW();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentMM:
                        o = subNV.SuDokumentyManager.DodajMM();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentFS:
                        o = subNV.SuDokumentyManager.DodajFS();
                        break;
                    case InsERT.SubiektDokumentEnum.gtaSubiektDokumentFZ:
                        o = subNV.SuDokumentyManager.DodajFZ();
                        break;
                    default:
                        // Any other type goes to DodajDokumentDefiniowalny with the enum value
                        // unchanged.
                        o = subNV.SuDokumentyManager.DodajDokumentDefiniowalny(typ);
                        break;
                }
            }
            else
                o = subGT.Dokumenty.Dodaj(typ);


            return o;
        }       

        /// <summary>
        /// Returns the contractor manager typed as object, so callers must cast it themselves.
        /// </summary>
        public object Kontrahenci
        {
            get
            {
                if (Program.navireo)
                    return subNV.KontrahenciManager;
                else
                    return subGT.KontrahenciManager;
            }
        }


    }
}
