using System.Windows.Forms;

namespace Konfig
{
    public class Oprogramie : form
    {
        public Oprogramie()
        {
            Text = "O programie";
            Width = 320;
            Height = 150;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.Add(new Label { Text = "Serwer XMAG - konfiguracja", Left = 20, Top = 20, AutoSize = true });
            // The version shown is the application's product version.
            Controls.Add(new Label { Text = "Wersja: " + Application.ProductVersion, Left = 20, Top = 45, AutoSize = true });
            // DialogResult closes the window when it is shown as a dialog; Close covers the other
            // case.
            Button ok = new Button { Text = "OK", Left = 210, Top = 75, DialogResult = DialogResult.OK };
            ok.Click += (s, e) => Close();
            Controls.Add(ok);
            SetColor(this);
        }
    }
}
