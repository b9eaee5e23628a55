using System;
using System.Data;

namespace SerwerGT.sql
{
    /// <summary>
    /// Terminals that logged in to the server, with their licence.
    /// </summary>
    public class Terminale
    {
        public enum JakaLicencja { Brak, Czasowa, CzasowaSkonczona, Pelna, Przeterminowana, KonczySie, NowaRoczna }

        public int pid;
        public string ak;
        public int blokada;

        public DataTable Fill()
        {
            return DB.db.GetDTFromDB("SELECT * FROM terminale ORDER BY pid");
        }

        public bool Fill(string device_id, string nip)
        {
            return Wczytaj(DB.db.GetDTFromDB("SELECT * FROM terminale WHERE device_id = @p0 AND nip = @p1", device_id, nip));
        }

        public bool Fill(int pid)
        {
            return Wczytaj(DB.db.GetDTFromDB("SELECT * FROM terminale WHERE pid = @p0", pid));
        }

        bool Wczytaj(DataTable dt)
        {
            pid = 0;
            if (dt == null || dt.Rows.Count == 0) return false;
            DataRow r = dt.Rows[0];
            pid = Convert.ToInt32(r["pid"]);
            ak = r["ak"].ToString();
            blokada = r["blokada"] == DBNull.Value ? 0 : Convert.ToInt32(r["blokada"]);
            return true;
        }

        /// <summary>
        /// With czas the time of the last contact is set to now as well.
        /// </summary>
        public int Update(string set, string where, bool czas)
        {
            if (czas) set += ", czas = @p0";
            return DB.db.SQLCmd(string.Format("UPDATE terminale SET {0} WHERE {1}", set, where), DateTime.Now);
        }

        public int Insert(string kolumny, string wartosci)
        {
            return DB.db.SQLCmd(string.Format("INSERT INTO terminale ({0}, czas) VALUES ({1}, @p0)", kolumny, wartosci), DateTime.Now);
        }

        /// <summary>
        /// Stores the activation key of the terminal, with the token it was given for.
        /// </summary>
        public void ZapiszKlucz(int pid, string ak, string token)
        {
            DB.db.SQLCmd("UPDATE terminale SET ak = @p0, token = @p1 WHERE pid = @p2", ak, token, pid);
        }

        public void SetLoginStatus(int zalogowany, string device_id, string nip)
        {
            DB.db.SQLCmd("UPDATE terminale SET zalogowany = @p0, czas = @p1 WHERE device_id = @p2 AND nip = @p3", zalogowany, DateTime.Now, device_id, nip);
        }

        /// <summary>
        /// The trial row of the company, null when it has none.
        /// </summary>
        public DataRow GetStartAK(string nip)
        {
            DataTable dt = DB.db.GetDTFromDB("SELECT * FROM startery WHERE nip = @p0", nip);
            return dt == null || dt.Rows.Count == 0 ? null : dt.Rows[0];
        }

        /// <summary>
        /// The licence of a terminal: its key when the key is valid for its device and NIP,
        /// otherwise the trial of its company. A blocked terminal has none. From license.startData
        /// on, keys are annual; a key of the old kind asks for a new one.
        /// </summary>
        public JakaLicencja Licencja(string device_id, string nip, out string msg)
        {
            msg = "";
            if (!Fill(device_id, nip) || blokada > 0) return JakaLicencja.Brak;
            license l = new license();
            string klucz, kluczNip, sn;
            // A key that cannot be read counts as none (the server would go on past a failed check).
            try
            {
                if (l.LicencjaRoczna() && !String.IsNullOrEmpty(ak))
                {
                    if (!l.CheckActiveKey2(ak))
                    {
                        if (l.CheckActiveKey(ak)) return JakaLicencja.NowaRoczna;
                    }
                    else
                    {
                        l.DecodeActiveKey2(ak, out klucz, out kluczNip, out sn);
                        if (kluczNip == nip && sn == device_id)
                        {
                            DateTime data = Convert.ToDateTime(klucz);
                            if (data < DateTime.Today) return JakaLicencja.Przeterminowana;
                            msg = klucz;
                            return (data - DateTime.Today).TotalDays <= 14 ? JakaLicencja.KonczySie : JakaLicencja.Pelna;
                        }
                    }
                }
                else if (!String.IsNullOrEmpty(ak) && l.CheckActiveKey(ak))
                {
                    l.DecodeActiveKey(ak, out klucz, out kluczNip, out sn);
                    if (kluczNip == nip && sn == device_id) return JakaLicencja.Pelna;
                }
            }
            catch
            { }
            Startery s = new Startery();
            if (!s.Fill(nip)) return JakaLicencja.Brak;
            msg = s.ilosc_dni.ToString();
            return s.ilosc_dni > 0 ? JakaLicencja.Czasowa : JakaLicencja.CzasowaSkonczona;
        }
    }

    /// <summary>
    /// The trial of a company (one row a NIP): its start key, installation date and days left.
    /// </summary>
    public class Startery
    {
        public string ak;
        public DateTime data_instalacji;
        public DateTime ostatnia_data;
        public int ilosc_dni;

