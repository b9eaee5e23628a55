using System;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;

namespace Konfig
{
    /// <summary>
    /// The messages of the server, newest first; a message with a link opens it.
    /// </summary>
    public class Info : form
    {
        public ListView lista = new ListView();

        public Info()
        {
            Text = "Informacje";
            Width = 700;
            Height = 400;
            lista.Dock = DockStyle.Fill;
            lista.View = View.Details;
            lista.FullRowSelect = true;
            lista.Columns.Add("Data", 120);
            lista.Columns.Add("Tytuł", 160);
            lista.Columns.Add("Treść", 300);
            lista.Columns.Add("Link", 100);
            lista.ItemActivate += lista_ItemActivate;
            Controls.Add(lista);
            SetColor(this);

            DataTable dt = new SerwerGT.sql.Info().Fill();
            // With no table the list stays empty.
            if (dt == null) return;
            foreach (DataRow r in dt.Rows)
            {
                // A missing date leaves the cell empty; any other date is shown as "yyyy-MM-dd
                // HH:mm".
                string data = r["data"] == DBNull.Value ? "" : Convert.ToDateTime(r["data"]).ToString("yyyy-MM-dd HH:mm");
                lista.Items.Add(new ListViewItem(new[] { data, r["t1"].ToString(), r["info2"].ToString(), r["link"].ToString() }));
            }
        }

        void lista_ItemActivate(object sender, EventArgs e)
        {
            // The link is the fourth column (index 3), in the order the columns are added above.
            string link = lista.SelectedItems[0].SubItems[3].Text;
            // Rows without a link do nothing.
            if (String.IsNullOrEmpty(link)) return;
            try
            {
                // The link goes to the shell, so any failure to open it is ignored and the list
                // stays as it is.
                Process.Start(link);
            }
            catch
            { }
        }
    }
}
