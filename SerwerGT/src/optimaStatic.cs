using System;

namespace SerwerGT
{
    /// <summary>
    /// The session of the optima ERP shared by the server's threads: one company at a time, kept
    /// open while terminals work on it.
    /// </summary>
    public static class optimaStatic
    {
        public static CDNBase.AdoSession Sesja;
        static string podmiot;

        public static threadServer.Err Login(orders.Login login)
        {
            try
            {
                if (Sesja == null || podmiot != login.podmiot)
                {
                    Logout();
                    Sesja = new CDNBase.AdoSession(new ADODB.Connection(GM.PlikPodmiotu(login.podmiot)));
                    podmiot = login.podmiot;
                }
            }
            catch (Exception ex)
            {
                return new threadServer.Err(ex.Message, 1);
            }
            return new threadServer.Err();
        }

        public static void Logout()
        {
            if (Sesja == null) return;
            Sesja.Connection.Close();
            Sesja = null;
        }
    }
}
