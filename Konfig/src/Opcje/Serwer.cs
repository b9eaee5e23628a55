using SerwerGT;
using System.Windows.Forms;

namespace Konfig.Opcje
{
    /// <summary>
    /// Ustawienia sieci: the server's port and the ERP's SQL Server.
    /// </summary>
    public class Serwer : Okno
    {
        public myTextBox port;
        public TextBox serwerSQL, userSQL, hasloSQL, pathXML, cdn_konfig;
        public CheckBox autentykacja, logTCP;

        public Serwer()
        {
            opcje.Load();
            port = Liczba("Port serwera", opcje.o.port);
            serwerSQL = Tekst("Serwer SQL", opcje.o.serwerSQL);
            userSQL = Tekst("Użytkownik SQL", opcje.o.userSQL);
            hasloSQL = Tekst("Hasło SQL", opcje.o.hasloSQL);
            // The password is masked on screen but saved as typed.
            hasloSQL.UseSystemPasswordChar = true;
            autentykacja = Znacznik("Autentykacja Windows", opcje.o.autentykacja);
            logTCP = Znacznik("Log TCP", opcje.o.logTCP);
            // Only the field of the current ERP is created; the other stays null, and Zapisz skips
            // it.
            if (Program.jakiGM == SerwerGT.Program.JakiGM.Subiekt)
                pathXML = Tekst("Plik ustawień Subiekta", opcje.o.pathXML);
            if (Program.jakiGM == SerwerGT.Program.JakiGM.Optima)
                cdn_konfig = Tekst("Baza konfiguracyjna", opcje.o.cdn_konfig);
            Zakoncz("Ustawienia sieci");
        }

        public override bool Zapisz()
        {
            // The port is the only number here, so it is the only field checked.
            if (!Sprawdz(port)) return false;
            opcje.o.port = port.ToInt();
            opcje.o.serwerSQL = serwerSQL.Text;
            opcje.o.userSQL = userSQL.Text;
            opcje.o.hasloSQL = hasloSQL.Text;
            opcje.o.autentykacja = autentykacja.Checked;
            opcje.o.logTCP = logTCP.Checked;
            opcje.Save(new { opcje.o.port });
            opcje.Save(new { opcje.o.serwerSQL });
            opcje.Save(new { opcje.o.userSQL });
            opcje.Save(new { opcje.o.hasloSQL });
            opcje.Save(new { opcje.o.autentykacja });
            opcje.Save(new { opcje.o.logTCP });
            // The field exists only for Subiekt.
            if (pathXML != null)
            {
                opcje.o.pathXML = pathXML.Text;
                opcje.Save(new { opcje.o.pathXML });
            }
            // The field exists only for Optima.
            if (cdn_konfig != null)
            {
                opcje.o.cdn_konfig = cdn_konfig.Text;
                opcje.Save(new { opcje.o.cdn_konfig });
            }
            return true;
        }
    }
}
