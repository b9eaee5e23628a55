using System;
using System.Collections.Generic;
using System.Linq;
using SerwerGT;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The optima commands on the CDN stand-in, called as threadServer's dispatch calls them, behind
    /// the licence check.
    /// </summary>
    public class OptimaTests
    {
        /// <summary>
        /// Rebuilds the "Firma" company from optima.sql. Logout runs first so no session from an
        /// earlier test is still held when the company is rebuilt.
        /// </summary>
        static void Firma()
        {
            SerwerGT.Program.jakiGM = SerwerGT.Program.JakiGM.Optima;
            optimaStatic.Logout();
            using (var c = Pomoc.Podmiot("Firma", "optima.sql"))
            {
                // The NIP is stored with dashes. The terminal row must come back as "5261040827",
                // so the dashes are stripped on the way in.
                Pomoc.Sql(c, "INSERT INTO Pieczatki (PC_Aktualna, PC_NipE) VALUES (1, '526-104-08-27')");
                // Ids skip 4 and price 3 is inactive. The price names copied into Ceny must come
                // out as 1, 2 and 5 only.
                Pomoc.Sql(c, "INSERT INTO DefCeny (DfC_DfCId, DfC_Nazwa, DfC_Nieaktywna) VALUES (1, 'Zakupu', 0), (2, 'Hurtowa', 0), (3, 'Archiwalna', 1), (5, 'Detaliczna', 0)");
                // This contractor gets id 1. A document sent with a contractor id that does not
                // exist comes back pointing at it. It never appears in the contractor list.
                Pomoc.Sql(c, "INSERT INTO Kontrahenci (Knt_Kod, Knt_Nazwa1) VALUES ('!NIEOKREŚLONY!', '')");
                // MAG becomes 1, OLD 2 and SKL 3. Only the active ones, 1 and 3, come back from
                // WyslijMagazyny.
                Pomoc.Sql(c, "INSERT INTO Magazyny (Mag_Symbol, Mag_Nazwa, Mag_NieAktywny) VALUES ('MAG', 'Główny', 0), ('OLD', 'Stary', 1), ('SKL', 'Sklep', 0)");
                // Group 10 hangs under 0 and group 11 under -1. Only 10 NAPOJE comes back from
                // WyslijGrupy, and the goods below are created in group 10.
                Pomoc.Sql(c, "INSERT INTO TwrGrupy (TwG_GIDTyp, TwG_GIDNumer, TwG_GrONumer, TwG_Kod) VALUES (-16, 10, 0, 'NAPOJE'), (-16, 11, -1, 'GLOWNA')");
                // Only type 32 rows count as units. WyslijJM returns "szt" and leaves out "inna".
                Pomoc.Sql(c, "INSERT INTO Grupy (Gru_Typ, Gru_Nazwa) VALUES (32, 'szt'), (33, 'inna')");
            }
        }

        /// <summary>
        /// Calls gm.Login directly rather than over a socket. It returns 0 here, while the same
        /// login sent by a terminal ends with error 15 for lack of a licence.
        /// </summary>
        static threadServer Optima()
        {
            Pomoc.NowaBaza();
            Firma();
            var ts = new threadServer();
            Assert.Equal(0, ts.gm.Login(Pomoc.Login("LogujTylko")).err);
            return ts;
        }

        [Fact]
        public void Logowanie_terminala_optimy_zapisuje_NIP_podmiotu_i_pierwsza_cene_szablonu()
        {
            var rs = Pomoc.Serwer();
            try
            {
                Firma();
                var t = Pomoc.Terminal();
                t.Send(Pomoc.Login("LogujTylko"));
                Assert.Equal(15, t.Receive<threadServer.Err>().err);
                // Even the refused login writes the terminal row. The NIP is taken from the
                // current Pieczatki row: "526-104-08-27" becomes "5261040827".
                Assert.Equal("5261040827", new SerwerGT.sql.Terminale().Fill().Rows.Cast<System.Data.DataRow>().Single()["nip"]);
                Assert.Equal("5", DB.db.GetValueSQL("SELECT wartosc FROM szablony WHERE nazwa = 'id_cena1' AND podmiot = 'Firma'"));

                // A second company in the same server gets its own defaults.
                using (var c = Pomoc.Podmiot("Druga", "optima.sql"))
                    Pomoc.Sql(c, "INSERT INTO Pieczatki (PC_Aktualna, PC_NipE) VALUES (1, '775-100-14-52')");
                // "Druga" has no DefCeny rows, yet id_cena1 still defaults to 5.
                t = Pomoc.Terminal();
                t.Send(Pomoc.Login("LogujTylko", podmiot: "Druga"));
                Assert.Equal(15, t.Receive<threadServer.Err>().err);
                Assert.Equal("5", DB.db.GetValueSQL("SELECT wartosc FROM szablony WHERE nazwa = 'id_cena1' AND podmiot = 'Druga'"));
            }
            finally { Pomoc.Zatrzymaj(rs); }
        }

        static List<threadServer.Err> Towary(GM gm, params orders.Towar[] t)
        {
            return gm.ZalozTowary<List<threadServer.Err>>(t.ToList());
        }

        [Fact]
        public void Kontrahent_zalozony_wraca_z_WyslijKontrahentow()
        {
            var gm = Optima().gm;
            var k = new orders.Kontrahent { symbol = "ABC", nazwa = "ABC sp. z o.o.", nip = "1234563218", jaki = 2, adres = "Polna 1", miasto = "Kraków", kod = "30-001" };
            var prywatny = new orders.Kontrahent { symbol = "NOWAK", nazwa = "Nowak i syn", jaki = 2, miasto = "Gniezno" };
            var zalozone = gm.ZalozKontrahentow<List<threadServer.Err>>(new List<orders.Kontrahent> { k, prywatny });
            Assert.Equal(new[] { 0, 0 }, zalozone.Select(z => z.err));

            var lista = gm.WyslijKontrahentow<List<orders.Kontrahent>>(new orders.ParamKontrahenci { id = zalozone[0].id });
            var w = Assert.Single(lista);
            Assert.Equal(new object[] { zalozone[0].id, "ABC", "ABC sp. z o.o.", "1234563218", 2, "Polna 1", "Kraków", "30-001" },
                new object[] { w.id, w.symbol, w.nazwa, w.nip, w.jaki, w.adres, w.miasto, w.kod });
            // Contractors come back in creation order. NOWAK has no nip, adres or kod, so each
            // missing field adds nothing and the line is "NOWAK" plus three spaces.
            Assert.Equal(new[] { "ABC 1234563218 Polna 1 30-001", "NOWAK   " },
                gm.WyslijKontrahentow<List<orders.Kontrahent>>(new orders.ParamKontrahenci()).Select(x => x.symbol + " " + x.nip + " " + x.adres + " " + x.kod));
        }

        /// <summary>
        /// The extra code is the EAN with "9" appended, e.g. "5900001" gives "59000019". The
        /// duplicate-EAN test and the EAN search both depend on that value.
        /// </summary>
        static orders.Towar Towar(string symbol, string ean)
        {
            return new orders.Towar
            {
                symbol = symbol, ean = ean, nazwa = "Woda " + symbol, jm = "szt", id_vat = 2, id_grupy = 10,
                ceny = new orders.Cena { cena1 = 1.5, cena2 = 2.25 },
                kody_dodatkowe = new List<orders.Wielokod> { new orders.Wielokod { ean_dod = ean + "9" } },
                jm_dodatkowe = new List<orders.JMDodatkowa> { new orders.JMDodatkowa { nazwa = "zgrz", przelicznik = 6 } }
            };
        }

        [Fact]
        public void Towary_zalozone_wracaja_z_rozkazow_z_cenami_kodami_jednostkami_i_polem()
        {
            var gm = Optima().gm;
            // The template is reset and cena2 pointed at price 2 before any good is created.
            szablony.SetDefault(SerwerGT.Program.JakiGM.Optima, "Firma");
            szablony.o.id_cena2 = 2;
            szablony.Save(new { szablony.o.id_cena2 }, "Firma");
            // pole1 takes the last 20 characters of the name. "Woda mineralna niegazowana 1,5 l"
            // has 32, so pole1 is "na niegazowana 1,5 l". "Woda W1" is shorter and comes back
            // whole.
            szablony.o.id_pole1 = (int)opOrders.PolaDodatkowe.Ostatnie_20_znakow_nazwy;
            szablony.Save(new { szablony.o.id_pole1 }, "Firma");
            var dlugi = Towar("", "5900003");
            dlugi.nazwa = "Woda mineralna niegazowana 1,5 l";
            // An empty symbol is accepted; that good comes back with symbol "W2".
            Assert.Equal(new[] { "0 1", "0 2" }, Towary(gm, Towar("W1", "5900001"), dlugi).Select(e => e.err + " " + e.id));
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + GM.PlikPodmiotu("Firma")))
            {
                c.Open();
                // Good 1's modification time is moved back so that, under the date filter below,
                // only good 2 passes.
                Pomoc.Sql(c, "UPDATE Towary SET Twr_Ts_Mod = '2026-11-30 10:00:00' WHERE Twr_TwrId = 1");
            }

            Assert.Equal(new[] { "1 W1 Woda W1 2", "2 W2 na niegazowana 1,5 l 2" },
                gm.WyslijTowary<List<orders.Towar>>(new orders.ParamTowary()).Select(t => t.id + " " + t.symbol + " " + t.pole1 + " " + t.id_vat));
            Assert.Equal(new[] { 2 }, gm.WyslijTowary<List<orders.Towar>>(new orders.ParamTowary { data = "2026-12-01" }).Select(t => t.id));
            // The EAN search also matches extra codes: "59000019" is only W1's extra code.
            Assert.Equal(new[] { 1 }, gm.WyslijTowary<List<orders.Towar>>(new orders.ParamTowary { ean = "59000019" }).Select(t => t.id));

            var calosc = gm.WyslijTowaryCalosc<List<orders.Towar>>(new orders.ParamTowary { id = 1 }).Single();
            Assert.Equal(new object[] { 1.5, 2.25, "59000019", "zgrz 6" },
                new object[] { calosc.ceny.cena1, calosc.ceny.cena2, calosc.kody_dodatkowe.Single().ean_dod, calosc.jm_dodatkowe.Single().nazwa + " " + calosc.jm_dodatkowe.Single().przelicznik });
            // The expected "1,5" and "2,25" come from concatenating doubles under the current
            // culture, so a culture with a dot separator fails these strings.
            Assert.Equal(new[] { "1 1,5 2,25", "2 1,5 2,25" }, gm.WyslijCeny<List<orders.Cena>>(new orders.ParamTowary()).Select(c => c.id_towaru + " " + c.cena1 + " " + c.cena2));
            Assert.Equal(new[] { "1 59000019" }, gm.WyslijWielokody<List<orders.Wielokod>>(new orders.ParamTowary { id = 1 }).Select(k => k.id_towaru + " " + k.ean_dod));
            Assert.Equal(new[] { "1 zgrz 6" }, gm.WyslijJMDodatkowe<List<orders.JMDodatkowa>>(new orders.ParamTowary { id = 1 }).Select(j => j.id_towaru + " " + j.nazwa + " " + j.przelicznik));
        }

        [Fact]
        public void Towar_z_powtorzonym_EAN_lub_kodem_jest_odrzucony()
        {
            var gm = Optima().gm;
            Towary(gm, Towar("W1", "5900001"));
            // W2's EAN equals W1's extra code, and the second W1 repeats an existing symbol. Both
            // are refused with error 3 but with different messages.
            var bledy = Towary(gm, Towar("W2", "59000019"), Towar("W1", "5900002"));
            Assert.Equal(new[] { 3, 3 }, bledy.Select(b => b.err));
            Assert.Equal("Błąd modyfikacji towaru: W2, powtórzony EAN", bledy[0].errMsg);
            Assert.Equal("Błąd modyfikacji towaru: W1, taki kod już istnieje", bledy[1].errMsg);
        }

        [Fact]
        public void Zapytanie_o_towary_wg_trybu_szukania()
        {
            var gm = Optima().gm;
            var op = (optima)gm;
            // Each call uses the same name "Wo'da". The quote must come out doubled in the SQL,
            // whatever the search mode.
            string Sql(int tryb) => new opTowary().SqlPobierzTowary(new orders.ParamTowary { nazwa = "Wo'da", id_tryb_szukania = tryb, symbol = "W1", id_grupy = 10 }, towary.JakieZapytanieTowary.tylkoTowary, op);
            // Mode 1 wraps the name in % on both sides, 2 only in front, 3 only behind, and 4
            // compares exactly. Mode 0 leaves the name out, so WHERE starts at Twr_Kod.
            Assert.EndsWith(" WHERE Twr_Nazwa LIKE '%Wo''da%' AND Twr_Kod = 'W1' AND Twr_TwGGIDNumer = 10 ORDER BY Twr_TwrId", Sql(1));
            Assert.Contains("Twr_Nazwa LIKE '%Wo''da' AND", Sql(2));
            Assert.Contains("Twr_Nazwa LIKE 'Wo''da%' AND", Sql(3));
            Assert.Contains("Twr_Nazwa = 'Wo''da' AND", Sql(4));
            Assert.Contains(" WHERE Twr_Kod = 'W1'", Sql(0));
            // The date "2026-01-01 10:00:00.123" is cut to its first 19 characters to match the
            // CONVERT style 120 text.
            string zData = new opTowary().SqlPobierzTowary(new orders.ParamTowary { data = "2026-01-01 10:00:00.123", id = 4 }, towary.JakieZapytanieTowary.Calosc, op);
            Assert.Contains("WHERE CONVERT(varchar(19), Twr_Ts_Mod,120) > '2026-01-01 10:00:00'  AND Twr_TwrId = 4 ORDER BY Twr_TwrId, TwE_TwEId , TwJZ_TwJZId", zData);
        }

        [Fact]
        public void Dokument_zalozony_skompletowany_i_odczytany()
        {
            var gm = Optima().gm;
            Towary(gm, Towar("W1", "5900001"), Towar("W2", "5900002"));
            var dok = new orders.Dokument
            {
                id_typ = 306, data = "2026-12-01", id_magazynu = 1, id_kontrahenta = 999, uwagi = "z terminala",
                pozycje = new List<orders.Pozycja> { new orders.Pozycja { id_towaru = 1, ilosc = 2, cena = 3.5 } }
            };
            // A November document, so the December list must leave it out.
            var listopad = new orders.Dokument { id_typ = 306, data = "2026-11-30", id_magazynu = 1, pozycje = new List<orders.Pozycja> { new orders.Pozycja { id_towaru = 2, ilosc = 1, cena = 1 } } };
            Assert.Equal(new[] { 0, 0 }, gm.ZalozDokumenty<List<threadServer.Err>>(new List<orders.Dokument> { dok, listopad }).Select(e => e.err));
            Assert.Equal(new[] { "1 2026-12-01 306/1" }, gm.WyslijListeDokumenty<List<orders.Dokument>>(new orders.ParamDokumenty { data_od = "2026-12-01", data_do = "2026-12-31" }).Select(x => x.id + " " + x.data + " " + x.nr));

            var d = gm.WyslijDokumenty<List<orders.Dokument>>(new List<orders.Dokument> { new orders.Dokument { id = 1 } }).Single();
            // Contractor 999 does not exist; the document comes back with 1, the !NIEOKREŚLONY!
            // row seeded in Firma.
            Assert.Equal(new object[] { "2026-12-01", 306, 1, 1, "z terminala", "306/1" }, new object[] { d.data, d.id_typ, d.id_magazynu, d.id_kontrahenta, d.uwagi, d.nr });
            var p = d.pozycje.Single();
            Assert.Equal(new object[] { 1, 2.0, 3.5, 2, "szt", "Woda W1" }, new object[] { p.id_towaru, p.ilosc_su, p.cena, p.id_vat, p.jm, p.nazwa });

            // A line with a good that is not there ends the document with the lines before it.
            var zly = new orders.Dokument { id_typ = 306, data = "2026-12-02", id_magazynu = 1, pozycje = new List<orders.Pozycja> { new orders.Pozycja { id_towaru = 1, ilosc = 1, cena = 1 }, new orders.Pozycja { id_towaru = 42, ilosc = 1, cena = 1 } } };
            Assert.Equal(7, gm.ZalozDokumenty<List<threadServer.Err>>(new List<orders.Dokument> { zly })[0].err);
            Assert.Equal(new[] { "1 1" }, gm.WyslijDokumenty<List<orders.Dokument>>(new List<orders.Dokument> { new orders.Dokument { id = 3 } }).Single().pozycje.Select(x => x.id_towaru + " " + x.ilosc_su));

            // Saving a document that has an id replaces its lines. Good 1's line is gone
            // afterwards and only "2 5" remains.
            d.pozycje = new List<orders.Pozycja> { new orders.Pozycja { id_towaru = 2, ilosc = 5, cena = 1 } };
            Assert.Equal(0, gm.ZalozDokumenty<List<threadServer.Err>>(new List<orders.Dokument> { d })[0].err);
            d = gm.WyslijDokumenty<List<orders.Dokument>>(new List<orders.Dokument> { new orders.Dokument { id = 1 } }).Single();
            Assert.Equal(new[] { "2 5" }, d.pozycje.Select(x => x.id_towaru + " " + x.ilosc_su));

            d.pozycje[0].ilosc = 5;
            // A line with id -1 is added next to the existing one, which keeps its id.
            d.pozycje.Add(new orders.Pozycja { id = -1, id_towaru = 1, ilosc = 4, cena = 1 });
            Assert.Equal(0, gm.ZalozDokumenty<List<threadServer.Err>>(new List<orders.Dokument> { d })[0].err);
            d = gm.WyslijDokumenty<List<orders.Dokument>>(new List<orders.Dokument> { new orders.Dokument { id = 1 } }).Single();
            Assert.Equal(new[] { "2 5", "1 4" }, d.pozycje.Select(x => x.id_towaru + " " + x.ilosc_su));
            d.pozycje.Add(new orders.Pozycja { id = -1, id_towaru = 42, ilosc = 1, cena = 1 });
            // A missing good while editing an existing document gives 6, not the 7 a new document
            // gets.
            Assert.Equal(6, gm.ZalozDokumenty<List<threadServer.Err>>(new List<orders.Dokument> { d })[0].err);
            gm.ZalozDokumenty<List<threadServer.Err>>(new List<orders.Dokument> { listopad });
            // After another save in between, document 1 still has exactly its two lines, so the
            // failed edit added none.
            Assert.Equal(2, gm.WyslijDokumenty<List<orders.Dokument>>(new List<orders.Dokument> { new orders.Dokument { id = 1 } }).Single().pozycje.Count);

            // Asking for a document id that does not exist throws rather than returning an empty
            // list.
            Assert.ThrowsAny<Exception>(() => gm.WyslijDokumenty<List<orders.Dokument>>(new List<orders.Dokument> { new orders.Dokument { id = 77 } }));
        }

        [Fact]
        public void Arkusz_inwentaryzacyjny_zapisuje_pozycje_z_danymi_towaru()
        {
            var gm = Optima().gm;
            Towary(gm, Towar("W1", "5900001"));
            // Type 100000 is written as an inventory sheet. id_powiazanego goes to PAN_TrNId and
            // uwagi to PAN_Opis.
            var dok = new orders.Dokument { id_typ = 100000, id_powiazanego = 4, uwagi = "spis", pozycje = new List<orders.Pozycja> { new orders.Pozycja { id_towaru = 1, ilosc = 7 }, new orders.Pozycja { id_towaru = 42, ilosc = 1 } } };
            var err = gm.ZalozDokumenty<List<threadServer.Err>>(new List<orders.Dokument> { dok })[0];
            Assert.Equal(7, err.err);
            var rs = new ADODB.Recordset();
            rs.Open("SELECT PAN_TrNId, PAN_Opis, PAE_Lp, PAE_TwrKod, PAE_TwrEAN, PAE_Ilosc FROM CDN.PodArkuszInwNag JOIN CDN.PodArkuszInwElem ON PAE_PANId = PAN_PANId", optimaStatic.Sesja.Connection, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, 1);
            // The line carries the good's code and EAN, not just its id. The quantity reads back
            // as a decimal.
            Assert.Equal(new object[] { 4, "spis", 1, "W1", "5900001", 7m }, Enumerable.Range(0, 6).Select(i => rs.Fields[i].Value));
            rs.MoveNext();
            // A single row: the line for good 42 was not written, though the one before it was.
            Assert.True(rs.EOF);
        }

        [Fact]
        public void Slowniki_magazyny_stany_grupy_jednostki_i_nazwy_cen()
        {
            var gm = Optima().gm;
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + GM.PlikPodmiotu("Firma")))
            {
                c.Open();
                Pomoc.Sql(c, "INSERT INTO TwrIlosci (TwI_TwrId, TwI_MagId, TwI_Ilosc, TwI_Braki) VALUES (1, 1, 5, 1), (1, 3, 2, 0), (2, 1, 3, 0), (2, 3, 1, 1)");
            }
            Assert.Equal(new[] { "1 Główny MAG", "3 Sklep SKL" }, gm.WyslijMagazyny<List<orders.Magazyny>>().Select(m => m.id + " " + m.nazwa + " " + m.symbol));
            var stany = gm.WyslijStany<List<orders.Stany>>(new orders.ParamStany { id_magazynu = 1 });
            // Stock is TwI_Ilosc minus TwI_Braki. In warehouse 1, good 1 is 5 - 1 = 4 and good 2
            // is 3 - 0 = 3.
            Assert.Equal(new[] { "1 4", "2 3" }, stany.Select(s => s.id_towaru + " " + s.stan));
            Assert.Single(gm.WyslijStany<List<orders.Stany>>(new orders.ParamStany { id_magazynu = 3, id_towaru = 1 }));
            // Of the four rows, only good 2 in SKL nets to zero (1 - 1); three rows come back.
            Assert.Equal(3, gm.WyslijStany<List<orders.Stany>>(new orders.ParamStany()).Count);
            Assert.Equal(new[] { "10 NAPOJE" }, gm.WyslijGrupy<List<orders.Grupy>>().Select(g => g.id + " " + g.nazwa));
            Assert.Equal(new[] { "szt" }, gm.WyslijJM<List<orders.JM>>().Select(j => j.nazwa));
            Assert.Equal(new[] { 1, 2, 3, 4, 7 }, gm.WyslijVAT<List<orders.VAT>>().Select(v => v.id));

            szablony.o.id_cena1 = 5;
            szablony.Save(new { szablony.o.id_cena1 }, "Firma");
            // The price name follows id_cena1 from the template: 5 is Detaliczna.
            Assert.Equal("Detaliczna", gm.WyslijNazwyCenPol<orders.NazwyCenPol>().cena1);

            new parametryOpcje(gm).PobierzCeny();
            // PobierzCeny copies only the active price definitions; Archiwalna (3) is not among
            // them.
            Assert.Equal(new[] { "1 Zakupu", "2 Hurtowa", "5 Detaliczna" }, new SerwerGT.sql.Ceny().Fill("Firma").Rows.Cast<System.Data.DataRow>().Select(r => r["id"] + " " + r["nazwa"]));
        }
    }
}
