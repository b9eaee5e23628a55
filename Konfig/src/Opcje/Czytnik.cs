using SerwerGT;

namespace Konfig.Opcje
{
    public class Czytnik : Okno
    {
        public myTextBox rfid;

        public Czytnik()
        {
            opcje.Load();
            rfid = Liczba("Czytnik RFID", opcje.o.rfid);
            Zakoncz("Czytnik");
        }

        public override bool Zapisz()
        {
            // Nothing is stored unless the field holds a number.
            if (!Sprawdz(rfid)) return false;
            opcje.o.rfid = rfid.ToInt();
            opcje.Save(new { opcje.o.rfid });
            return true;
        }
    }
}
