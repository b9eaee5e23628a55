/*
 * Holds the program's settings as static fields and keeps them in the konfig table, where rows are
 * grouped by template number (nr_szablonu). Load picks the template, reads its rows and copies
 * each value into the field of opcje.o whose name matches the row's nazwa. Save writes one field
 * back under the current template, first updating and then inserting if no row was updated.
 * SetDefault seeds connection settings once, and two helpers store the chosen template and the
 * allert flag in reserved template rows 0 and 1000.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.IO;
using System.Linq;

namespace SerwerGT
{
	public class opcje
	{
		/// <summary>
		/// Template whose konfig rows Load and Save use; it starts at 1, and Load turns a stored 0
		/// into 1.
		/// </summary>
		public static int nr_szablonu = 1;
		/// <summary>
		/// Read from the row with nr_szablonu 1000, which ZapiszAllert writes.
		/// </summary>
		public static bool allert = false;

		/// <summary>
		/// Load maps each public static field here by name; only string, bool, int, decimal and
		/// DateTime fields are filled from the table.
		/// </summary>
		public class o
		{
			public static string ostatniPodmiot;
			public static string hasloSQL;
			public static string pathXML;
			public static bool autentykacja;
			public static string serwerSQL;
			public static string userSQL;
			public static int rfid;
			public static int motyw;
			public static bool zamowieniaRoznicowe;
			public static bool nowePozycjeKompletacja;
			public static bool KompletneKompletacje;
			public static bool FlagiWlasne;
			public static string opak1;
			public static string opak2;
			public static string opak3;
			public static bool zainicjowany;
			public static int port = 8080;
			public static bool logTCP = false;
			public static string cdn_konfig = "CDN_KNF_Konfiguracja";
			public static bool wlaczKodyWazone = false;
			public static string listaPrefiksow = "27";
			public static int dlugoscPrefiksu = 2;
			public static int startPrefiksu = 1;
			public static int dlugoscIndeksu = 4;
			public static int startIndeksu = 3;
			public static int dlugoscWagi = 2;
			public static int startWagi = 8;
			public static int dlugoscWagiUlamki = 3;
			public static int startWagiUlamki = 10;
			public static bool dzwiek = true;
			public static bool wibracje = true;
			public static int poczatekEAN = 1;
			public static int koniecEAN = 1000;
			public static string znacznikKoncaEAN = "";
			public static int typDruk = 0;
			public static int typLacza = 0;
			public static int wielkoscEtykiety = 0;
			public static int rozdzielczosc = 0;
			public static string ip = "";
			public static string mac = "";
			public static int portDruk = 9100;
			public static bool sprawdzStany = true;
			public static bool szybkieSkanowanie = false;
			public static bool scalajTowary = true;
			public static bool blokujPowtorzeniaEAN = false;
			public static decimal domyslnaIlosc = decimal.One;
			public static int kodyObce = 0;
			public static bool kodJakoSymbol = false;
			public static bool kod_dostawcy = false;
			public static string domyslnaNazwa = "";
			public static int verDB = 0;
		}

		public static void SetDefault(Program.JakiGM jaki)
		{
			// The guard is itself saved, so once Load has read a true value from the table, later
			// calls do nothing.
			if (!opcje.o.zainicjowany)
			{
				string serwer = "";
				try
				{
					SqlDataSourceEnumerator instance = SqlDataSourceEnumerator.Instance;
					DataTable dataSources = instance.GetDataSources();
					// Of the SQL Server instances found on the network, only those named OPTIMA
					// are kept.
					DataRow[] serwery = dataSources.Select("InstanceName='OPTIMA'");
					// Any failure here, including no server found (serwery[0] out of range), leaves
					// the server name empty.
					serwer = string.Format("{0}\\{1}", serwery[0]["ServerName"].ToString(), serwery[0]["InstanceName"].ToString());
				}
				catch
				{
				}
				// Only Optima gets SQL credentials; the other systems just get the initialised
				// flag set.
				if (jaki == Program.JakiGM.Optima)
				{
					opcje.o.hasloSQL = "PLACEHOLDER_PASSWORD";
					opcje.o.serwerSQL = serwer;
					opcje.o.userSQL = "sa";
					opcje.Save(new { opcje.o.hasloSQL });
					opcje.Save(new { opcje.o.serwerSQL });
					opcje.Save(new { opcje.o.userSQL });
				}
				// The flag must be set before Save, because Save reads the field's current value,
				// not its argument.
				opcje.o.zainicjowany = true;
				opcje.Save(new { opcje.o.zainicjowany });
			}
		}
		public static void Load()
		{
			opcje.Load(0);
		}
		public static void Load(int nrSzablonu)
		{
			// Zero means the template number comes from the row stored under nr_szablonu 0; if the
			// read fails, the previous number is kept.
			if (nrSzablonu == 0)
			{
				try
				{
					opcje.nr_szablonu = Convert.ToInt32(DB.db.GetValueSQL("SELECT wartosc FROM konfig WHERE nr_szablonu = 0"));
					if (opcje.nr_szablonu == 0)
					{
						opcje.nr_szablonu = 1;
					}
				}
				catch
				{
				}
			}
			else
			{
				opcje.nr_szablonu = nrSzablonu;
			}
			// A missing or unparsable value leaves allert unchanged.
			try
			{
				opcje.allert = Convert.ToBoolean(DB.db.GetValueSQL("SELECT wartosc FROM konfig WHERE nr_szablonu = 1000"));
			}
			catch
			{
			}
			DataTable dt = DB.db.GetDTFromDB(string.Format("SELECT nazwa, wartosc FROM konfig WHERE nr_szablonu = {0}", opcje.nr_szablonu));
			Type type = typeof(opcje.o);
			System.Reflection.FieldInfo[] fields = type.GetFields();
			for (int i = 0; i < fields.Length; i++)
			{
				System.Reflection.FieldInfo fieldInfo = fields[i];
				try
				{
					// First() throws when no row has this name, so the field keeps its default;
					// for example, with no 'port' row, port stays 8080.
					object thisVal = dt.Select("nazwa = '" + fieldInfo.Name + "'").First()["wartosc"];
					if (fieldInfo.FieldType.Name == "DateTime")
					{
						fieldInfo.SetValue(null, Convert.ToDateTime(thisVal));
					}
					if (fieldInfo.FieldType.Name == "String")
					{
						fieldInfo.SetValue(null, thisVal.ToString());
					}
					if (fieldInfo.FieldType.Name == "Boolean")
					{
						fieldInfo.SetValue(null, Convert.ToBoolean(thisVal));
					}
					if (fieldInfo.FieldType.Name == "Int32")
					{
						fieldInfo.SetValue(null, Convert.ToInt32(thisVal));
					}
					if (fieldInfo.FieldType.Name == "Decimal")
					{
						fieldInfo.SetValue(null, Convert.ToDecimal(thisVal));
					}
				}
				catch
				{
					// Sets the field to the value it already holds, so any conversion failure
					// leaves it as it was.
					fieldInfo.SetValue(null, fieldInfo.GetValue(null));
				}
			}
			// For Subiekt with no stored XML path, subiekt.xml is looked for under common
			// application data and then under the user's application data.
			if (Program.jakiGM == Program.JakiGM.Subiekt && string.IsNullOrEmpty(opcje.o.pathXML) && !Program.navireo)
			{
				string plik = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				plik += "\\Insert\\Insert GT\\subiekt.xml";
				if (!File.Exists(plik))
				{
					plik = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
					plik += "\\Insert\\Insert GT\\subiekt.xml";
					if (!File.Exists(plik))
					{
						Program.WriteLogGT("", "Brak pliku: " + plik, null);
						// pathXML stays empty, so the search runs again on the next Load.
						return;
					}
				}
				opcje.o.pathXML = plik;
				opcje.Save(new { opcje.o.pathXML });
			}
		}
		/// <summary>
		/// T is meant to be an anonymous type such as new { opcje.o.port }, whose only property
		/// name ("port") names the field to store; the value is read from that field. Any error,
		/// such as a null field value, means nothing is saved.
		/// </summary>
		public static void Save<T>(T v)
		{
			try
			{
				string nazwa = typeof(T).GetProperties()[0].Name;
				Type type = typeof(opcje.o);
				// Single quotes are doubled so the value stays one SQL string literal.
				string wartosc = type.GetField(nazwa).GetValue(null).ToString().Replace("'", "''");
				if (DB.db.SQLCmd(string.Format("UPDATE konfig SET wartosc = '{0}' WHERE nazwa = '{1}' AND nr_szablonu = {2}", wartosc, nazwa, opcje.nr_szablonu)) == 0)
				{
					DB.db.SQLCmd(string.Format("INSERT INTO konfig (wartosc, nazwa, nr_szablonu) VALUES('{0}', '{1}', {2})", wartosc, nazwa, opcje.nr_szablonu));
				}
			}
			catch
			{
			}
		}

		public static void ZapiszNrSzablonu()
		{
			// Deleting first leaves exactly one row under template 0 for Load to read.
			DB.db.SQLCmd(string.Format("DELETE FROM konfig WHERE nr_szablonu = 0"));
			DB.db.SQLCmd(string.Format("INSERT INTO konfig (wartosc, nazwa, nr_szablonu) VALUES('{0}', '{1}', {2})", opcje.nr_szablonu, "nr_szablonu", 0));
		}
		public static void ZapiszAllert(bool b)
		{
			DB.db.SQLCmd(string.Format("DELETE FROM konfig WHERE nr_szablonu = 1000"));
			// The bool is written as "True" or "False", which Convert.ToBoolean in Load reads
			// back.
			DB.db.SQLCmd(string.Format("INSERT INTO konfig (wartosc, nazwa, nr_szablonu) VALUES('{0}', '{1}', {2})", b, "allert", 1000));
		}
	}
}
