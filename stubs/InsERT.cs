// Stand-in for InsERT, the COM objects of the Subiekt GT and Navireo ERP (Windows only).
// A plain stand-in: a Subiekt session over a company's SQLite database (schema: subiekt.sql),
// whose data the project reads through Baza.Polaczenie; Navireo, which logs in to SQL Server,
// is not available here. The managers exist only so that the project's code builds.
using System;

namespace InsERT
{
    public enum AutentykacjaEnum { aeSQLAN, aeNTLAN }

    public enum SubiektDokumentEnum
    {
        gtaSubiektDokumentFZ, gtaSubiektDokumentFS, gtaSubiektDokumentPA, gtaSubiektDokumentPZ, gtaSubiektDokumentPZv,
        gtaSubiektDokumentWZ, gtaSubiektDokumentWZv, gtaSubiektDokumentRR, gtaSubiektDokumentRW, gtaSubiektDokumentPW,
        gtaSubiektDokumentRZ, gtaSubiektDokumentRS, gtaSubiektDokumentZK, gtaSubiektDokumentZD, gtaSubiektDokumentZW,
        gtaSubiektDokumentMM
    }

    public class Baza
    {
        public ADODB.Connection Polaczenie;
    }

    public class DanePodmiotu
    {
        public string NIP;
    }

    public class TowaryManager { }
    public class InwentaryzacjaManager { }
    public class KontrahenciManager { }

    public class SuDokumentyManager
    {
        public object DodajPA() { throw new NotSupportedException(); }
        public object DodajPW() { throw new NotSupportedException(); }
        public object DodajPZ() { throw new NotSupportedException(); }
        public object DodajPZv() { throw new NotSupportedException(); }
        public object DodajRR() { throw new NotSupportedException(); }
        public object DodajRW() { throw new NotSupportedException(); }
        public object DodajRZ() { throw new NotSupportedException(); }
        public object DodajRS() { throw new NotSupportedException(); }
        public object DodajWZ() { throw new NotSupportedException(); }
        public object DodajWZv() { throw new NotSupportedException(); }
        public object DodajZK() { throw new NotSupportedException(); }
        public object DodajZD() { throw new NotSupportedException(); }
        public object DodajZW() { throw new NotSupportedException(); }
        public object DodajMM() { throw new NotSupportedException(); }
        public object DodajFS() { throw new NotSupportedException(); }
        public object DodajFZ() { throw new NotSupportedException(); }
        public object DodajDokumentDefiniowalny(SubiektDokumentEnum typ) { throw new NotSupportedException(); }
    }

    public class Dokumenty
    {
        public object Dodaj(SubiektDokumentEnum typ) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// An open Subiekt GT session of one company.
    /// </summary>
    public class Subiekt
    {
        public Baza Baza = new Baza();
        public object MagazynId;
        public TowaryManager TowaryManager = new TowaryManager();
        public InwentaryzacjaManager InwentaryzacjaManager = new InwentaryzacjaManager();
        public SuDokumentyManager SuDokumentyManager = new SuDokumentyManager();
        public KontrahenciManager KontrahenciManager = new KontrahenciManager();
        public Dokumenty Dokumenty = new Dokumenty();

        public Subiekt(ADODB.Connection polaczenie)
        {
            Baza.Polaczenie = polaczenie;
        }

        public DanePodmiotu DanePodmiotu
        {
            get
            {
                var rs = new ADODB.Recordset();
                rs.Open("SELECT NIP FROM DanePodmiotu", Baza.Polaczenie, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, 1);
                var dane = new DanePodmiotu { NIP = rs.EOF ? "" : rs.Fields[0].Value.ToString() };
                rs.Close();
                return dane;
            }
        }

        public void Zakoncz()
        {
            Baza.Polaczenie.Close();
        }
    }

    /// <summary>
    /// Navireo logs in to SQL Server, which this machine does not have.
    /// </summary>
    public class Navireo : Subiekt
    {
        public bool Zajeta;

        public Navireo() : base(null) { }

        public void Zaloguj(string serwer, AutentykacjaEnum aut, string uzytkownik, string haslo, string podmiot, object a, object b, AutentykacjaEnum autUzytkownika, int? uzytkownikId, string uzytkownikHaslo)
        {
            throw new NotSupportedException("Navireo niedostępne");
        }
    }
}
