/*
 * Reads and writes warehouse documents through the Optima session in optimaStatic.Sesja.
 * PobierzListeDokumentow picks document headers by an SQL filter. PobierzDokumenty reloads each
 * listed id through CDN.DokumentyHaMag to return headers with their lines. ZrobDokumnet creates a
 * new document, Kompletuj brings a stored document's lines into line with an incoming list, and
 * AIP builds an inventory sheet from incoming lines. Each writing method changes objects in the
 * session and then calls Sesja.Save. Failures caught inside their try blocks are logged through
 * Program.WriteLogGT and put into the returned Err instead of being thrown on.
 */
using ADODB;
using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using static SerwerGT.orders;
using CDNBase;
using ProtoBuf;
using InsERT;
using CDNHeal;
using CDNTwrb1;
using CDNHlmn;
using System.Data.SQLite;

namespace SerwerGT
{
    public class opDokument : dokument
    {

        /// <summary>
        /// Each filter set in pd adds one condition through towary.SqlWhere, which takes sql by
        /// ref. Empty dates and ids of 0 or below add nothing. Dates are compared as text against
        /// CONVERT style 120, so they must use the same year-month-day form to order correctly.
        /// Single quotes are doubled before a date goes into the query.
        /// </summary>
        public List<Dokument> PobierzListeDokumentow(ParamDokumenty pd)
        {
            var sql = "";
            if (!String.IsNullOrEmpty(pd.data_od)) towary.SqlWhere(ref sql, String.Format("CONVERT(varchar(10),TrN_DataDok,120) >= '{0}'", pd.data_od.Replace("'", "''")));
            if (!String.IsNullOrEmpty(pd.data_do)) towary.SqlWhere(ref sql, String.Format("CONVERT(varchar(10),TrN_DataDok,120) <= '{0}'", pd.data_do.Replace("'", "''")));
            if (pd.id_kontrahenta > 0) towary.SqlWhere(ref sql, String.Format("TrN_OdbId={0}", pd.id_kontrahenta));
            if (pd.id_magazynu > 0) towary.SqlWhere(ref sql, String.Format("Trn_MagZrdId={0}", pd.id_magazynu));
            if (pd.id_typ > 0) towary.SqlWhere(ref sql, String.Format("TrN_TypDokumentu={0}", pd.id_typ));
            if (pd.nr > 0) towary.SqlWhere(ref sql, String.Format("TrN_NumerNr={0}", pd.nr));

            // The CASE turns a header with no target warehouse into id_magazynu_do 0. The aliases
            // carry the Dokument field names used by the rest of the class.
            string sql2 = "SELECT TrN_TrNId AS id,CONVERT(varchar(10),TrN_DataDok,120) AS data,TrN_TypDokumentu AS id_typ,Trn_MagZrdId AS id_magazynu,TrN_OdbId AS id_kontrahenta,CASE WHEN Trn_MagDocId IS NULL THEN 0 ELSE Trn_MagDocId END AS id_magazynu_do,TrN_Opis AS uwagi,TrN_NumerPelny AS nr ";
            sql2 += string.Format("FROM CDN.TraNag {0} ", sql);
            sql2 += "ORDER BY TrN_TrNId";

            return WypelnijDokumenty(sql2);
        }

        /// <summary>
        /// Only the id of each entry in pd is read. Every header and line value returned comes from
        /// the document loaded again from the session, not from the input.
        /// </summary>
        public List<Dokument> PobierzDokumenty(List<Dokument> pd)
        {
            var dokumenty = new List<Dokument>();
            DokumentyHaMag dmc = (DokumentyHaMag)optimaStatic.Sesja.CreateObject("CDN.DokumentyHaMag", null);
            foreach (Dokument d in pd)
            {
                DokumentHaMag dok = (DokumentHaMag)dmc[String.Format("TrN_TrNId={0}", d.id)];
                Dokument oD = new Dokument();
                oD.data = dok.DataDok.ToString("yyyy-MM-dd");
                oD.id = dok.ID;
                oD.id_kontrahenta = dok.Odbiorca.ID;
                oD.id_magazynu = dok.MagazynZrodlowyID;
                oD.id_magazynu_do = dok.MagazynDocelowyID;
                oD.nr = dok.NumerPelny;
                oD.uwagi = dok.Opis;
                oD.id_typ = dok.TypDokumentu;

                oD.pozycje = new List<Pozycja>();
                foreach (ElementHaMag el in dok.Elementy)
                {
                    int vat = 0;
                    // The VAT text of a line becomes a numeric code, e.g. "8.00 %" gives 2 and
                    // "ZW" gives 7. Any other text, including rates not listed, leaves 0.
                    switch (el.StawkaVAT)
                    {
                        case "23.00 %":
                            vat = 1;
                            break;
                        case "8.00 %":
                            vat = 2;
                            break;
                        case "5.00 %":
                            vat = 3;
                            break;
                        case "0.00 %":
                            vat = 4;
                            break;
                        case "ZW":
                            vat = 7;
                            break;
                        default:
                            break;
                    }

                    oD.pozycje.Add(new Pozycja() { cena = Convert.ToDouble(el.CenaT), id = el.ID, id_towaru = el.TowarID, id_vat = vat, ilosc_su = el.Ilosc, jm = el.JM, nazwa = el.TowarNazwa });
                }

                dokumenty.Add(oD);
            }

            return dokumenty;
        }

