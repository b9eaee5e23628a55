using System;
using System.Text.RegularExpressions;

namespace SerwerGT
{
    /// <summary>
    /// Subiekt GT (or Navireo with Program.navireo): the session is held by navireo; the data
    /// commands keep GM's defaults.
    /// </summary>
    public class subiekt : GM
    {
        bool zalogowany;

        public override threadServer.Err Login(orders.Login login)
        {
            this.login = login;
            if (Program.navireo)
            {
                threadServer.Err err = navireo.Login(login);
                zalogowany = err.err == 0;
                return err;
            }
            try
            {
                navireo.InitSubiekt(new InsERT.Subiekt(new ADODB.Connection(PlikPodmiotu(login.podmiot))));
                zalogowany = true;
            }
            catch (Exception ex)
            {
                return new threadServer.Err(ex.Message, 1);
            }
            return new threadServer.Err();
        }

        public override void Logout()
        {
            // Logout acts only after a successful login, and only once per login, so the repeated
            // calls from rootServer do nothing.
            if (!zalogowany) return;
            zalogowany = false;
            navireo.Logout();
        }

        public override string GetNIP()
        {
            if (!zalogowany) return null;
            // Gives digits only, "" when the NIP is null, and null before a login: "123-456-78-90"
            // gives "1234567890".
            return Regex.Replace(navireo.DanePodmiotu.NIP ?? "", "[^0-9]", "");
        }
    }
}
