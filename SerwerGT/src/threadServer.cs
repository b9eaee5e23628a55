/*
 * Handles one client request per Rozkaz call: it reads the order code from gm.login, records the
 * terminal in the terminale table, then routes the request to a helper that carries out the socket
 * exchange with the chosen backend method. Helpers that take input first send an empty Err as an
 * acknowledgement, then receive the typed request, then send an Err status followed by the result.
 * A client always reads an Err before any payload and uses its err and id fields to know what
 * follows. gm.login must be filled before Rozkaz runs, and Rozkaz stores the socket in a field
 * that every helper reads. Licencja turns the terminal's licence state into Err codes, and Zyje
 * refreshes the terminal's last-seen time.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ProtoBuf;
using System.Data;

namespace SerwerGT
{
    /// <summary>
    /// Holds the backend, its order set and the socket of the current request. Two overlapping
    /// Rozkaz calls on one instance would share the sc field.
    /// </summary>
    public class threadServer
    {
        /// <summary>
        /// Picked in the constructor from Program.jakiGM. Its login carries the order code, device
        /// id, version and terminal name of the current request.
        /// </summary>
        public GM gm;
        public bool stop;

        /// <summary>
        /// Set at the start of each Rozkaz and read by RozkazWe, RozkazWy, RozkazWeWy and
        /// RozkazWeWy2.
        /// </summary>
        private socket sc;
        private parametryOpcje paramOpcje;
        orders o;
        public enum JakieDane : int { BezDanychWeWy, TylkoDaneWe, TylkoDaneWy, DaneWeWy }

        /// <summary>
        /// The backend and the matching orders set are chosen together. paramOpcje is created last
        /// so that it receives the backend already chosen.
        /// </summary>
        public threadServer()
        {
            switch (Program.jakiGM)
            {
                case Program.JakiGM.Subiekt:
                    gm = new subiekt();
                    o = new suOrders();
                    break;
                case Program.JakiGM.Optima:
                    gm = new optima();
                    o = new opOrders();
                    break;
            }
            paramOpcje = new parametryOpcje(gm);
        }
        public bool Rozkaz(socket sc)
        {
            try
            {
                // Listing entities and listing users skip terminal bookkeeping, so these two
                // requests never touch the terminale table.
                if (gm.login.order != orders.orWyslijPodmioty && gm.login.order != orders.orWyslijUzytkownikow)
                    AppendToTerminals(gm.login);

                // Must be assigned before the switch because the helpers send and receive through
                // this field, not through the parameter.
                this.sc = sc;
                Err err = null;
                // Each case pairs a request type and a reply type with a backend method. The
                // variants ending in 2 call the same backend method as their list twins and differ
                // only in transport: RozkazWeWy2 streams the items one by one instead of sending
                // one list.
                switch (gm.login.order)
                {
                    case orders.orCzytajTowary:
                        RozkazWeWy<List<orders.Towar>, List<Err>>(gm.ZalozTowary<List<Err>>);
                        break;
                    case orders.orCzytajKontrahentow:
                        RozkazWeWy<List<orders.Kontrahent>, List<threadServer.Err>>(gm.ZalozKontrahentow<List<threadServer.Err>>);
                        break;
                    case orders.orCzytajDokumenty:
                        RozkazWeWy<List<orders.Dokument>, List<Err>>(gm.ZalozDokumenty<List<Err>>);
                        break;
                    case orders.orWyslijTowarZagniezdzony:
                        RozkazWeWy<orders.ParamTowary, List<orders.Towar>>(gm.WyslijTowaryCalosc<List<orders.Towar>>);
                        break;
                    case orders.orWyslijTowarZagniezdzony2:
                        RozkazWeWy2<orders.ParamTowary, orders.Towar>(gm.WyslijTowaryCalosc<List<orders.Towar>>);
                        break;
                    case orders.orWyslijTowary:
                        RozkazWeWy<orders.ParamTowary, List<orders.Towar>>(gm.WyslijTowary<List<orders.Towar>>);
                        break;
                    case orders.orWyslijTowary2:
                        RozkazWeWy2<orders.ParamTowary, orders.Towar>(gm.WyslijTowary<List<orders.Towar>>);
                        break;
                    case orders.orWyslijCeny:
                        RozkazWeWy<orders.ParamTowary, List<orders.Cena>>(gm.WyslijCeny<List<orders.Cena>>);
                        break;
                    case orders.orWyslijCeny2:
                        RozkazWeWy2<orders.ParamTowary, orders.Cena>(gm.WyslijCeny<List<orders.Cena>>);
                        break;
                    case orders.orWyslijCechy:
                        RozkazWeWy<orders.ParamTowary, List<orders.CechaTowar>>(gm.WyslijCechy<List<orders.CechaTowar>>);
                        break;
                    case orders.orWyslijCechy2:
                        RozkazWeWy2<orders.ParamTowary, orders.CechaTowar>(gm.WyslijCechy<List<orders.CechaTowar>>);
                        break;
                    case orders.orWyslijSlownikCech:
                        RozkazWy<List<orders.Cecha>>(gm.WyslijCechy<List<orders.Cecha>>);
                        break;
                    case orders.orWyslijWielokody:
                        RozkazWeWy<orders.ParamTowary, List<orders.Wielokod>>(gm.WyslijWielokody<List<orders.Wielokod>>);
                        break;
                    case orders.orWyslijWielokody2:
                        RozkazWeWy2<orders.ParamTowary, orders.Wielokod>(gm.WyslijWielokody<List<orders.Wielokod>>);
                        break;
                    case orders.orWyslijJMDodatkowe:
                        RozkazWeWy<orders.ParamTowary, List<orders.JMDodatkowa>>(gm.WyslijJMDodatkowe<List<orders.JMDodatkowa>>);
                        break;
                    case orders.orWyslijJMDodatkowe2:
                        RozkazWeWy2<orders.ParamTowary, orders.JMDodatkowa>(gm.WyslijJMDodatkowe<List<orders.JMDodatkowa>>);
                        break;
                    case orders.orWyslijVAT:
                        RozkazWy<List<orders.VAT>>(gm.WyslijVAT<List<orders.VAT>>);
                        break;
                    case orders.orWyslijGrupy:
                        RozkazWy<List<orders.Grupy>>(gm.WyslijGrupy<List<orders.Grupy>>);
                        break;
                    case orders.orWyslijJM:
                        RozkazWy<List<orders.JM>>(gm.WyslijJM<List<orders.JM>>);
                        break;
                    case orders.orWyslijSN:
                        RozkazWeWy<orders.ParamSN, List<orders.SN>>(gm.WyslijSN<List<orders.SN>>);
                        break;
                    case orders.orWyslijSN2:
                        RozkazWeWy2<orders.ParamSN, orders.SN>(gm.WyslijSN<List<orders.SN>>);
                        break;
                    case orders.orWyslijStany:
                        RozkazWeWy<orders.ParamStany, List<orders.Stany>>(gm.WyslijStany<List<orders.Stany>>);
                        break;
                    case orders.orWyslijStany2:
                        RozkazWeWy2<orders.ParamStany, orders.Stany>(gm.WyslijStany<List<orders.Stany>>);
                        break;
                    case orders.orWyslijKontrahentow:
                        RozkazWeWy<orders.ParamKontrahenci, List<orders.Kontrahent>>(gm.WyslijKontrahentow<List<orders.Kontrahent>>);
                        break;
                    case orders.orWyslijKontrahentow2:
                        RozkazWeWy2<orders.ParamKontrahenci, orders.Kontrahent>(gm.WyslijKontrahentow<List<orders.Kontrahent>>);
                        break;
                    case orders.orWyslijMagazyny:
                        RozkazWy<List<orders.Magazyny>>(gm.WyslijMagazyny<List<orders.Magazyny>>);
                        break;
                    case orders.orWyslijDokumenty:
                        RozkazWeWy<orders.ParamDokumenty, List<orders.Dokument>>(gm.WyslijListeDokumenty<List<orders.Dokument>>);
                        break;
                    case orders.orWyslijDokumentyZaznaczone:
                        RozkazWeWy<List<orders.Dokument>, List<orders.Dokument>>(gm.WyslijDokumenty<List<orders.Dokument>>);
                        break;
                    case orders.orWyslijNazwyCenPol:
                        RozkazWy<orders.NazwyCenPol>(gm.WyslijNazwyCenPol<orders.NazwyCenPol>);
                        break;
                    case orders.orWyslijPodmioty:
                        RozkazWy<List<orders.Podmiot>>(gm.WyslijPodmioty<List<orders.Podmiot>>);
                        break;
                    case orders.orWyslijUzytkownikow:
                        RozkazWeWy<orders.ParamUzytkownik, List<orders.Uzytkownik>>(gm.WyslijUzytkownikow<List<orders.Uzytkownik>>);
                        break;
                    case orders.orWyslijSchematy:
                        RozkazWy<List<orders.Schemat>>(paramOpcje.DajSchematy<List<orders.Schemat>>);
                        break;
                    case orders.orWyslijOpcje:
                        RozkazWeWy<orders.ParamOpcje, orders.Opcje>(paramOpcje.DajOpcje<orders.Opcje>);
                        break;
                    case orders.orWyslijWersje:
                        RozkazWy<orders.Wersja>(paramOpcje.DajWersje<orders.Wersja>);
                        break;
                    case orders.orWyslijInstalator:
                        RozkazWy<orders.Instalator>(paramOpcje.PobierzInstalator<orders.Instalator>);
                        break;
                    // The client sends a Log, and after PobierzLog runs it gets back only the Err
                    // status.
                    case orders.orCzytajLog:
                        RozkazWe<orders.Log>(paramOpcje.PobierzLog);
                        break;
                    // The heartbeat is answered at once with an empty Err, and then the terminal's
                    // last-seen time is written.
                    case orders.orZyje:
                        err = new Err();
                        sc.Send(err);
                        Zyje();
                        break;
                    case orders.orWyslijZdjecia:
                        RozkazWeWy<orders.ParamTowary, List<orders.Zdjecie>>(gm.WyslijZdjecia<List<orders.Zdjecie>>);
                        break;
                    case orders.orWyslijSkladniki:
                        RozkazWeWy<orders.ParamTowary, List<orders.Skladnik>>(gm.WyslijSkladniki<List<orders.Skladnik>>);
                        break;
                    case orders.orWyslijSkladniki2:
                        RozkazWeWy2<orders.ParamTowary, orders.Skladnik>(gm.WyslijSkladniki<List<orders.Skladnik>>);
                        break;
                    // No reply is sent. The whole effect of a login-only request is the
                    // AppendToTerminals call above.
                    case orders.orLogujTylko:
                        break;
                    // An unknown order code gets err 11 with a message and nothing else.
                    default:
                        err = new Err();
                        err.err = 11;
                        err.errMsg = "Nie ma takiego rozkazu";
                        sc.Send(err);
                        break;
                }
                return true;
            }
            catch (Exception err)
            {
                // An exception from the backend, the socket or the database ends the request here.
                // It is logged with the terminal name and the order code, nothing more is sent to
                // the client, and the caller gets false.
                Program.WriteLogGT(gm.login.nazwa_terminala, "Błąd rozkazu: " + gm.login.order, err.Message);
                return false;
            }
        }

        /// <summary>
        /// The exchange is: acknowledge, receive a T, let the action fill err, then send err. If
        /// the receive yields null the method returns without a second reply, so the client gets
        /// only the acknowledgement.
        /// </summary>
        private void RozkazWe<T>(Action<T, Err> t) where T:class, new()
        {
            Err err = new Err();
            sc.Send(err);
            sc.delay = 300;
            T wez = sc.Receive<T>();
            if (wez == null) return;
            t(wez, err);
            sc.Send(err);
        }
        /// <summary>
        /// Output only, with no acknowledgement. The result is computed first. A null result sends
        /// a single Err with err 2. Otherwise an Err with err 0 is sent, followed by the payload.
        /// </summary>
        private void RozkazWy<T>(Func<T> t) where T : class
        {
            Err err = new Err();
            T y = t();
            if (y == null)
            {
                err.err = 2;
                sc.Send(err);
            }
            else
            {
                sc.Send(err);
                sc.Send(y);
            }
        }
        /// <summary>
        /// Acknowledge, receive the request, call the backend with it, then reply the same way as
        /// RozkazWy. A null request ends the exchange after the acknowledgement.
        /// </summary>
        private void RozkazWeWy<T, Y>(Func<T, Y> y) where T: class, new() where Y:class
        {
            Err err = new Err();
            sc.Send(err);
            T wez = sc.Receive<T>();
            if (wez == null) return;
            Y wy = y(wez);
            if (wy == null)
            {
                err.err = 2;
                sc.Send(err);
            }
            else
            {
                sc.Send(err);
                sc.Send(wy);
            }
        }
        /// <summary>
        /// Works like RozkazWeWy, except that on success err.id carries the item count and each
        /// item is sent as its own message. For example, three stock rows give id = 3 and three
        /// messages. An empty list gives id = 0 and nothing after the Err.
        /// </summary>
        private void RozkazWeWy2<T, Y>(Func<T, List<Y>> y) where T : class, new() where Y : class
        {
            Err err = new Err();
            sc.Send(err);
            T wez = sc.Receive<T>();
            if (wez == null) return;
            List<Y> wy = y(wez);
            if (wy == null)
            {
                err.err = 2;
                sc.Send(err);
            }
            else
            {
                err.id = wy.Count();
                sc.Send(err);
                foreach (var w in wy)
                    sc.Send(w);
            }
        }
        /// <summary>
        /// Creates or refreshes the terminal's row, keyed by device id and the NIP from the
        /// backend. As a side effect it normalises login.device_id, and Zyje later matches on that
        /// normalised value.
        /// </summary>
        public void AppendToTerminals(orders.Login login)
        {
            // Without a device id or a NIP nothing is recorded and the device id stays
            // unnormalised.
            if (String.IsNullOrEmpty(login.device_id)) return;
            string nip = gm.GetNIP();
            if (String.IsNullOrEmpty(nip)) return;
            sql.Terminale Terminal = new sql.Terminale();
            // The lookup uses the raw device id. The normalised form from the next line is what
            // gets inserted into a new row.
            Terminal.Fill(login.device_id, nip);
            // The id is uppercased and everything except digits and Latin letters is removed, so
            // "ab-12:cd" becomes "AB12CD".
            login.device_id = System.Text.RegularExpressions.Regex.Replace(login.device_id.ToUpper(), "[^0-9A-Z]", "");
            // Only a login-only request from a terminal not yet known (pid 0) writes an info entry
            // and raises the alert flag.
            if (login.order == orders.orLogujTylko)
            {
                if (Terminal.pid == 0)
                {
                    if (String.IsNullOrEmpty(nip)) return;
                    sql.Info info = new sql.Info();
                    info.t1 = "Nowy terminal: " + login.nazwa_terminala;
                    info.t2 = "";
                    info.t3 = "x";
                    info.nip = nip;
                    // When no start row exists for the NIP, the info entry gets a hint about
                    // activating the terminal. Otherwise the terminal's ak is read from that row.
                    DataRow row = Terminal.GetStartAK(nip);
                    if (row == null)
                        info.info2 = "Aby testować nowy terminal aktywuj go w opcji Terminale";
                    else
                        Terminal.ak = row["ak"].ToString();
                    info.lp = -102;
                    info.Insert();
                    opcje.ZapiszAllert(true);
                }
            }
            // A known terminal is marked logged in and gets its version and name refreshed. An
            // unknown one is inserted for any order that reaches this point, with empty licence,
            // ak and token and blokada set to 'false'.
            if (Terminal.pid > 0)
                Terminal.Update(
                    string.Format("zalogowany = 1, ver = '{0}', ver_id = {1}, nazwa = '{2}'", SqlText(login.ver), login.ver_id, SqlText(login.nazwa_terminala)),
                    String.Format("pid = {0}", Terminal.pid),
                    true);
            else
                Terminal.Insert("nazwa, ver, ver_id, zalogowany, device_id, nip, licencja, ak, blokada, token",
                    string.Format("'{0}', '{1}', {2}, 1, '{3}', '{4}','','','false',''", SqlText(login.nazwa_terminala), SqlText(login.ver), login.ver_id, SqlText(login.device_id), SqlText(nip)));
        }
        /// <summary>
        /// Doubles single quotes so that the value can sit inside a '...' SQL literal, for example
        /// O'Neil becomes O''Neil. A null value becomes an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            if (value == null) return "";
            return value.ToString().Replace("'", "''");
        }
        private void Logout() { gm.Logout(); }

        /// <summary>
        /// Weryfikacja, czy licencja dla danego terminala istnieje i czy nie upłynął jej termin
        /// </summary>
        /// <returns>
        /// Zwraca obiekt klasy Err na podstawie którego można wywnioskować czy licencja jest ważna czy nie.
        /// </returns>
        public Err Licencja()
        {
            // err stays 0 with an empty message for any licence state not handled below, which the
            // client reads as no problem.
            Err err = new Err();
            string msg;
            sql.Terminale.JakaLicencja jestLicencja = new sql.Terminale().Licencja(gm.login.device_id, gm.GetNIP(), out msg);
            // The wording of the message follows the licence type: for yearly licences the text
            // asks for an activation key instead of a token.
            string lOpcja = "token";
            if (new license().LicencjaRoczna())
                lOpcja = "klucz aktywacyjny";
            // Maps the licence states to codes: 15 for none, 17 for an ended trial, 22 for an
            // expired yearly licence, 23 for one ending soon and 24 for one that needs a new
            // yearly licence.
            switch (jestLicencja)
            {
                case sql.Terminale.JakaLicencja.Brak:
                    err.err = 15;
                    err.errMsg = String.Format("Brak licencji. Aktywuj wersję testową lub zamów {0}!", lOpcja);
                    break;
                case sql.Terminale.JakaLicencja.CzasowaSkonczona:
                    err.err = 17;
                    err.errMsg = String.Format("Wersja testowa skończona, zamów {0}!", lOpcja);
                    break;
                case sql.Terminale.JakaLicencja.Przeterminowana:
                    err.err = 22;
                    err.errMsg = "Licencja roczna wygasła!";
                    break;
                case sql.Terminale.JakaLicencja.KonczySie:
                    err.err = 23;
                    // msg is the out value from the Licencja lookup above and is shown as the end
                    // date.
                    err.errMsg = String.Format("UWAGA: w dniu: {0} kończy się licencja roczna!", msg);
                    break;
                case sql.Terminale.JakaLicencja.NowaRoczna:
                    err.err = 24;
                    err.errMsg = "UWAGA: ta wersja programu wymaga nowej licencji rocznej!";
                    break;
            }
            return err;
        }

        /// <summary>
        /// Sets the logged-in flag and the last-seen time, in local time formatted yyyy-MM-dd
        /// HH:mm:ss, on the row that matches this device id and NIP. Both values are escaped with
        /// SqlText.
        /// </summary>
        private void Zyje()
        {
            DB.db.SQLCmd(String.Format("UPDATE terminale SET zalogowany = 1, czas = '{1}' WHERE device_id = '{0}' AND nip = '{2}'", SqlText(gm.login.device_id), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), SqlText(gm.GetNIP())));
        }
        /// <summary>
        /// The protobuf status header that precedes every reply. The ProtoMember numbers define the
        /// wire layout shared with clients. Fields 1 to 3 are required, so they are written even
        /// when they hold their defaults.
        /// </summary>
        [ProtoContract()]
        public class Err
        {
            [ProtoMember(1, IsRequired = true)]
            public string errMsg = "";
            /// <summary>
            /// 0 means success. Codes set in this class are 2 for no result, 11 for an unknown
            /// order and 15, 17, 22, 23 and 24 for licence states.
            /// </summary>
            [ProtoMember(2, IsRequired = true)]
            public int err = 0;
            /// <summary>
            /// RozkazWeWy2 uses this field for the number of item messages that follow.
            /// </summary>
            [ProtoMember(3, IsRequired = true)]
            public int id = 0;
            /// <summary>
            /// Optional, so a null value is left out of the message.
            /// </summary>
            [ProtoMember(4)]
            public string info = null;

            public Err() { }
            public Err(string errMsg, int err)
            {
                this.errMsg = errMsg;
                this.err = err;
            }
        }
    }
}
