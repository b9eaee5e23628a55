using System.Drawing;
using System.Windows.Forms;

namespace Konfig
{
    /// <summary>
    /// The base of the program's windows.
    /// </summary>
    public class form : Form
    {
        public static readonly Color Tlo = Color.FromArgb(224, 240, 240);

        /// <summary>
        /// Gives the control and its children the program's colours.
        /// </summary>
        public void SetColor(Control c)
        {
            c.BackColor = c is TextBoxBase || c is ComboBox || c is ListView ? Color.White : c is Button ? Color.Gainsboro : Tlo;
            c.ForeColor = Color.Black;
            foreach (Control d in c.Controls)
                SetColor(d);
        }
    }
}
