/*
 * Holds the protocol number and fixed lookup data for extra fields: display names for item-card
 * fields and a descriptor list for document line fields. Each is keyed by its own enum, where -1
 * means none. The two enums number shared names differently (PKWiU is 0 in PolaDodatkowe but 1 in
 * PolaDodatkPozDok), so a value must be read with the enum it came from.
 */
using System.Collections.Generic;

namespace SerwerGT
{
    public  class suOrders:orders
    {
        public suOrders() : base() { }
      
        /// <summary>
        /// A public static field, so every reader in the process sees the same value.
        /// </summary>
        public static int verProtocol = 13;
        /// <summary>
        /// Keys are PolaDodatkowe values; Zadne maps to an empty name so "none" appears as a blank
        /// choice.
        /// </summary>
        public static Dictionary<int, string> polaDodatkowe = new Dictionary<int, string>()
        { 
            {(int)PolaDodatkowe.Zadne,""},
            {(int)PolaDodatkowe.PKWiU,"PKWiU"},
            {(int)PolaDodatkowe.Opis,"Opis"},
            {(int)PolaDodatkowe.Podstawowy_dostawca,"Podstawowy dostawca"},
            {(int)PolaDodatkowe.Symbol_towaru_u_dostawcy,"Symbol towaru u dostawcy"},
            {(int)PolaDodatkowe.Uwagi,"Uwagi"},
            {(int)PolaDodatkowe.Ostatnia_cena_zakupu,"Ostatnia cena zakupu"},
            {(int)PolaDodatkowe.Pole1,"Pole1"},
            {(int)PolaDodatkowe.Pole2,"Pole2"},
            {(int)PolaDodatkowe.Pole3,"Pole3"},
            {(int)PolaDodatkowe.Pole4,"Pole4"},
            {(int)PolaDodatkowe.Pole5,"Pole5"},
            {(int)PolaDodatkowe.Pole6,"Pole6"},
            {(int)PolaDodatkowe.Pole7,"Pole7"},
            {(int)PolaDodatkowe.Pole8,"Pole8"},
            {(int)PolaDodatkowe.Masa,"Masa"}
        };
        /// <summary>
        /// List order follows the enum, so each entry's index equals (int)jakie + 1: Zadne is at 0
        /// and Kod_dostawy (6) at 7. A new value keeps this only if its entry goes in at the
        /// matching position.
        /// </summary>
        public static List<PolaDodatkowePozDok> polaDodatkowePozDok = new List<PolaDodatkowePozDok>() 
        {
            new PolaDodatkowePozDok{jakie=PolaDodatkPozDok.Zadne,nazwa="",typ="",rodzaj='R'},
            new PolaDodatkowePozDok{jakie=PolaDodatkPozDok.Symbol_towaru_u_dostawcy,nazwa="Symbol towaru u dostawcy",typ="S",rodzaj='R'},
            new PolaDodatkowePozDok{jakie=PolaDodatkPozDok.PKWiU,nazwa="PKWiU",typ="S",rodzaj='R'},
            new PolaDodatkowePozDok{jakie=PolaDodatkPozDok.Opis_towaru_z_kartoteki,nazwa="Opis towaru z kartoteki",typ="S",rodzaj='R'},
            new PolaDodatkowePozDok{jakie=PolaDodatkPozDok.Opis_dostawy,nazwa="Opis dostawy",typ="S",rodzaj='W'},
            new PolaDodatkowePozDok{jakie=PolaDodatkPozDok.Termin_waznosci,nazwa="Termin ważności",typ="D",rodzaj='W'},
            new PolaDodatkowePozDok{jakie=PolaDodatkPozDok.Cena_mag,nazwa="Cena mag.",typ="N2",rodzaj='W'},
            new PolaDodatkowePozDok{jakie=PolaDodatkPozDok.Kod_dostawy,nazwa="Kod dostawy",typ="S",rodzaj='W'}
        };

        /// <summary>
        /// Describes one document line field: its enum value, display name, a type code ("S", "D"
        /// or "N2" here) and a one-letter kind ('R' or 'W' here).
        /// </summary>
        public class PolaDodatkowePozDok
        {
            public PolaDodatkPozDok jakie;
            public string nazwa;
            public string typ;
            public char rodzaj;
        }

        /// <summary>
        /// Values 0–6 follow Zadne without gaps, which the index order of polaDodatkowePozDok
        /// relies on.
        /// </summary>
        public enum PolaDodatkPozDok
        {
            Zadne = -1,
            Symbol_towaru_u_dostawcy=0,
            PKWiU=1,
            Opis_towaru_z_kartoteki=2,
            Opis_dostawy=3,
            Termin_waznosci=4,
            Cena_mag=5,
            Kod_dostawy=6
        }
        /// <summary>
        /// Keys of polaDodatkowe, which has an entry for every value from -1 to 14.
        /// </summary>
        public enum PolaDodatkowe
        {
            Zadne=-1,
            PKWiU=0,
            Opis=1,
            Podstawowy_dostawca=2,
            Symbol_towaru_u_dostawcy=3,
            Uwagi=4,
            Ostatnia_cena_zakupu=5,
            Pole1=6,
            Pole2=7,
            Pole3=8,
            Pole4=9,
            Pole5=10,
            Pole6=11,
            Pole7=12,
            Pole8=13,
            Masa=14,
        }
    }

   
}
