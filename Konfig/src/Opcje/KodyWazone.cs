using SerwerGT;
using System.Windows.Forms;

namespace Konfig.Opcje
{
    public class KodyWazone : Okno
    {
        public CheckBox wlaczKodyWazone;
        public TextBox listaPrefiksow;
        public myTextBox dlugoscPrefiksu, startPrefiksu, dlugoscIndeksu, startIndeksu, dlugoscWagi, startWagi, dlugoscWagiUlamki, startWagiUlamki;

        public KodyWazone()
        {
            opcje.Load();
            wlaczKodyWazone = Znacznik("Włącz kody ważone", opcje.o.wlaczKodyWazone);
            // The prefixes are kept as the typed text, commas included.
            listaPrefiksow = Tekst("Lista prefiksów (po przecinku)", opcje.o.listaPrefiksow);
            // Each part of the code is given by a start and a length. Only that each value is a
            // number is checked before saving.
            dlugoscPrefiksu = Liczba("Długość prefiksu", opcje.o.dlugoscPrefiksu);
            startPrefiksu = Liczba("Początek prefiksu", opcje.o.startPrefiksu);
            dlugoscIndeksu = Liczba("Długość indeksu", opcje.o.dlugoscIndeksu);
            startIndeksu = Liczba("Początek indeksu", opcje.o.startIndeksu);
            dlugoscWagi = Liczba("Długość wagi", opcje.o.dlugoscWagi);
            startWagi = Liczba("Początek wagi", opcje.o.startWagi);
            dlugoscWagiUlamki = Liczba("Długość ułamka wagi", opcje.o.dlugoscWagiUlamki);
            startWagiUlamki = Liczba("Początek ułamka wagi", opcje.o.startWagiUlamki);
            Zakoncz("Kody ważone");
        }

        public override bool Zapisz()
        {
            // All eight values must be numbers before anything is stored. The switch and the
            // prefix list are not part of this check.
            if (!Sprawdz(dlugoscPrefiksu, startPrefiksu, dlugoscIndeksu, startIndeksu, dlugoscWagi, startWagi, dlugoscWagiUlamki, startWagiUlamki)) return false;
            // Every option is set first and then saved one by one.
            opcje.o.wlaczKodyWazone = wlaczKodyWazone.Checked;
            opcje.o.listaPrefiksow = listaPrefiksow.Text;
            opcje.o.dlugoscPrefiksu = dlugoscPrefiksu.ToInt();
            opcje.o.startPrefiksu = startPrefiksu.ToInt();
            opcje.o.dlugoscIndeksu = dlugoscIndeksu.ToInt();
            opcje.o.startIndeksu = startIndeksu.ToInt();
            opcje.o.dlugoscWagi = dlugoscWagi.ToInt();
            opcje.o.startWagi = startWagi.ToInt();
            opcje.o.dlugoscWagiUlamki = dlugoscWagiUlamki.ToInt();
            opcje.o.startWagiUlamki = startWagiUlamki.ToInt();
            opcje.Save(new { opcje.o.wlaczKodyWazone });
            opcje.Save(new { opcje.o.listaPrefiksow });
            opcje.Save(new { opcje.o.dlugoscPrefiksu });
            opcje.Save(new { opcje.o.startPrefiksu });
            opcje.Save(new { opcje.o.dlugoscIndeksu });
            opcje.Save(new { opcje.o.startIndeksu });
            opcje.Save(new { opcje.o.dlugoscWagi });
            opcje.Save(new { opcje.o.startWagi });
            opcje.Save(new { opcje.o.dlugoscWagiUlamki });
            opcje.Save(new { opcje.o.startWagiUlamki });
            return true;
        }
    }
}