        public bool Fill(string nip)
        {
            DataTable dt = DB.db.GetDTFromDB("SELECT * FROM startery WHERE nip = @p0", nip);
            if (dt == null || dt.Rows.Count == 0) return false;
            DataRow r = dt.Rows[0];
            ak = r["ak"].ToString();
            data_instalacji = r["data_instalacji"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(r["data_instalacji"]);
            ostatnia_data = r["ostatnia_data"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(r["ostatnia_data"]);
            ilosc_dni = r["ilosc_dni"] == DBNull.Value ? 0 : Convert.ToInt32(r["ilosc_dni"]);
            return true;
        }

        public void InsertOrUpdate(string nip)
        {
            object data1 = data_instalacji == DateTime.MinValue ? null : (object)data_instalacji;
            object data2 = ostatnia_data == DateTime.MinValue ? null : (object)ostatnia_data;
            if (DB.db.SQLCmd("UPDATE startery SET ak = @p0, data_instalacji = @p1, ostatnia_data = @p2, ilosc_dni = @p3 WHERE nip = @p4", ak, data1, data2, ilosc_dni, nip) == 0)
                DB.db.SQLCmd("INSERT INTO startery (ak, data_instalacji, ostatnia_data, ilosc_dni, nip) VALUES (@p0, @p1, @p2, @p3, @p4)", ak, data1, data2, ilosc_dni, nip);
        }
    }

    /// <summary>
    /// Messages for the user of the tray program; the newest not yet shown one goes into its balloon.
    /// </summary>
    public class Info
    {
        public DateTime data = DateTime.Now;
        public string t1, t2, t3, t4, info2, link, nip;
        public int lp;
        public int id_web;

        /// <summary>
        /// A message of the web server (id_web > 0) is stored once; returns 1 when it was stored.
        /// </summary>
        public int Insert()
        {
            return DB.db.SQLCmd("INSERT INTO info (data, t1, t2, t3, t4, info2, link, nip, lp, id_web) SELECT @p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9 WHERE @p9 <= 0 OR NOT EXISTS (SELECT 1 FROM info WHERE id_web = @p9)",
                data, t1, t2, t3, t4, info2, link, nip, lp, id_web);
        }

        public DataTable Fill()
        {
            return DB.db.GetDTFromDB("SELECT * FROM info ORDER BY data DESC, pid DESC");
        }

        public DataRow GetLastInfo()
        {
            DataTable dt = DB.db.GetDTFromDB("SELECT * FROM info WHERE pokazane = 0 ORDER BY pid DESC LIMIT 1");
            return dt == null || dt.Rows.Count == 0 ? null : dt.Rows[0];
        }

        /// <summary>
        /// Marks the message as shown in the balloon.
        /// </summary>
        public void Update(int pid)
        {
            DB.db.SQLCmd("UPDATE info SET pokazane = 1 WHERE pid = @p0", pid);
        }
    }

    /// <summary>
    /// Setting schemes; terminals know a scheme by its position in this order.
    /// </summary>
    public class Schematy
    {
        public string nazwa;

        public DataTable Fill()
        {
            return DB.db.GetDTFromDB("SELECT * FROM schematy ORDER BY pid");
        }

        public void Insert()
        {
            DB.db.SQLCmd("INSERT INTO schematy (nazwa) VALUES (@p0)", nazwa);
        }

        public void Update(int pid)
        {
            DB.db.SQLCmd("UPDATE schematy SET nazwa = @p0 WHERE pid = @p1", nazwa, pid);
        }
    }

    /// <summary>
    /// Price names of a company's ERP (table ceny), for the price choices of the templates.
    /// </summary>
    public class Ceny
    {
        protected virtual string tabela { get { return "ceny"; } }
        public string nazwa;
        public string podmiot;

        public DataTable Fill(string podmiot)
        {
            return DB.db.GetDTFromDB(string.Format("SELECT id, nazwa FROM {0} WHERE podmiot = @p0 ORDER BY id", tabela), podmiot);
        }

        /// <summary>
        /// The companies whose prices were read at a terminal's login.
        /// </summary>
        public DataTable Podmioty()
        {
            return DB.db.GetDTFromDB(string.Format("SELECT DISTINCT podmiot FROM {0} ORDER BY podmiot", tabela));
        }

        public void Delete(string podmiot)
        {
            DB.db.SQLCmd(string.Format("DELETE FROM {0} WHERE podmiot = @p0", tabela), podmiot);
        }

        public void InsertOrUpdate(int id)
        {
            if (DB.db.SQLCmd(string.Format("UPDATE {0} SET nazwa = @p0 WHERE id = @p1 AND podmiot = @p2", tabela), nazwa, id, podmiot) == 0)
                DB.db.SQLCmd(string.Format("INSERT INTO {0} (nazwa, id, podmiot) VALUES (@p0, @p1, @p2)", tabela), nazwa, id, podmiot);
        }
    }

    /// <summary>
    /// The prices a document line can take (table ceny_dokumenty).
    /// </summary>
    public class CenyDokumenty : Ceny
    {
        protected override string tabela { get { return "ceny_dokumenty"; } }
    }

    /// <summary>
    /// Names of the ERP's own flags and fields of a company.
    /// </summary>
    public class FlagiPolaWlasne
    {
        public enum Typ { FlagaWlasna = 1, PoleWlasne = 2 }
        public string nazwa;
        public string podmiot;
        public Typ typ;

        public DataTable Fill(string podmiot, Typ typ)
        {
            return DB.db.GetDTFromDB("SELECT nazwa FROM flagi_pola_wlasne WHERE podmiot = @p0 AND typ = @p1 ORDER BY nazwa", podmiot, (int)typ);
        }

        public void Delete(string podmiot, Typ typ)
        {
            DB.db.SQLCmd("DELETE FROM flagi_pola_wlasne WHERE podmiot = @p0 AND typ = @p1", podmiot, (int)typ);
        }

        public void Insert()
        {
            DB.db.SQLCmd("INSERT INTO flagi_pola_wlasne (nazwa, podmiot, typ) VALUES (@p0, @p1, @p2)", nazwa, podmiot, (int)typ);
        }
    }
}
