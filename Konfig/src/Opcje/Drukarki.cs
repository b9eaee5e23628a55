using SerwerGT;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Konfig.Opcje
{
    /// <summary>
    /// Wydruk etykiet: the label printer of the terminals.
    /// </summary>
    public class Drukarki : Okno
    {
        public myTextBox typDruk, typLacza, portDruk;
        public ComboBox wielkoscEtykiety, rozdzielczosc;
        public TextBox ip, mac;

        public Drukarki()
        {
            opcje.Load();
            typDruk = Liczba("Typ drukarki", opcje.o.typDruk);
            typLacza = Liczba("Typ łącza", opcje.o.typLacza);
            // The size is stored as its index: 0, 1 or 2.
            wielkoscEtykiety = Lista("Wielkość etykiety", Pozycje(new Dictionary<int, string> { { 0, "7 cali" }, { 1, "10 cali" }, { 2, "16 cali" } }), opcje.o.wielkoscEtykiety);
            rozdzielczosc = Lista("Rozdzielczość", Pozycje(new Dictionary<int, string> { { 0, "203 DPI" }, { 1, "300 DPI" } }), opcje.o.rozdzielczosc);
            ip = Tekst("Adres IP", opcje.o.ip);
            mac = Tekst("Adres MAC", opcje.o.mac);
            portDruk = Liczba("Port", opcje.o.portDruk);
            Zakoncz("Wydruk etykiet");
        }

        public override bool Zapisz()
        {
            // Only the three number fields are checked; the IP and MAC are saved as typed.
            if (!Sprawdz(typDruk, typLacza, portDruk)) return false;
            opcje.o.typDruk = typDruk.ToInt();
            opcje.o.typLacza = typLacza.ToInt();
            // A stored value matching no entry leaves nothing selected, and -1 is saved.
            opcje.o.wielkoscEtykiety = Wybrana(wielkoscEtykiety);
            opcje.o.rozdzielczosc = Wybrana(rozdzielczosc);
            opcje.o.ip = ip.Text;
            opcje.o.mac = mac.Text;
            opcje.o.portDruk = portDruk.ToInt();
            opcje.Save(new { opcje.o.typDruk });
            opcje.Save(new { opcje.o.typLacza });
            opcje.Save(new { opcje.o.wielkoscEtykiety });
            opcje.Save(new { opcje.o.rozdzielczosc });
            opcje.Save(new { opcje.o.ip });
            opcje.Save(new { opcje.o.mac });
            opcje.Save(new { opcje.o.portDruk });
            return true;
        }
    }
}
