/*
 * Defines the command names and protobuf-net message contracts exchanged with clients, plus the
 * process entry point that runs the server. Main allows only one running instance through a named
 * mutex, reads start-up switches and a registry value into Program's static fields, opens the log
 * files, starts a rootServer, and then pumps Windows Forms messages until a stop file appears.
 * After that it stops the listener, ends the server thread and removes its marker file.
 * DajWersjeProtokolu reads Program.jakiGM, so it returns the right protocol version only after
 * CzytajUstawienia has run. The nested contract classes hold no logic beyond constructors, and
 * their ProtoMember numbers define the wire format.
 */
namespace SerwerGT
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using ProtoBuf;

    /// <summary>
    /// Holds no state: its members are string constants, one static method and nested message
    /// classes, so nothing here needs to be created or initialised.
    /// </summary>
    public class orders
    {
        /// <summary>
        /// Each constant is a distinct string. Those ending in 2 have values of their own, so they
        /// are separate commands and not aliases of the names without the suffix; changing any
        /// value changes the text a peer has to use.
        /// </summary>
        public const string orCzytajTowary = "CzytajTowary";
        public const string orCzytajDokumenty = "CzytajDokumenty";
        public const string orWyslijTowary = "WyslijTowary";
        public const string orWyslijTowary2 = "WyslijTowary2";
        public const string orWyslijCeny = "WyslijCeny";
        public const string orWyslijCeny2 = "WyslijCeny2";
        public const string orWyslijWielokody = "WyslijWielokody";
        public const string orWyslijWielokody2 = "WyslijWielokody2";
        public const string orWyslijJMDodatkowe = "WyslijJMDodatkowe";
        public const string orWyslijJMDodatkowe2 = "WyslijJMDodatkowe2";
        /// <summary>Wysła grupy (na żądanie klienta)
        /// </summary>
        public const string orWyslijGrupy = "WyslijGrupySlownik";
        /// <summary>Wysła stawki vat (na żądanie klienta)
        /// </summary>
        public const string orWyslijVAT = "WyslijVATSlownik";
        /// <summary>Wysła jednostki miary (na żądanie klienta)
        /// </summary>
        public const string orWyslijJM = "WyslijJMSlownik";
        /// <summary>Wysła towary z cenami, oraz wielokodami, JM dodatkowymi, oraz grupami, jednostkami i VAT
        /// </summary>
        public const string orWyslijTowarZagniezdzony = "WyslijTowarZagniezdzony";
        public const string orWyslijTowarZagniezdzony2 = "WyslijTowarZagniezdzony2";
        public const string orWyslijDokumenty = "WyslijDokumenty";
        public const string orWyslijSN = "WyslijSN";
        public const string orWyslijSN2 = "WyslijSN2";
        public const string orWyslijStany = "WyslijStany";
        public const string orWyslijStany2 = "WyslijStany2";
        public const string orWyslijMagazyny = "WyslijMagazyny";
        public const string orWyslijKontrahentow = "WyslijKontrahentow";
        public const string orWyslijKontrahentow2 = "WyslijKontrahentow2";
        public const string orWyslijTypy = "WyslijTypy";
        public const string orWyslijUzytkownikow = "WyslijUzytkownikow";
        /// <summary>Wyśle datę i godzinę aktualną bazy w odpowiedzi (wywoływane na początku programu)
        /// </summary>
        public const string orLogujTylko = "LogujTylko";
        /// <summary>Wyśle na serwer nazwy cen w odpowiedzi
        /// </summary>
        public const string orWyslijNazwyCenPol = "WyslijNazwyCenPol";
        /// <summary>Wylogowanie terminala
        /// </summary>
        public const string orWyloguj = "Wyloguj";
        public const string orWyslijPodmioty = "WyslijPodmioty";
        /// <summary>Wyśle aktualne ustawienia kodów wagowych
        /// </summary>
        public const string orWyslijKodyWagowe = "WyslijKodyWagowe";
        public const string orWyslijOpcje = "WyslijOpcje";
        public const string orWyslijSchematy = "WyslijSchematy";
        /// <summary>Wysyła info do klienta, jak komenda doszła
        /// </summary>
        public const string orServerAlive = "ServerAlive";
        /// <summary>Terminal info, że żyje (powoduje, że sesja nie wygasa)
        /// </summary>
        public const string orZyje = "Zyje";
        /// <summary>Wyśle numer wersji bazy gt.
        /// </summary>
        public const string orWyslijWersje = "WyslijWersje";
        /// <summary>
        /// Rozpakuje instalator i odpali go.
        /// </summary>
        public const string orWyslijInstalator = "WyslijInstalator";
        /// <summary>Odczyta logi XMAG z serwera.
        /// </summary>
        public const string orCzytajLog = "CzytajLog";
        public const string orCzytajKontrahentow = "CzytajKontrahentow";
        public const string orWyslijDokumentyZaznaczone = "WyslijDokumentyZaznaczone";
        /// <summary>
        /// Cechy idące do klienta
        /// </summary>
        public const string orWyslijCechy = "WyslijCechy";
        public const string orWyslijCechy2 = "WyslijCechy2";
        /// <summary>
        /// Słownik cech
        /// </summary>
        public const string orWyslijSlownikCech = "WyslijSlownikCech";
        /// <summary>
        /// Unlike its neighbours, this value keeps the or prefix of the constant name, so any code
        /// that matches the command must use that exact spelling.
        /// </summary>
        public const string orWyslijZdjecia = "orWyslijZdjecia";
        public const string orWyslijSkladniki = "WyslijSkladniki";
        public const string orWyslijSkladniki2 = "WyslijSkladniki2";

        // ***** Rozkazy *****
        /// <summary>
        /// Podaje wersję protokołu, jaki udostępnia XMAG Serwer
        /// <para>Wszytko co jest konieczne powinno być w kodzie metody statycznej</para>
        /// </summary>
        /// <returns>Wersja protokołu</returns>
        public static int DajWersjeProtokolu()
        {
            // Program.jakiGM starts at the field initializer's first enum member and is changed
            // only by CzytajUstawienia. Calling this before the settings are read therefore takes
            // the first case. Example: a registry value that selects the third member makes this
            // return opOrders.verProtocol.
            switch (Program.jakiGM)
            {
                case Program.JakiGM.Subiekt:
                    return suOrders.verProtocol;
                case Program.JakiGM.Nexo:
                    // The second member breaks out of the switch, as does any value outside the
                    // three listed. Both paths end at the return 0 below, so 0 alone does not show
                    // which of them was taken.
                    break;
                case Program.JakiGM.Optima:
                    return opOrders.verProtocol;
                default:
                    break;
            }

            return 0;
        }

        #region Rodzaje wymienianych paczek
        /// <summary>
        /// Dane do logowania
        /// <para>Przysyłane z serwera</para>
        /// </summary>
        [ProtoContract]
        public class Login
        {
            /// <summary>
            /// ProtoMember numbers are the tags written on the wire, and peers match fields by tag,
            /// not by name. Renaming a field keeps compatibility, but renumbering it or reusing a
            /// tag for another field breaks it, so new fields need unused numbers.
            /// </summary>
            [ProtoMember(1)]
            public string order;
            /// <summary>Serwer sql</summary>
            [ProtoMember(2)]
            public string serwer;
            /// <summary>Nazwa bazy (podmiotu)</summary>
            [ProtoMember(3)]
            public string podmiot;
            /// <summary>Nazwa użytkownika (nie używa się)</summary>
            [ProtoMember(4)]
            public string uzytkownik;
            /// <summary>Hasło użytkownika (nie używa się)</summary>
            [ProtoMember(5)]
            public string uzytkownikHaslo;
            /// <summary>Login do bazy Postgre</summary>
            [ProtoMember(6)]
            public string uzytkownikSQL;
            /// <summary>Hasło do bazy Postgre</summary>
            [ProtoMember(7)]
            public string uzytkownikSQLHaslo;
            /// <summary>True jak autentykacja serwera MS SQL windowsowa</summary>
            [ProtoMember(8)]
            public bool autentykacja;
            /// <summary>Nazwa terminala
            /// <para>(dla gidipów puste)</para>
            /// </summary>
            [ProtoMember(9)]
            public string nazwa_terminala;
            /// <summary>Numer identyfikacyjny terminala
            /// <para>(dla gidipów puste)</para>
            /// </summary>
            [ProtoMember(10)]
            public string device_id;
            /// <summary>Numer wersji aplikacji</summary>
            [ProtoMember(11)]
            public string ver;
            /// <summary>Numer wersji bazy b2b</summary>
            [ProtoMember(12)]
            public int ver_id;
            /// <summary>Protokół wersji aplikacji</summary>
            [ProtoMember(13)]
            public int ver_protocol;
        }

        /// <summary>Opisuje uzytkownika programu
        /// </summary>
        [ProtoContract]
        public class Uzytkownik
        {
            [ProtoMember(1)]
            public string nazwa;
            [ProtoMember(2)]
            public int id_magazynu;
            [ProtoMember(3)]
            public int id;

            /// <summary>Konstruktory
            /// </summary>
            public Uzytkownik()
            {
            }

            /// <summary>
            /// Sets all three serialized fields. The empty constructor above is the one
            /// protobuf-net uses to create instances when it deserializes.
            /// </summary>
            public Uzytkownik(string nazwa, int id_magazynu, int id)
            {
                this.nazwa = nazwa;
                this.id_magazynu = id_magazynu;
                this.id = id;
            }
        }

        /// <summary>
        /// Carries a single string at tag 1, the same shape as Podmiot below, yet it is a separate
        /// contract type.
        /// </summary>
        [ProtoContract]
        public class ParamUzytkownik
        {
            [ProtoMember(1)]
            public string podmiot;
        }

        [ProtoContract]
        public class Podmiot
        {
            [ProtoMember(1)]
            public string nazwa;
        }

        /// <summary>
        /// Versja aplikacji/rozkazu
        /// <para>Używane do porównania protokołu pomiędzy aplikacją a serwerem gt</para>
        /// </summary>
        [ProtoContract]
        public class Wersja
        {
            /// <summary>
            /// verProtocol is an int so it can be compared numerically with the value
            /// DajWersjeProtokolu returns, while wersja is free text.
            /// </summary>
            [ProtoMember(1)]
            public int verProtocol;
            [ProtoMember(2)]
            public string wersja;
        }

        /// <summary>
        /// Instalator i wersja.
        /// </summary>
        [ProtoContract]
        public class Instalator
        {
            /// <summary>
            /// Instalator w buforze bajtów.
            /// </summary>
            [ProtoMember(1)]
            public byte[] instalator;
            /// <summary>
            /// Wersja instalatora.
            /// </summary>
            [ProtoMember(2)]
            public string ver;
        }

        /// <summary>
        /// Log X-MAG.
        /// </summary>
        [ProtoContract]
        public class Log
        {
            /// <summary>
            /// Log w buforze bajtów.
            /// </summary>
            [ProtoMember(1)]
            public byte[] log;
            /// <summary>
            /// Nazwa pliku
            /// </summary>
            [ProtoMember(2)]
            public string nazwaPliku;
        }

        /// <summary>Towar
        /// </summary>
        [ProtoContract]
        public class Towar
        {
            /// <summary>
            /// Among the reference fields, only ceny starts with an object (a new Cena). A Towar
            /// built in code therefore always has a price holder, while kody_dodatkowe,
            /// jm_dodatkowe, cechy, skladniki and zdjecia start null and must be created before
            /// items are added.
            /// </summary>
            [ProtoMember(1)]
            public int id;
            [ProtoMember(2)]
            public string ean;
            [ProtoMember(3)]
            public string nazwa;
            [ProtoMember(4)]
            public string symbol;
            /// <summary>
            /// Wielokody
            /// </summary>
            [ProtoMember(5)]
            public List<orders.Wielokod> kody_dodatkowe;
            /// <summary>
            /// pole1 to pole4 are plain strings with no meaning fixed by this class.
            /// </summary>
            [ProtoMember(6)]
            public string pole1;
            [ProtoMember(7)]
            public string pole2;
            [ProtoMember(8)]
            public string pole3;
            [ProtoMember(9)]
            public string pole4;
            [ProtoMember(10)]
            public string jm;
            /// <summary>
            /// id_vat and the later id_grupy are bare integer references, and nothing in this class
            /// checks that a matching VAT or Grupy entry exists.
            /// </summary>
            [ProtoMember(11)]
            public int id_vat;
            /// <summary>
            /// Ceny
            /// </summary>
            [ProtoMember(12)]
            public orders.Cena ceny = new orders.Cena();
            /// <summary>
            /// JM dodatkowe
            /// </summary>
            [ProtoMember(13)]
            public List<orders.JMDodatkowa> jm_dodatkowe;
            /// <summary>
            /// Grupa towarów
            /// </summary>
            [ProtoMember(14)]
            public int id_grupy;
            /// <summary>
            /// Cechy asortymentu jakie posiada towar
            /// </summary>
            [ProtoMember(15)]
            public List<orders.CechaTowar> cechy;
            /// <summary>
            /// Zdjęcia
            /// </summary>
            [ProtoMember(16)]
            public List<orders.Zdjecie> zdjecia = null;
            /// <summary>
            /// 1 - towar, 2 - usługa
            /// </summary>
            [ProtoMember(17)]
            public int rodzaj;
            /// <summary>
            /// składniki towaru złożonego
            /// </summary>
            [ProtoMember(18)]
            public List<orders.Skladnik> skladniki;
            /// <summary>
            /// Jednostka zakupu (wg wariantów)
            /// </summary>
            [ProtoMember(19)]
            public string jmZakup;
            /// <summary>
            /// Jednostka sprzedaży (wg wariantów)
            /// </summary>
            [ProtoMember(20)]
            public string jmSprzedaz;
        }

        /// <summary>
        /// A component row of a composite item, made of integer references and a quantity, with no
        /// constructor.
        /// </summary>
        [ProtoContract]
        public class Skladnik
        {
            [ProtoMember(1)]
            public int pid_skladnika;
            /// <summary>
            /// ilosc is a double, so a quantity such as 0.1 is stored as the nearest binary value
            /// and not exactly.
            /// </summary>
            [ProtoMember(2)]
            public double ilosc;
            [ProtoMember(3)]
            public int pid_kompletu;
            [ProtoMember(4)]
            public int pid;
        };

        /// <summary>Ceny towaru
        /// </summary>
        [ProtoContract]
        public class Cena
        {
            /// <summary>
            /// The three prices are doubles, so a price such as 19.99 travels as the nearest binary
            /// fraction.
            /// </summary>
            [ProtoMember(1)]
            public double cena1;
            [ProtoMember(2)]
            public double cena2;
            [ProtoMember(3)]
            public double cena3;
            /// <summary>
            /// id_towaru is a field of its own and nothing here keeps it equal to the id of the
            /// Towar that holds this Cena.
            /// </summary>
            [ProtoMember(4)]
            public int id_towaru;
        };

        /// <summary>JM Dodatkowa
        /// </summary>
        [ProtoContract]
        public class JMDodatkowa
        {
            [ProtoMember(1)]
            public double przelicznik;
            [ProtoMember(2)]
            public string nazwa;
            [ProtoMember(3)]
            public int id_towaru;
            [ProtoMember(4)]
            public int id;

            /// <summary>Konstruktory
            /// </summary>
            public JMDodatkowa()
            {
            }

            /// <summary>
            /// Sets przelicznik, nazwa and id only. id_towaru stays 0 unless it is assigned after
            /// construction.
            /// </summary>
            public JMDodatkowa(double przelicznik, string nazwa, int id)
            {
                this.przelicznik = przelicznik;
                this.nazwa = nazwa;
                this.id = id;
            }
        }

        /// <summary>Jednostka miary giełdowej GT
        /// <para>NIE jednostka miary towaru !</para>
        /// </summary>
        [ProtoContract]
        public class JM
        {
            [ProtoMember(1)]
            public string nazwa;

            /// <summary>Konstruktory
            /// </summary>
            public JM()
            {
            }

            public JM(string nazwa)
            {
                this.nazwa = nazwa;
            }
        }

        [ProtoContract]
        public class CechaTowar
        {
            [ProtoMember(1)]
            public int id;
            [ProtoMember(2)]
            public int id_towaru;
            [ProtoMember(3)]
            public int id_cechy;
        }

        /// <summary>
        /// Słownikowe cechy
        /// </summary>
        [ProtoContract]
        public class Cecha
        {
            [ProtoMember(1)]
            public int id_cechy;
            [ProtoMember(2)]
            public string nazwa;

            /// <summary>Konstruktory
            /// </summary>
            public Cecha()
            {
            }

            /// <summary>
            /// The parameter called id is stored in id_cechy, so the arguments are the dictionary
            /// id first and the name second.
            /// </summary>
            public Cecha(int id, string nazwa)
            {
                this.id_cechy = id;
                this.nazwa = nazwa;
            }
        }

        /// <summary>Stawka VAT
        /// </summary>
        [ProtoContract]
        public class VAT
        {
            [ProtoMember(1)]
            public int id;
            [ProtoMember(2)]
            public double wartosc;
            [ProtoMember(3)]
            public string symbol;

            /// <summary>Konstruktory
            /// </summary>
            public VAT()
            {
            }

            public VAT(int id, decimal wartosc, string symbol)
            {
                this.id = id;
                this.wartosc = Convert.ToDouble(wartosc);
                this.symbol = symbol;
            }
        }

        /// <summary>Grupy towarów
        /// </summary>
        [ProtoContract]
        public class Grupy
        {
            [ProtoMember(1)]
            public int id;
            [ProtoMember(2)]
            public string nazwa;

            /// <summary>Konstruktory
            /// </summary>
            public Grupy()
            {
            }

            public Grupy(int id, string nazwa)
            {
                this.id = id;
                this.nazwa = nazwa;
            }
        }

        /// <summary>Wielokod towarowy
        /// </summary>
        [ProtoContract]
        public class Wielokod
        {
            [ProtoMember(1)]
            public string ean_dod;
            [ProtoMember(2)]
            public double przelicznik;
            [ProtoMember(3)]
            public int id_towaru;
            [ProtoMember(4)]
            public int id;
            [ProtoMember(5)]
            public string jm;

            public Wielokod()
            {
            }

            /// <summary>
            /// Sets every serialized field except jm, which stays null unless it is assigned
            /// afterwards.
            /// </summary>
            public Wielokod(string ean_dod, double przelicznik, int id_towaru, int id)
            {
                this.ean_dod = ean_dod;
                this.przelicznik = przelicznik;
                this.id_towaru = id_towaru;
                this.id = id;
            }
        }

        /// <summary>
        /// Filter sent with item queries. Unset ints stay 0 and unset strings stay null;
        /// protobuf-net omits both from the message, so the receiver sees the same defaults.
        /// </summary>
        [ProtoContract]
        public class ParamTowary
        {
            [ProtoMember(1)]
            public int id_tryb_szukania;
            [ProtoMember(2)]
            public string nazwa;
            [ProtoMember(3)]
            public string ean;
            [ProtoMember(4)]
            public string symbol;
            [ProtoMember(5)]
            public int id_grupy;
            [ProtoMember(6)]
            public int id;
            /// <summary>
            /// data is a string, so its format is whatever both sides use; this class neither
            /// parses nor checks it.
            /// </summary>
            [ProtoMember(7)]
            public string data;
            [ProtoMember(8)]
            public int id_towaru_dla_zdjecia;
        }

        /// <summary>
        /// The whole image travels as one byte array inside a single message, so the message grows
        /// with the size of the picture.
        /// </summary>
        [ProtoContract]
        public class Zdjecie
        {
            [ProtoMember(1)]
            public byte[] zdjecie;
        }

        [ProtoContract]
        public class NazwyCen
        {
            [ProtoMember(1)]
            public string nazwa;
            /// <summary>
            /// 0 - cena w zl, 1 - cena w euro, 2 - cena w usd
            /// </summary>
            [ProtoMember(2)]
            public int id;
        }

        [ProtoContract]
        public class NazwyCenPol
        {
            /// <summary>
            /// The three price names are text labels, while pole1 to pole4 below are ints even
            /// though Towar's fields of the same names are strings.
            /// </summary>
            [ProtoMember(1)]
            public string cena1;
            [ProtoMember(2)]
            public string cena2;
            [ProtoMember(3)]
            public string cena3;
            /// <summary>
            /// pole1 opis pola i co jego zastępuje
            /// </summary>
            [ProtoMember(4)]
            public int pole1;
            [ProtoMember(5)]
            public int pole2;
            [ProtoMember(6)]
            public int pole3;
            [ProtoMember(7)]
            public int pole4;
            [ProtoMember(8)]
            public bool onlyNumericEAN;
            /// <summary>
            /// Czy włączyć pozycje na raz (off dla gidipów)
            /// </summary>
            [ProtoMember(9)]
            public bool nowePozycjeKompletacji;
            /// <summary>
            /// data RRRR-MM-DD - format
            /// </summary>
            [ProtoMember(10)]
            public string data;
            /// <summary>
            /// Ilość towarów w bazie
            /// </summary>
            [ProtoMember(11)]
            public int ileTowarow;
            /// <summary>
            /// poleDodatkowePozDok1 and the three opakowanie strings have no defaults and are null
            /// or 0 unless set.
            /// </summary>
            [ProtoMember(12)]
            public int poleDodatkowePozDok1;
            [ProtoMember(13)]
            public string opakowanie1;
            [ProtoMember(14)]
            public string opakowanie2;
            [ProtoMember(15)]
            public string opakowanie3;
        }

        /// <summary>
        /// id to id_towaru, a nie id_stanu
        /// </summary>
        [ProtoContract]
        public class Stany
        {
            /// <summary>
            /// There is no id field, so within a message only id_magazyn and id_towaru tell one
            /// stock row from another.
            /// </summary>
            [ProtoMember(1)]
            public int id_magazyn;
            [ProtoMember(2)]
            public double stan;
            [ProtoMember(3)]
            public int id_towaru;

            public Stany()
            {
            }

            /// <summary>
            /// stan comes in as decimal and is converted to double. For example 12.5m becomes
            /// exactly 12.5, but a value like 0.1m becomes the nearest double.
            /// </summary>
            public Stany(int id_magazyn, decimal stan, int id_towaru)
            {
                this.id_magazyn = id_magazyn;
                this.stan = Convert.ToDouble(stan);
                this.id_towaru = id_towaru;
            }
        }

        [ProtoContract]
        public class ParamStany
        {
            [ProtoMember(1)]
            public int id_magazynu;
            [ProtoMember(2)]
            public int id_towaru;
        }

        [ProtoContract]
        public class SN
        {
            [ProtoMember(1)]
            public string sn;
            [ProtoMember(2)]
            public int id_towaru;
            [ProtoMember(3)]
            public int id;
            [ProtoMember(4)]
            public int id_mag;

            public SN()
            {
            }

            /// <summary>
            /// The parameter order is sn, id_towaru, id_mag, id. This differs from the tag order
            /// (id is tag 3, id_mag tag 4), so positional arguments must follow this signature and
            /// not the contract.
            /// </summary>
            public SN(string sn, int id_towaru, int id_mag, int id)
            {
                this.sn = sn;
                this.id_towaru = id_towaru;
                this.id_mag = id_mag;
                this.id = id;
            }
        }

        [ProtoContract]
        public class ParamSN
        {
            [ProtoMember(1)]
            public int id_magazynu;
            [ProtoMember(2)]
            public string sn;
        }

        [ProtoContract]
        public class Magazyny
        {
            [ProtoMember(1)]
            public int id;
            [ProtoMember(2)]
            public string nazwa;
            [ProtoMember(3)]
            public string symbol;

            public Magazyny()
            {
            }

            public Magazyny(int id, string nazwa, string symbol)
            {
                this.id = id;
                this.nazwa = nazwa;
                this.symbol = symbol;
            }
        }

        [ProtoContract]
        public class Dokument
        {
            /// <summary>
            /// Carries the header of one document together with its positions, and sends both in
            /// the same message.
            /// </summary>
            [ProtoMember(1)]
            public int id;
            /// <summary>
            /// data, data_oryginalnego and the filter dates in ParamDokumenty are strings, and
            /// nothing in these classes parses or validates them.
            /// </summary>
            [ProtoMember(2)]
            public string data;
            [ProtoMember(3)]
            public int id_typ;
            [ProtoMember(4)]
            public string nr;
            [ProtoMember(5)]
            public int id_magazynu;
            [ProtoMember(6)]
            public int id_kontrahenta;
            /// <summary>
            /// protobuf-net writes an empty pozycje list as no entries at all. On the receiving
            /// side the list can therefore come back null instead of empty unless it is created
            /// beforehand.
            /// </summary>
            [ProtoMember(7)]
            public List<orders.Pozycja> pozycje;
            [ProtoMember(8)]
            public int id_magazynu_do;
            [ProtoMember(9)]
            public string uwagi;
            [ProtoMember(10)]
            public string nr_oryginalny;
            /// <summary>
            /// typ_id_docelowy and id_powiazanego are plain ints, and 0 is also what an unset field
            /// reads as after deserialization.
            /// </summary>
            [ProtoMember(11)]
            public int typ_id_docelowy;
            [ProtoMember(12)]
            public string data_oryginalnego;
            [ProtoMember(13)]
            public int id_powiazanego;
            /// <summary>
            /// Blokuj edycję dokumentu
            /// <para>0 - nie blokuj</para>
            /// <para>1 - blokuj</para>
            /// <para>2 - blokuj i oznacz że dokument już raz odblokowano i może być edytowany</para>
            /// </summary>
            [ProtoMember(14)]
            public int blokuj;
            [ProtoMember(15)]
            public bool skutekMagazynowy;
        }

        [ProtoContract]
        public class Pozycja
        {
            /// <summary>
            /// A single document line. ilosc_su and ilosc are separate doubles, and nothing here
            /// derives one from the other.
            /// </summary>
            [ProtoMember(1)]
            public int id;
            [ProtoMember(2)]
            public int id_towaru;
            [ProtoMember(3)]
            public double ilosc_su;
            [ProtoMember(4)]
            public double ilosc;
            [ProtoMember(5)]
            public double cena;
            [ProtoMember(6)]
            public string sn;
            [ProtoMember(7)]
            public int id_vat;
            [ProtoMember(8)]
            public string nazwa;
            [ProtoMember(9)]
            public string jm;
            [ProtoMember(10)]
            public string pole1;
            [ProtoMember(11)]
            public string opis;
        }

        [ProtoContract]
        public class Typ
        {
            [ProtoMember(1)]
            public int id;
            [ProtoMember(2)]
            public string nazwa;

            /// <summary>Konstruktory
            /// </summary>
            public Typ()
            {
            }

            /// <summary>
            /// Stores id and nazwa, matching tags 1 and 2 in order.
            /// </summary>
            public Typ(int id, string nazwa)
            {
                this.id = id;
                this.nazwa = nazwa;
            }
        }

        [ProtoContract]
        public class ParamDokumenty
        {
            [ProtoMember(1)]
            public string data_od;
            [ProtoMember(2)]
            public int id_typ;
            [ProtoMember(3)]
            public int id_magazynu;
            [ProtoMember(4)]
            public int id_kontrahenta;
            /// <summary>
            /// nr here is an int, whereas Dokument.nr is a string.
            /// </summary>
            [ProtoMember(5)]
            public int nr;
            [ProtoMember(6)]
            public string data_do;
        }

        [ProtoContract]
        public class Kontrahent
        {
            [ProtoMember(1)]
            public int id;
            [ProtoMember(2)]
            public string nazwa;
            [ProtoMember(3)]
            public string symbol;
            [ProtoMember(4)]
            public string nip;
            [ProtoMember(5)]
            public int jaki;
            [ProtoMember(6)]
            public string miasto;
            [ProtoMember(7)]
            public string adres;
            [ProtoMember(8)]
            public string kod;

            public Kontrahent()
            {
            }

            /// <summary>
            /// adres comes before miasto in the parameters, the reverse of their tags 7 and 6, so
            /// positional calls must follow this signature.
            /// </summary>
            public Kontrahent(int id, string nazwa, string symbol, string nip, int jaki, string adres, string miasto, string kod)
            {
                this.id = id;
                this.nazwa = nazwa;
                this.symbol = symbol;
                this.nip = nip;
                this.jaki = jaki;
                this.adres = adres;
                this.miasto = miasto;
                this.kod = kod;
            }
        }

        [ProtoContract]
        public class ParamKontrahenci
        {
            [ProtoMember(1)]
            public int id;
        }

        [ProtoContract]
        public class Opcje
        {
            /// <summary>
            /// prefiksy starts as an empty list, so a new Opcje built in code can have prefixes
            /// added without a null check.
            /// </summary>
            [ProtoMember(1)]
            public List<string> prefiksy = new List<string>();
            [ProtoMember(2)]
            public int dlugoscPrefiksu;
            [ProtoMember(3)]
            public int startPrefiksu;
            [ProtoMember(4)]
            public int dlugoscIndeksu;
            [ProtoMember(5)]
            public int startIndeksu;
            [ProtoMember(6)]
            public int dlugoscWagi;
            [ProtoMember(7)]
            public int startWagi;
            [ProtoMember(8)]
            public int dlugoscWagiUlamki;
            [ProtoMember(9)]
            public int startWagiUlamki;
            /// <summary>
            /// On a new Opcje, dzwiek and wibracje start true while every other bool starts false.
            /// </summary>
            [ProtoMember(10)]
            public bool dzwiek = true;
            [ProtoMember(11)]
            public bool wibracje = true;
            /// <summary>
            /// poczatekEAN and koniecEAN start at 1 and 1000 unless a received message or the code
            /// overwrites them.
            /// </summary>
            [ProtoMember(12)]
            public int poczatekEAN = 1;
            [ProtoMember(13)]
            public int koniecEAN = 1000;
            [ProtoMember(14)]
            public string znacznikKoncaEAN = "";
            [ProtoMember(15)]
            public int typDruk;
            [ProtoMember(16)]
            public int typLacza;
            //0 - 7 cali, 1 - 10 cali, 2 - 16 cali
            [ProtoMember(17)]
            public int wielkoscEtykiety;
            //0 - 203 DPI, 1 - 300 DPI
            [ProtoMember(18)]
            public int rozdzielczosc;
            //tylko Syronor
            [ProtoMember(19)]
            public string ip;
            //tylko Syronor
            [ProtoMember(20)]
            public string mac;
            /// <summary>
            /// tylko Syronor
            /// </summary>
            [ProtoMember(21)]
            public bool kod_dostawcy = false;
            /// <summary>
            /// tylko Syronor
            /// </summary>
            [ProtoMember(22)]
            public string domyslnaNazwa = "";
            //tylko Syronor
            [ProtoMember(23)]
            public int motyw;
            [ProtoMember(24)]
            public int portDruk;
            [ProtoMember(25)]
            public bool sprawdzStany;
            /// <summary>
            /// skanowanie jako symbol => towaru i detal/hurt/zak
            /// </summary>
            [ProtoMember(26)]
            public bool szybkieSkanowanie;
            [ProtoMember(27)]
            public bool scalajTowary;
            [ProtoMember(28)]
            public bool blokujPowtorzeniaEAN;
            /// <summary>
            /// domyslnaIlosc has no initializer and so starts at 0.0.
            /// </summary>
            [ProtoMember(29)]
            public double domyslnaIlosc;
            [ProtoMember(30)]
            public int kodyObce;
            /// <summary>
            /// czy wyszukiwanie towarów dokonuje się po symbolu
            /// </summary>
            [ProtoMember(31)]
            public bool kodJakoSymbol;
            /// <summary>
            /// Używać kodów wagowych
            /// </summary>
            [ProtoMember(32)]
            public bool wlaczKodyWazone;
        }

        [ProtoContract]
        public class Schemat
        {
            [ProtoMember(1)]
            public int id;
            [ProtoMember(2)]
            public string nazwa;
        }

        [ProtoContract]
        public class ParamOpcje
        {
            [ProtoMember(1)]
            public int id;
        }
        #endregion
    }

    /// <summary>
    /// Process-wide state lives in static fields: the switches and enum choice set by
    /// CzytajUstawienia, and the log writers that Main opens and closes.
    /// </summary>
    public static class Program
    {
        public static bool nexoDev = false;
        /// <summary>
        /// dev and navireo are written only by CzytajUstawienia in this file, once at start-up.
        /// They have no locking, and none is used here.
        /// </summary>
        public static bool dev = false;
        public static bool navireo = false;

        #region GM wybór
        /// <summary>
        /// The order of the members matters through the initializer below, which makes the first
        /// member the choice whenever the registry gives no recognised value.
        /// </summary>
        public enum JakiGM
        {
            Subiekt,
            Nexo,
            Optima,
        };

        public static JakiGM jakiGM = JakiGM.Subiekt;
        #endregion

        #region Log
        /// <summary>
        /// sw backs WriteLog and swGT backs WriteLogGT. Each stays null until Main or StartLog
        /// opens it, and both write methods swallow the exception if it is still null.
        /// </summary>
        private static System.IO.StreamWriter sw;
        /// <summary>
        /// swTCP is opened and closed in Main, and no method in this file writes to it.
        /// </summary>
        private static System.IO.StreamWriter swTCP;
        private static System.IO.StreamWriter swGT;

        /// <summary>
        /// Zapisuje do logu
        /// </summary>
        /// <param name="Err">Tekst</param>
        public static void WriteLog(string Err)
        {
            #region Zapis
            try
            {
                // Err is trimmed so leading or trailing whitespace and line breaks do not spill
                // into the log. A null Err throws inside the try and is swallowed like any write
                // failure, so this method never throws to its caller.
                sw.WriteLine(DateTime.Now + ":  " + Err.Trim());
                // Flushing after each line writes the entry to the file at once, so it is kept
                // even if the process ends before the writer is closed.
                sw.Flush();
            }
            catch { }
            #endregion
        }

        public static void WriteLogGT(string terminal, string text, string exp = null)
        {
            #region Zapis
            try
            {
                // Only carriage returns and line feeds are removed, so a multi-line exception text
                // keeps its content but fits on one log line.
                if (exp != null)
                    exp = exp.Replace("\r", "").Replace("\n", "");
                // Example: terminal T1, text ok and exp a\r\nb give the current time followed by
                // ":  Terminal: T1, ok, (ab)". With exp null or empty, the parenthesised part is
                // left off and the line ends after the text.
                swGT.WriteLine(string.Format(DateTime.Now + ":  Terminal: {0}, {1}{2}", terminal, text, string.IsNullOrEmpty(exp) ? "" : ", (" + exp + ")"));
                swGT.Flush();
            }
            catch { }
            #endregion
        }

        /// <summary>
        /// Opens path with append set to false, so an existing file is overwritten. If opening
        /// fails, swGT keeps its previous value and the error is swallowed.
        /// </summary>
        public static void StartLog(string path)
        {
            #region Otwórz logi
            try
            {
                swGT = new System.IO.StreamWriter(path, false);
            }
            catch { }
            #endregion
        }

        /// <summary>
        /// Calls Close with no null check, so it expects swGT to have been opened by StartLog.
        /// </summary>
        public static void CloseLog()
        {
            swGT.Close();
        }
        #endregion

        /// <summary>
        /// Reads the switches and the registry value that choose the ERP.
        /// </summary>
        public static void CzytajUstawienia(string[] args)
        {
            // The switches are positional: /d counts only as the first argument and /navireo only
            // as the second. Example: a single /navireo argument sets neither flag.
            if (args.Length > 0)
                if (args[0] == "/d")
                    dev = true;
            if (args.Length > 1)
                if (args[1] == "/navireo")
                    navireo = true;

            #region Rejestr
            string GM = "";
            try
            {
                // A missing key leaves r null and makes GetValue throw, a non-string value fails
                // the cast, and an empty or missing value throws explicitly. Each of these falls
                // to the catch, which tries the same key under the local machine hive.
                Microsoft.Win32.RegistryKey r = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\valnoLia\XMAG");
                GM = (string)r.GetValue("mag");
                if (string.IsNullOrEmpty(GM))
                    throw new Exception();
            }
            catch
            {
                try
                {
                    // If this second attempt fails as well, the exception is swallowed and GM
                    // keeps what the first attempt left, null or empty, which matches neither
                    // string below.
                    Microsoft.Win32.RegistryKey r = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\valnoLia\XMAG");
                    GM = (string)r.GetValue("mag");
                }
                catch { }
            }

            // Only exact, case-sensitive matches change jakiGM. Any other value leaves the field
            // as it was, which at start-up is the first enum member.
            if (GM == "nexo")
                jakiGM = JakiGM.Nexo;
            if (GM == "optima")
                jakiGM = JakiGM.Optima;
            #endregion
        }

        /// <summary>
        /// Puts the main thread in a single-threaded apartment, the model Windows Forms expects for
        /// the message pumping done with Application.DoEvents below.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            System.Threading.Mutex mMutex = null;
            // An exception from creating or waiting on the mutex, such as an abandoned mutex, is
            // swallowed and start-up goes on.
            try
            {
                // Initial ownership is requested. If this process creates the mutex it owns it and
                // WaitOne returns at once. If another instance holds it, WaitOne waits up to 1000
                // ms, fails, and Main returns without starting anything.
                mMutex = new System.Threading.Mutex(true, "XMAGSERVER_Telnelix_Soft");
                if (!mMutex.WaitOne(1000))
                {
                    return;
                }
            }
            catch { }

            // Runs before the log files and the server, so the switches and jakiGM are set before
            // anything reads them.
            CzytajUstawienia(args);

            #region Zapis logów
            try
            {
                // Relative file names resolve against the current directory, which the start entry
                // below records. Each log is overwritten on every start, and a failed open is
                // swallowed, leaving that writer null.
                sw = new System.IO.StreamWriter("xmag_serwer.txt", false);
            }
            catch { }
            try
            {
                swTCP = new System.IO.StreamWriter("xmag_tcp.txt", false);
            }
            catch { }
            StartLog("xmag_log.txt");
            #endregion

            #region Zabezpieczenie
            System.IO.StreamWriter s;
            try
            {
                // xmag_run must be created before the server starts. If that throws, the error
                // goes to the general log and Main returns. Otherwise the writer stays open until
                // shutdown, when it is closed and the file is deleted.
                s = new System.IO.StreamWriter("xmag_run");
            }
            catch
            {
                Program.WriteLog("Błąd serwera XMAG, uruchom ponownie");
                return;
            }
            try
            {
                s.Flush();
                // Records the directory in which all the relative log, marker and stop files of
                // this method are created and looked for.
                Program.WriteLog("Start XMAG Serwer, CurrDir: " + System.IO.Directory.GetCurrentDirectory());
            }
            catch { }
            #endregion

            #region Uruchom serwer
            // Main keeps rs so it can reach its listener and thread during shutdown.
            rootServer rs = new rootServer();
            rs.Start();

            //Pętla obsługi interfejsu zarządzania z
            int i = 0;
            // The only way out is the break below. Each pass sleeps 3 ms and then processes
            // pending Windows messages with Application.DoEvents.
            while (true)
            {
                System.Threading.Thread.Sleep(3);
                Application.DoEvents();
                i++;
                // i counts from 1 to 301 before this test passes, so the stop file is checked
                // about every 301 passes: at least 903 ms of sleeping plus the time spent in
                // DoEvents.
                if (i > 300)
                {
                    i = 0;
                    //Sprawdz inne procesy
                    if (System.IO.File.Exists("xmag_stop"))
                    {
                        // Any process that creates xmag_stop in the current directory ends this
                        // loop within one check interval.
                        break;
                    }
                }
            }
            #endregion

            try
            {
                // Removing the stop file here keeps it from ending the next run's loop at its
                // first check. A failed delete is ignored.
                System.IO.File.Delete("xmag_stop");
            }
            catch { }

            #region Zabij wątek
            // The listener is stopped first and then the shared stop flag is set. The thread then
            // has 500 ms before its state is checked and, if it is not Stopped, Abort is called.
            rs.listener.Stop();

            rootServer.stop = true;
            System.Threading.Thread.Sleep(500);
            if (rs.thread != null)
                if (rs.thread.ThreadState != System.Threading.ThreadState.Stopped)
                    rs.thread.Abort();
            // A second 500 ms wait gives the abort time to take effect before the state is checked
            // again for the log entry.
            System.Threading.Thread.Sleep(500);
            if (rs.thread != null)
            {
                if (rs.thread.ThreadState == System.Threading.ThreadState.Stopped)
                {
                    WriteLog("Serwer XMAG zatrzymany");
                }
                else
                {
                    WriteLog("Nieudana próba zatrzymania serwera XMAG");
                    if (rs.thread != null)
                    {
                        // The thread still shows AbortRequested, meaning the abort has not been
                        // carried out yet. A connection is opened to the configured port on the
                        // loopback address, and closed again.
                        if (rs.thread.ThreadState == System.Threading.ThreadState.AbortRequested)
                        {
                            System.Net.Sockets.TcpClient tc = new System.Net.Sockets.TcpClient("127.0.0.1", opcje.o.port);
                            tc.Close();
                        }
                    }
                }
            }
            #endregion

            WriteLog("Stop XMAG");

            try
            {
                System.IO.File.Delete("xmag_stop");
            }
            catch { }

            #region Log
            // Each writer can be null if its open failed at start-up, hence the checks. s is
            // always set here because Main returned earlier when it could not be created.
            if (sw != null)
                sw.Close();
            if (swGT != null)
                swGT.Close();
            if (swTCP != null)
                swTCP.Close();
            if (s != null)
                s.Close();
            // The delete comes after s is closed, because the open writer would keep xmag_run in
            // use. Unlike the other deletes, it is not inside a try.
            System.IO.File.Delete("xmag_run");
            #endregion

            // GC.KeepAlive keeps the mutex reachable up to this point. Without it, the garbage
            // collector could collect the mutex and release the single-instance lock while the
            // server is still running.
            if (mMutex != null)
                GC.KeepAlive(mMutex);
        }
    }
}