        /// <summary>
        /// Creates the header, sets its contractor, then adds one line per incoming Pozycja before
        /// saving.
        /// </summary>
        public threadServer.Err ZrobDokumnet(Dokument dokument, string terminal)
        {
            threadServer.Err err = new threadServer.Err();
            ICollection kc = (ICollection)optimaStatic.Sesja.CreateObject("CDN.Kontrahenci", null);
            DokumentyHaMag dmc = (DokumentyHaMag)optimaStatic.Sesja.CreateObject("CDN.DokumentyHaMag", null);
            try
            {
                DokumentHaMag nD = (DokumentHaMag)dmc.AddNew(null);
                // Rodzaj is derived from the type as 1000 times id_typ, so id_typ 311 gives
                // 311000.
                nD.Rodzaj = 1000 * dokument.id_typ;
                nD.TypDokumentu = dokument.id_typ;
                nD.DataDok = Convert.ToDateTime(dokument.data);
                nD.DataWys = Convert.ToDateTime(dokument.data);
                nD.Uwagi = dokument.uwagi;
                nD.MagazynZrodlowyID = dokument.id_magazynu;
                nD.MagazynDocelowyID = dokument.id_magazynu_do;
                IKontrahent k;
                // If looking up the contractor by id throws, the document is given the contractor
                // with code '!NIEOKREŚLONY!' instead.
                try
                {
                    k = (IKontrahent)kc["Knt_KntId=" + dokument.id_kontrahenta];
                }
                catch
                {
                    k = (IKontrahent)kc["Knt_Kod='!NIEOKREŚLONY!'"];
                }
                nD.Podmiot = (IPodmiot)k;

                ICollection pozycje = nD.Elementy;

                foreach (Pozycja p in dokument.pozycje)
                {
                    ElementHaMag ep = null;
                    try
                    {
                        ep = (ElementHaMag)pozycje.AddNew(null);
                        ep.Ilosc = 0;
                        ep.TowarID = p.id_towaru;
                        ep.Ilosc = p.ilosc;
                        if (!String.IsNullOrEmpty(p.jm)) ep.JM = p.jm;
                        // For type 311 only, the quantity in the chosen unit is set equal to
                        // Ilosc.
                        if (dokument.id_typ == 311) ep.IloscJM = ep.Ilosc;
                        // The incoming price goes into Cena0 and CenaT copies it, while Kompletuj
                        // sets CenaT first and copies it into Cena0.
                        ep.Cena0 = Convert.ToDecimal(p.cena);
                        ep.CenaT = ep.Cena0;
                    }
                    catch (Exception ex)
                    {
                        Program.WriteLogGT(terminal, "Błąd zakładania pozycji dokumentu: " + dokument.nr, ex.Message);
                        err.err = 7;
                        err.errMsg = ex.Message;
                        // The failing line is taken off again (it was added last). It stops
                        // adding further lines, but the session is still saved below with the
                        // lines added so far.
                        if (ep != null) pozycje.Delete(pozycje.Count - 1);
                        break;
                    }
                }

                // Save is reached even after a failed line, because break only leaves the line
                // loop.
                optimaStatic.Sesja.Save();
            }
            catch (Exception ex)
            {
                Program.WriteLogGT(terminal, "Błąd zakładania nagłówka dokumentu: " + dokument.nr, ex.Message);
                err.err = 7;
                err.errMsg = ex.Message;
            }

            return err;
        }

