using SerwerGT;
using System.Collections.Generic;
using System.Data;

namespace SerwerGT {
    public class GM {
        public orders.Login login;
        public navireo navireo = new navireo();

        public virtual threadServer.Err Login(orders.Login login) {
            return null;
        }

        public virtual void Logout() {

        }

        public virtual T WyslijUzytkownikow<T>(orders.ParamUzytkownik podmiot) {
            var lista = new List<orders.Uzytkownik>();

            var ms = new mssql();
            ms.SetServerPath();
            ms.podmiot = podmiot.podmiot;


            var dt = ms.GetUsers();
            if (dt != null) {
                foreach (DataRow r in dt.Rows) {
                    lista.Add(new orders.Uzytkownik() { id_magazynu = (int)r["id_mag"], nazwa = r["nazwa"].ToString().Trim(), id = (int)r["id"] });
                }
            }

            return (T)System.Convert.ChangeType(lista, typeof(T));
        }

        public virtual T WyslijUzytkownikow<T>() {
            return this.WyslijUzytkownikow<T>(new orders.ParamUzytkownik() { podmiot = login.podmiot });
        }


        /// <summary>
        /// The database of a company on the ERP stand-in (stubs/).
        /// </summary>
        public static string PlikPodmiotu(string podmiot) {
            return System.IO.Path.Combine("erp", podmiot + ".db");
        }

        public virtual string GetNIP() {
            return null;
        }

        public virtual T WyslijPodmioty<T>() {
            mssql ms = new mssql();
            ms.SetServerPath();
            DataTable dt = ms.GetListOfDB();
            if (dt == null)
                return default(T);

            List<orders.Podmiot> lista = new List<orders.Podmiot>();
            foreach (DataRow r in dt.Rows) {
                string podmiot = r["database_name"].ToString();
                if (podmiot == "master" || podmiot == "tempdb" || podmiot == "model" || podmiot == "msdb")
                    continue;

                lista.Add(new orders.Podmiot() { nazwa = podmiot });
            }
            return (T)System.Convert.ChangeType(lista, typeof(T));
        }

        public virtual T ZalozTowary<T>(List<orders.Towar> towary) where T : class {
            return null;
        }

        public virtual T WyslijTowaryCalosc<T>(orders.ParamTowary pt) where T : class {
            return null;
        }

        public virtual T WyslijTowary<T>(orders.ParamTowary pt) where T : class {
            return null;
        }

        public virtual T WyslijCeny<T>(orders.ParamTowary pt) where T : class {
            return null;
        }

        public virtual T WyslijJMDodatkowe<T>(orders.ParamTowary pt) where T : class {
            return null;
        }

        public virtual T WyslijCechy<T>(orders.ParamTowary pt) where T : class {
            return null;
        }

        public virtual T WyslijWielokody<T>(orders.ParamTowary pt) where T : class {
            return null;
        }

        public virtual T WyslijVAT<T>() where T : class {
            return null;
        }

        public virtual T WyslijGrupy<T>() where T : class {
            return null;
        }

        public virtual T WyslijJM<T>() where T : class {
            return null;
        }

        public virtual T WyslijNazwyCen<T>() where T : class {
            return null;
        }

        public virtual T WyslijNazwyCenWszystkie<T>() where T : class {
            return null;
        }

        public virtual T WyslijNazwyCenPol<T>() where T : class {
            return null;
        }

        public virtual T WyslijCechy<T>() where T : class {
            return null;
        }

        public virtual T WyslijZdjecia<T>(orders.ParamTowary pt) where T : class {
            return null;
        }

        public virtual T WyslijSkladniki<T>(orders.ParamTowary pt) where T : class {
            return null;
        }

        public virtual List<threadServer.Err> ZalozDokumenty<T>(List<orders.Dokument> dokumenty) {
            return null;
        }

        public virtual T WyslijListeDokumenty<T>(orders.ParamDokumenty pd) where T : class {
            return null;
        }

        public virtual T WyslijDokumenty<T>(List<orders.Dokument> lista) where T : class {
            return null;
        }

        public virtual T WyslijSN<T>(orders.ParamSN ps) where T : class {
            return null;
        }

        public virtual T WyslijMagazyny<T>() where T : class {
            return null;
        }

        public virtual T WyslijStany<T>(orders.ParamStany ps) where T : class {
            return null;
        }

        public virtual T WyslijKontrahentow<T>(orders.ParamKontrahenci pk) where T : class {
            return null;
        }

        public virtual T ZalozKontrahentow<T>(List<orders.Kontrahent> kontrahenci) where T : class {
            return null;
        }

        public string AlfanumericInc(string v) {
            if (v == "")
                return "1";

            int pos = 0;
            for (; pos < v.Length; pos++) {
                if (char.IsDigit(v[pos])) {
                    break;
                }
            }

            // Only the digits that follow the prefix are counted up; what comes after them stays.
            int end = pos;
            while (end < v.Length && char.IsDigit(v[end])) end++;

            try {
                int i = System.Convert.ToInt32(v.Substring(pos, end - pos));
                i++;
                return v.Substring(0, pos) + i + v.Substring(end);
            }
            catch {
                return v.Substring(0, pos) + "1";
            }
        }
    }
}
