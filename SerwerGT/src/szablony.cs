/*
 * Keeps template settings as static fields of o, stored as name/value text rows in the szablony
 * table for each template number and entity. Load reads every public field of o by name through
 * reflection, Save writes one field named by an anonymous object, and SetDefault applies one-time
 * per-system defaults. The values are process-wide, so loading one entity replaces the previous
 * one's settings.
 */
using System;
using System.Linq;
using System.Data;
using System.Reflection;

namespace SerwerGT
{
   public class szablony
    {
        public class o
        {
            /// <summary>
            /// The defaults 0 here and 21 in id_ceny_dok match pids in suCeny's lists
            /// ("Kartotekowa" and "Cena z kolektora"), and -1 matches the blank template entry.
            /// </summary>
            public static int id_cena1 = 0;
            public static int id_cena2 = -1;
            public static int id_cena3 = -1;
            public static int id_pole1 = -1;
            public static int id_pole2 = -1;
            public static int id_pole3 = -1;
            public static int id_pole4 = -1;
            public static int id_pole_poz_dok1 = -1;
            public static int id_ceny_dok = 21;
            public static int cena_dok_brutto = 0;
            public static bool zeruj_stany_RWPW = true;
            public static bool stanyNaMinus = true;
            public static string flaga1;
            public static string flaga2;
            public static string flaga3;
            public static string flaga4;
            public static string pole1;
            public static string pole2;
            public static string pole3;
            /// <summary>
            /// SetDefault checks this, so Load has to run first for it to reflect the stored value.
            /// </summary>
            public static bool zainicjowany = false;

            /// <summary>
            /// The values above as the program starts, which Load gives to a field the entity has not stored.
            /// </summary>
            internal static readonly System.Collections.Generic.Dictionary<string, object> domyslne = typeof(o).GetFields().ToDictionary(f => f.Name, f => f.GetValue(null));
        }


        /// <summary>
        /// Runs once per entity until zainicjowany is saved as true for it; for Optima it sets
        /// price 1 to 5.
        /// </summary>
        public static void SetDefault(Program.JakiGM jaki,string podmiot)
        {
            if (!o.zainicjowany)
            {
                switch (jaki)
                {
                    case Program.JakiGM.Subiekt:
                        break;
                    case Program.JakiGM.Optima:
                        o.id_cena1 = 5;
                        // The field is set before Save because Save writes the field's current
                        // value, not the one in the anonymous object.
                        Save(new { o.id_cena1 }, podmiot);
                        break;
                }
                o.zainicjowany = true;
                Save(new { o.zainicjowany }, podmiot);
            }
        }

        static string Cytuj(string s)
        {
            // Doubles single quotes so the value fits in a SQL string literal: a'b becomes a''b,
            // and null stays null.
            return s == null ? null : s.Replace("'", "''");
        }

        public static void Load(string podmiot)
        {          
            // Values are kept separately per opcje.nr_szablonu. If the query fails, dt is null,
            // Select throws, and every field falls back to its starting value.
            DataTable dt = DB.db.GetDTFromDB(String.Format("SELECT nazwa, wartosc FROM szablony WHERE nr_szablonu = {0} AND podmiot = '{1}'", opcje.nr_szablonu, Cytuj(podmiot)));
            Type ocena = typeof(o);
            FieldInfo[] pola = ocena.GetFields();

            foreach (var pole in pola)
            {
                try
                {
                    // A missing name makes First throw; the catch then sets the starting value.
                    object wynik = dt.Select("nazwa = '" + pole.Name + "'").First()["wartosc"];

                    // Only these five field types are converted; a stored value that fails to
                    // convert throws into the catch.
                    if (pole.FieldType.Name == "DateTime") pole.SetValue(null, Convert.ToDateTime(wynik));
                    if (pole.FieldType.Name == "String") pole.SetValue(null, wynik.ToString());
                    if (pole.FieldType.Name == "Boolean") pole.SetValue(null, Convert.ToBoolean(wynik));
                    if (pole.FieldType.Name == "Int32") pole.SetValue(null, Convert.ToInt32(wynik));
                    if (pole.FieldType.Name == "Decimal") pole.SetValue(null, Convert.ToDecimal(wynik));
                }
                catch
                {
                    // domyslne holds the initializer values, captured when o is first used.
                    // GetFields sees public fields only, so domyslne itself is neither captured
                    // nor loaded.
                    pole.SetValue(null, o.domyslne[pole.Name]);
                }

            }
        }

        /// <summary>
        /// In new { o.id_cena1 }, the property name picks the field to store.
        /// </summary>
        public static void Save<T>(T v, string podmiot)
        {
            try
            {
                string nazwa = typeof(T).GetProperties()[0].Name;
                Type o = typeof(szablony.o);
                // A null field, such as an unset flaga1, makes ToString throw, and nothing is
                // saved.
                string wartosc = Cytuj(o.GetField(nazwa).GetValue(null).ToString());
                // UPDATE runs first; a result of 0 (no row matched, or an error) leads to an
                // INSERT. Booleans are written as "True" or "False", which Convert.ToBoolean reads
                // back in Load.
                if (DB.db.SQLCmd(String.Format("UPDATE szablony SET wartosc = '{0}' WHERE nazwa = '{1}' AND nr_szablonu = {2} AND podmiot = '{3}'", wartosc, nazwa, opcje.nr_szablonu, Cytuj(podmiot))) == 0)
                {
                    DB.db.SQLCmd(String.Format("INSERT INTO szablony (wartosc, nazwa, nr_szablonu, podmiot) VALUES('{0}', '{1}', {2}, '{3}')", wartosc, nazwa, opcje.nr_szablonu, Cytuj(podmiot)));
                }
            }
            catch { }
        }
    }

   
}