        /// <summary>
        /// Lines with id above 0 update the stored line of that id, and lines with id 0 or below
        /// are added as new lines. Stored lines whose ids are absent from the incoming list are
        /// then deleted. Errors that reach the outer catch set err 6 and skip Save.
        /// </summary>
        public threadServer.Err Kompletuj(Dokument dokument,string terminal)
        {
            threadServer.Err err = new threadServer.Err();
            DokumentyHaMag dmc = (DokumentyHaMag)optimaStatic.Sesja.CreateObject("CDN.DokumentyHaMag", null);

            DokumentHaMag dok;
            ICollection pozycje;
            try
            {
                ElementHaMag ep;
                dok = (DokumentHaMag)dmc[String.Format("TrN_TrNID={0}", dokument.id)];
                pozycje = dok.Elementy;
                // stare records how many lines were stored before any were added, which bounds the
                // delete loop below.
                int stare = pozycje.Count;

                foreach (Pozycja p in dokument.pozycje)
                {
                    if (p.id > 0)
                    {
                        try
                        {
                            ep = (ElementHaMag)pozycje[String.Format("TrE_TrEID={0}", p.id)];
                        }
                        catch
                        {
                            // An id not found among the stored lines is skipped without logging.
                            // Because it matches no stored line, it does not keep any line from
                            // being deleted.
                            continue;
                        }
                    }
                    else
                    {
                        ep = (ElementHaMag)pozycje.AddNew(null);
                        // A good that is not there takes the new line off again before the error.
                        try { ep.TowarID = p.id_towaru; } catch { pozycje.Delete(pozycje.Count - 1); throw; }
                    }

                    // A failure while filling a line is logged but sets no error code. The line
                    // stays with whatever fields were set before the failure.
                    try
                    {
                        ep.Ilosc = p.ilosc;
                        if (!String.IsNullOrEmpty(p.jm)) ep.JM = p.jm;
                        if (dokument.id_typ == 311) ep.IloscJM = ep.Ilosc;
                        ep.CenaT = Convert.ToDecimal(p.cena);
                        ep.Cena0 = ep.CenaT;
                    }
                    catch (Exception ex)
                    {
                        Program.WriteLogGT(terminal, "Błąd kompletacji pozycji dokumentu: " + dokument.nr, ex.Message);
                        continue;
                    }
                }

                // Lines are walked from the last index down so that deleting one does not shift
                // the lines still to be visited. Only the lines stored before the loop above are
                // walked: the lines it added come after them and are kept.
                for (int j = stare - 1; j >= 0; j--)
                {
                    ep = (ElementHaMag)pozycje[j];
                    // A stored line is kept only if some incoming Pozycja carries its id.
                    if (!dokument.pozycje.Where(p => p.id == ep.ID).Any())
                    {
                        pozycje.Delete(String.Format("TrE_TrEID={0}", ep.ID));
                    }
                }

                optimaStatic.Sesja.Save();
            }
            catch (Exception ex)
            {
                Program.WriteLogGT(terminal, "Błąd kompletacji dokumentu: " + dokument.nr, ex.Message);
                err.err = 6;
                err.errMsg = ex.Message;
            }

            return err;
        }

        /// <summary>
        /// Builds an inventory sheet header tied to another document and adds one element per
        /// incoming line, copying code, name and EAN from the good loaded by id.
        /// </summary>
        public threadServer.Err AIP(Dokument dokument,string terminal)
        {
            threadServer.Err err = new threadServer.Err();
            try
            {
                CDNTwrb1.Towary tc = (CDNTwrb1.Towary)optimaStatic.Sesja.CreateObject("CDN.Towary", null);
                PodArkuszInwNagColl aipnc = (PodArkuszInwNagColl)optimaStatic.Sesja.CreateObject("CDN.PodArkuszInwNagColl", null);
                PodArkuszInwNag anp = (PodArkuszInwNag)aipnc.AddNew(null);
                anp.Opis = dokument.uwagi;
                // The sheet is linked to the document given by id_powiazanego, not to dokument.id.
                anp.TrNId = dokument.id_powiazanego;
                int lp = 1;
                foreach (Pozycja p in dokument.pozycje)
                {
                    // A failing line is logged and err 7 set, and the loop goes on with the next
                    // line. Unlike ZrobDokumnet it does not stop, so err keeps the message of the
                    // last failure.
                    try
                    {
                        CDNTwrb1.Towar t = (CDNTwrb1.Towar)tc["Twr_TwrId=" + p.id_towaru];
                        PodArkuszInwElem ece = (PodArkuszInwElem)anp.PodArkElementy.AddNew(null);
                        ece.Towar = t;
                        ece.TwrId = p.id_towaru;
                        ece.TwrEAN = t.EAN;
                        ece.TwrKod = t.Kod;
                        ece.TwrNazwa = t.Nazwa;
                        ece.Ilosc = p.ilosc;
                        if (!String.IsNullOrEmpty(p.jm)) ece.JM = p.jm;
                        // lp only advances when a line reaches this step, so numbering stays
                        // consecutive across lines that failed before it.
                        ece.Lp = lp++;
                    }
                    catch (Exception ex)
                    {
                        Program.WriteLogGT(terminal, "Błąd zakładania pozycji dokumentu AIP: " + dokument.nr, ex.Message);
                        err.err = 7;
                        err.errMsg = ex.Message;
                    }
                }
                // Save runs even when some lines failed, keeping the elements added so far.
                optimaStatic.Sesja.Save();
            }
            catch(Exception ex)
            {
                Program.WriteLogGT(terminal, "Błąd zakładania nagłówka dokumentu AIP: " + dokument.nr, ex.Message);
                err.err = 7;
                err.errMsg = ex.Message;
            }
            return err;
        }
    }
}
