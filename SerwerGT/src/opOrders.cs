/*
 * Extends orders with static lookup data for extra fields. polaDodatkowe maps PolaDodatkowe
 * values, cast to int, to display labels, and polaDodatkowePozDok is a list of PolaDodatkowePozDok
 * descriptors shared by all callers that starts empty.
 */
using System.Collections.Generic;

namespace SerwerGT
{
    public  class opOrders : orders
    {
        public static int verProtocol = 13;

        /// <summary>
        /// zbiorcza lista z podpowiedziami do opcji.pola_dodatkowe
        /// </summary>
        public static Dictionary<int, string> polaDodatkowe = new Dictionary<int, string>{ {(int) opOrders.PolaDodatkowe.Zadne, "" },
                        {(int) opOrders.PolaDodatkowe.PKWiU, "PKWiU" }, {(int) opOrders.PolaDodatkowe.Opis, "Opis" },
            {(int) opOrders.PolaDodatkowe.Kategoria_sprzedazy, "Kategoria sprzedaży" },{(int) opOrders.PolaDodatkowe.Kategoria_zakupu, "Kategoria zakupu" },
                        {(int) opOrders.PolaDodatkowe.Kod_producenta, "Kod producenta" }, {(int) opOrders.PolaDodatkowe.Kod_towaru_u_dostawcy, "Kod towaru u dostawcy" },
                        {(int) opOrders.PolaDodatkowe.Nr_katalogowy, "Nr katalogowy" }};

        /// <summary>
        /// Static, so every caller shares this list; it starts empty.
        /// </summary>
        public static List<PolaDodatkowePozDok> polaDodatkowePozDok = new List<PolaDodatkowePozDok>();
        

        /// <summary>
        /// Describes one extra document-position field: which field it is, its name, its type and a
        /// one-character kind.
        /// </summary>
        public class PolaDodatkowePozDok
        {
            public PolaDodatkPozDok jakie;
            public string nazwa;
            public string typ;
            public char rodzaj;
        }
        public enum PolaDodatkowe
        {
            Zadne = -1,
            Kod = 0, // zwraca Kod towaru
            Nr_katalogowy = 1,
            Id_Grupy = 2,
            Kategoria_sprzedazy = 3,
            Kategoria_zakupu = 4,
            jm = 5,
            PKWiU = 6,
            Vat_zakup = 7,
            Vat_sprzedaz = 8,
            Opis = 9,
            Kod_towaru_u_dostawcy = 10,
            Ostatnie_20_znakow_nazwy = 11,
            Kod_producenta = 12
        }


        /// <summary>
        /// Defines only Zadne = -1, the same value as PolaDodatkowe.Zadne.
        /// </summary>
        public enum PolaDodatkPozDok // subiekt
        {
            Zadne = -1
        }
    }
}
