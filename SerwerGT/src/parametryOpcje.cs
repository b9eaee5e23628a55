/*
 * Supplies data by reading the host accounting system through gm.navireo and the local settings.
 * It copies price lists and custom flag and field names into local tables per entity, packs
 * options, templates, version and installer into result objects, and stores uploaded log files.
 * Price lists come from suCeny or opCeny, chosen by Program.jakiGM. Each generic method builds a
 * concrete object and returns it through Convert.ChangeType, so T is expected to be that object's
 * own type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using ADODB;

namespace SerwerGT
{
    public class parametryOpcje
    {
        /// <summary>
        /// Provides the login entity (gm.login.podmiot) and the navireo connection used by every
        /// host query.
        /// </summary>
        GM gm;
        DateTime dt1 = DateTime.Now;
        public parametryOpcje(GM gm)
        {
            this.gm = gm;
        }
        public void PobierzCeny()
        {
            // Rebuilds the price list for the logged-in entity: old rows are deleted first, then
            // one row per entry is inserted, keyed by the entry's pid.
            sql.Ceny ceny = new sql.Ceny();
            ceny cena = null;
            switch (Program.jakiGM)
            {
                    case Program.JakiGM.Subiekt: cena = new suCeny(); break;
                    case Program.JakiGM.Optima: cena = new opCeny(); break;

            }
            // Passing true asks for the template list, which adds the blank pid -1 entry and the
            // brutto and netto variants.
            DataTable dt = cena.CenyGM(gm.navireo, true);
            ceny.Delete(gm.login.podmiot);
            foreach (DataRow dr in dt.Rows)
            {
                ceny.nazwa = dr["string"].ToString();
                ceny.podmiot = gm.login.podmiot;
                ceny.InsertOrUpdate((int)dr["pid"]);
            }

            DataTable cenyDok = cena.WszystkieCenyNaDokument(gm.navireo);

            // A null list still leaves one document-price row, keyed 1, with no name assigned
            // here.
            if (cenyDok != null)
            {
                sql.CenyDokumenty cdok = new sql.CenyDokumenty();
                cdok.Delete(gm.login.podmiot);
                foreach (DataRow dr in cenyDok.Rows)
                {
                    cdok.nazwa = dr["string"].ToString();
                    cdok.podmiot = gm.login.podmiot;
                    cdok.InsertOrUpdate((int)dr["pid"]);
                }
            }
            else
            {
                sql.CenyDokumenty cdok = new sql.CenyDokumenty();
                cdok.Delete(gm.login.podmiot);
                cdok.podmiot = gm.login.podmiot;
                cdok.InsertOrUpdate(1);
            }
        }

        public T DajOpcje<T>(orders.ParamOpcje param) where T : class
        {
            // Loads the options stored under param.id into the shared opcje.o, which the copy
            // below reads.
            opcje.Load(param.id);
            orders.Opcje o = new orders.Opcje();
            o.dlugoscIndeksu = opcje.o.dlugoscIndeksu;
            o.dlugoscPrefiksu = opcje.o.dlugoscPrefiksu;
            o.dlugoscWagi = opcje.o.dlugoscWagi;
            o.dlugoscWagiUlamki = opcje.o.dlugoscWagiUlamki;
            o.startIndeksu = opcje.o.startIndeksu;
            o.startPrefiksu = opcje.o.startPrefiksu;
            o.startWagi = opcje.o.startWagi;
            o.startWagiUlamki = opcje.o.startWagiUlamki;
            // A comma-separated list like "20,21" gives the prefixes "20" and "21"; an empty list
            // gives one empty prefix.
            string[] prefiksy = opcje.o.listaPrefiksow.Split(',');
            foreach(var prefiks in prefiksy) o.prefiksy.Add(prefiks);
            o.dzwiek = opcje.o.dzwiek;
            o.wibracje = opcje.o.wibracje;
            o.znacznikKoncaEAN = opcje.o.znacznikKoncaEAN;
            o.koniecEAN = opcje.o.koniecEAN;
            o.poczatekEAN = opcje.o.poczatekEAN;
            o.typDruk = opcje.o.typDruk;
            o.typLacza = opcje.o.typLacza;
            o.rozdzielczosc = opcje.o.rozdzielczosc;
            o.wielkoscEtykiety = opcje.o.wielkoscEtykiety;
            o.ip = opcje.o.ip;
            o.mac = opcje.o.mac;
            o.domyslnaNazwa = opcje.o.domyslnaNazwa;
            o.kod_dostawcy = opcje.o.kod_dostawcy;
            o.motyw = opcje.o.motyw;
            o.portDruk = opcje.o.portDruk;
            o.sprawdzStany = opcje.o.sprawdzStany;
            o.szybkieSkanowanie = opcje.o.szybkieSkanowanie;
            o.scalajTowary = opcje.o.scalajTowary;
            o.blokujPowtorzeniaEAN = opcje.o.blokujPowtorzeniaEAN;
            o.domyslnaIlosc = Convert.ToDouble(opcje.o.domyslnaIlosc);
            o.kodyObce = opcje.o.kodyObce;
            o.kodJakoSymbol = opcje.o.kodJakoSymbol;
            o.wlaczKodyWazone = opcje.o.wlaczKodyWazone;
            // ChangeType hands back the same object when T is orders.Opcje.
            return (T)Convert.ChangeType(o, typeof(T));

        }

        public T DajSchematy<T>() where T : class
        {
            List<orders.Schemat> lst = new List<orders.Schemat>();
            DataTable dt = new sql.Schematy().Fill();
            for(int i=0;i<dt.Rows.Count;i++)
            {
                // Ids are 1-based row positions, not stored keys: three rows get ids 1, 2 and 3 in
                // Fill order, so ids shift when an earlier row disappears.
                lst.Add(new orders.Schemat { id = i+1, nazwa=dt.Rows[i]["nazwa"].ToString() });
            }
            return (T)Convert.ChangeType(lst, typeof(T));
        }

        public T DajWersje<T>() where T : class
        {
            orders.Wersja wersja = new orders.Wersja();
            wersja.verProtocol = orders.DajWersjeProtokolu();
            ftp ftp = new ftp("xmag","apk",null);
            // Only the first file matching xmag*.apk is used; with no match, the version stays
            // unset.
            var f = Directory.GetFiles(ftp.GetDir(), "xmag*.apk");
            if (f.Length > 0)
            {
                wersja.wersja = ftp.GetVersionFromFile(Path.GetFileName(f[0]));
            }
            return (T)Convert.ChangeType(wersja, typeof(T));
        }

        public T PobierzInstalator<T>() where T : class
        {
            orders.Instalator instal = new orders.Instalator();
            ftp ftp = new ftp("xmag", "apk", null);
            var f = Directory.GetFiles(ftp.GetDir(), "xmag*.apk");
            if (f.Length > 0)
            {
                instal.ver = ftp.GetVersionFromFile(Path.GetFileName(f[0]));

                // The whole installer is read into one buffer sized to the file.
                using (FileStream fs = File.OpenRead(f[0]))
                {
                    var buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, (int)fs.Length);
                    instal.instalator = buffer;
                    fs.Close();
                }
            }
            return (T)Convert.ChangeType(instal, typeof(T));
        }

        public void PobierzLog(orders.Log log, threadServer.Err err)
        {
            // The log goes under the working directory. A trailing separator is added so that a
            // sibling folder sharing the same prefix does not pass the StartsWith test.
            string katalog = Path.GetFullPath(Directory.GetCurrentDirectory());
            if (!katalog.EndsWith(Path.DirectorySeparatorChar.ToString()))
                katalog += Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." first. With C:\app\ as the folder, "a.log" gives
            // C:\app\a.log and is written (overwriting any existing file), while "..\a.log" gives
            // C:\a.log and throws.
            string sciezka = Path.GetFullPath(Path.Combine(katalog, log.nazwaPliku));
            if (!sciezka.StartsWith(katalog, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException("Nieprawidłowa nazwa pliku logu: " + log.nazwaPliku);
            File.WriteAllBytes(sciezka, log.log);
        }

        public string DajHaslo()
        {
            try
            {
                // Falls back to an empty string when reading the stored options throws.
                return opcje.o.hasloSQL;
            }
            catch 
            {
            }

            return "";
         
        }

        public void PobierzFlagiPolaWlasne(string podmiot)
        {
            ADODB.Recordset rs = new ADODB.Recordset();

            sql.FlagiPolaWlasne fpol = new sql.FlagiPolaWlasne();

            // Each of the two blocks first deletes that kind's names for the entity, then inserts
            // the distinct names from the host. A failure is logged and stops only its own block,
            // so failing flags still let custom fields refresh, but the deleted rows of the failed
            // kind stay gone.
            try
            {
                fpol.Delete(podmiot,sql.FlagiPolaWlasne.Typ.FlagaWlasna);

                rs.Open(string.Format("SELECT DISTINCT(flg_Text) FROM fl__Flagi"), gm.navireo.Polaczenie, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, 1);
                
                while (rs.EOF == false)
                {
                    // fpol is reused for every insert, with all three fields reassigned before
                    // each Insert.
                    fpol.nazwa = rs.Fields[0].Value.ToString();
                    fpol.podmiot = podmiot;
                    fpol.typ = sql.FlagiPolaWlasne.Typ.FlagaWlasna;
                    fpol.Insert();
                    rs.MoveNext();
                }
                rs.Close();
            }
            catch (Exception e)
            {
                Program.WriteLogGT("", "Błąd zakładania flag własnych: ", e.Message);
            }

            try
            {
                fpol.Delete(podmiot, sql.FlagiPolaWlasne.Typ.PoleWlasne);

                // A fresh recordset is created for the second query.
                rs = new ADODB.Recordset();
                rs.Open(string.Format("SELECT DISTINCT(pwp_Nazwa) FROM pw_Pole"), gm.navireo.Polaczenie, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, 1);

                while (rs.EOF == false)
                {
                    fpol.nazwa = rs.Fields[0].Value.ToString();
                    fpol.podmiot = podmiot;
                    fpol.typ = sql.FlagiPolaWlasne.Typ.PoleWlasne;
                    fpol.Insert();
                    rs.MoveNext();
                }
                rs.Close();
            }
            catch (Exception e)
            {
                Program.WriteLogGT("", "Błąd zakładania pól własnych: ", e.Message);
            }
           
        }
    }


}
