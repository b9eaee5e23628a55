using SerwerGT;
using System.Windows.Forms;

namespace Konfig.Opcje
{
    public class Skanowanie : Okno
    {
        public CheckBox dzwiek, wibracje, sprawdzStany, szybkieSkanowanie, scalajTowary, blokujPowtorzeniaEAN, kodJakoSymbol;
        public myTextBox poczatekEAN, koniecEAN, domyslnaIlosc, kodyObce;
        public TextBox znacznikKoncaEAN;

        public Skanowanie()
        {
            opcje.Load();
            dzwiek = Znacznik("Dźwięk", opcje.o.dzwiek);
            wibracje = Znacznik("Wibracje", opcje.o.wibracje);
            // Both EAN bounds are whole numbers, and each must parse before saving.
            poczatekEAN = Liczba("Początek EAN", opcje.o.poczatekEAN);
            koniecEAN = Liczba("Koniec EAN", opcje.o.koniecEAN);
            // The end marker is kept as the typed text.
            znacznikKoncaEAN = Tekst("Znacznik końca EAN", opcje.o.znacznikKoncaEAN);
            sprawdzStany = Znacznik("Sprawdzaj stany", opcje.o.sprawdzStany);
            szybkieSkanowanie = Znacznik("Szybkie skanowanie", opcje.o.szybkieSkanowanie);
            scalajTowary = Znacznik("Scalaj towary", opcje.o.scalajTowary);
            blokujPowtorzeniaEAN = Znacznik("Blokuj powtórzenia EAN", opcje.o.blokujPowtorzeniaEAN);
            // The only field with decimals, up to three places; it is saved with ToDecimal, not
            // ToInt.
            domyslnaIlosc = Liczba("Domyślna ilość", opcje.o.domyslnaIlosc, 3);
            kodyObce = Liczba("Kody obce", opcje.o.kodyObce);
            kodJakoSymbol = Znacznik("Kod jako symbol", opcje.o.kodJakoSymbol);
            Zakoncz("Skanowanie");
        }

        public override bool Zapisz()
        {
            // All four number fields must parse before any option is stored.
            if (!Sprawdz(poczatekEAN, koniecEAN, domyslnaIlosc, kodyObce)) return false;
            opcje.o.dzwiek = dzwiek.Checked;
            opcje.o.wibracje = wibracje.Checked;
            opcje.o.poczatekEAN = poczatekEAN.ToInt();
            opcje.o.koniecEAN = koniecEAN.ToInt();
            opcje.o.znacznikKoncaEAN = znacznikKoncaEAN.Text;
            opcje.o.sprawdzStany = sprawdzStany.Checked;
            opcje.o.szybkieSkanowanie = szybkieSkanowanie.Checked;
            opcje.o.scalajTowary = scalajTowary.Checked;
            opcje.o.blokujPowtorzeniaEAN = blokujPowtorzeniaEAN.Checked;
            opcje.o.domyslnaIlosc = domyslnaIlosc.ToDecimal();
            opcje.o.kodyObce = kodyObce.ToInt();
            opcje.o.kodJakoSymbol = kodJakoSymbol.Checked;
            opcje.Save(new { opcje.o.dzwiek });
            opcje.Save(new { opcje.o.wibracje });
            opcje.Save(new { opcje.o.poczatekEAN });
            opcje.Save(new { opcje.o.koniecEAN });
            opcje.Save(new { opcje.o.znacznikKoncaEAN });
            opcje.Save(new { opcje.o.sprawdzStany });
            opcje.Save(new { opcje.o.szybkieSkanowanie });
            opcje.Save(new { opcje.o.scalajTowary });
            opcje.Save(new { opcje.o.blokujPowtorzeniaEAN });
            opcje.Save(new { opcje.o.domyslnaIlosc });
            opcje.Save(new { opcje.o.kodyObce });
            opcje.Save(new { opcje.o.kodJakoSymbol });
            return true;
        }
    }
}
