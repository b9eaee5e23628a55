using SerwerGT;

namespace Konfig.Opcje
{
    public class Wyswietlanie : Okno
    {
        public myTextBox motyw;

        public Wyswietlanie()
        {
            opcje.Load();
            motyw = Liczba("Motyw", opcje.o.motyw);
            Zakoncz("Wyświetlanie");
        }

        public override bool Zapisz()
        {
            // The theme is stored as a number, and only when the field parses.
            if (!Sprawdz(motyw)) return false;
            opcje.o.motyw = motyw.ToInt();
            opcje.Save(new { opcje.o.motyw });
            return true;
        }
    }
}
