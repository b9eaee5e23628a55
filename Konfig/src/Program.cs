using System;
using System.Linq;
using System.Windows.Forms;

namespace Konfig
{
    public static class Program
    {
        /// <summary>
        /// Started with the system (switch /start): the service XMAG is not checked then.
        /// </summary>
        public static bool start = false;
        public static SerwerGT.Program.JakiGM jakiGM;
        public static bool navireo;

        /// <summary>
        /// The switches /d and /navireo and the registry value mag are the server's.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            SerwerGT.Program.CzytajUstawienia(args);
            jakiGM = SerwerGT.Program.jakiGM;
            navireo = SerwerGT.Program.navireo;
            start = args.Contains("/start");

            Application.EnableVisualStyles();
            Application.Run(new Main());
        }
    }
}
