using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Authentication;
using System.Windows.Forms;

namespace SerwerGT
{
    public class http
    {
        public enum GetResult { Ok, BrakTokena, BladPolaczenia, Przeterminowana };
        public int recs = 0;
        public bool noNet;
        const int size = 10000;


        public string ak;
        public Info info;
        public GetDate getDate;
        public GetBlok getBlok;
        public ActiveStartKey ask;

        public GetResult Get<T>(string get, bool silent) where T : class
        {
            GetResult res = GetResult.BladPolaczenia;

            var par = get.Split('/');

            //oryginalny klucz
            if (par.Length == 2)
            {
                if (par[0] == "GetStartActiveKey" && par[1] == "1111111111")
                {
                    ask = new ActiveStartKey();
                    ask.response = new resSAK();
                    ask.response.ActiveKey = "<ACTIVE_KEY>";
                    ask.response.data_instalacji = DateTime.Today;
                    ask.response.@return = DateTime.Today.ToString("yyyy-MM-dd");
                    return GetResult.Ok;
                }
            }

            //nowy klucz
            if (new license().LicencjaRoczna())
            {
                if (par[0] == "GetActiveKey")
                {
                    res = SendRequestToPrinter(string.Format("http://valnolia.example:10012/licencje/DajLicencje/2/{0}/{1}", par[1], par[2]));
                    return res;
                }
            }

            

            try
            {
                noNet = false;

                string url = "https://elzabsoft.example/shop/Server/" + get;
                
                System.Net.WebRequest request = System.Net.WebRequest.Create(url);
                request.Credentials = new NetworkCredential("<USER>", "<PASSWORD>");
                request.Timeout = size;

                System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;

                using (var respons = request.GetResponse())
                {
                    StreamReader reader = new StreamReader(respons.GetResponseStream());
                    string content = reader.ReadToEnd();
                    respons.Close();

                    var obj = (new json2()).Deserialize<T>(content);
                    if (obj is ActiveStartKey)
                        ask = Order<ActiveStartKey>(obj, ref res);
                    if (obj is ActiveKey)
                        ak = Order<string>(obj, ref res);
                    if (obj is Info)
                        info = Order<Info>(obj, ref res);
                    if (obj is GetDate)
                        getDate = Order<GetDate>(obj, ref res);
                    if (obj is GetBlok)
                        getBlok = Order<GetBlok>(obj, ref res);
                    return res;
                }
            }
            catch
            {
                WebRequest request = WebRequest.Create("http://www.wp.pl");
                request.Timeout = size;
                try
                {
                    WebResponse response = request.GetResponse();
                    if (!silent)
                        MessageBox.Show("Serwer ValnoLia nie odpowiada");
                }
                catch
                {
                    noNet = true;
                    if (!silent)
                    {
                        MessageBox.Show("Brak dostępu do sieci");
                    }
                    else
                    {
                        Program.WriteLogGT("", "Brak dostępu do sieci", get);
                    }
                }

                return GetResult.BladPolaczenia;
            }  
        }

        public enum HttpMethod { GET, PUT, POST, DELETE };

        public static bool ValidateServerCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors != SslPolicyErrors.None) {
                Program.WriteLogGT("", "SSL - slPolicyErrors", sslPolicyErrors.ToString());
                return false;
            }

            DateTime d = Convert.ToDateTime(certificate.GetExpirationDateString());
            if (DateTime.Now > d) {
                Program.WriteLogGT("", string.Format("SSL - data dzisiejsza: {0}, data certyfikatu: {1}",DateTime.Now, d), null);
                return false;
            }

            return true;
        }

        enum Syg
        {
            startName,
            stopName,
            startValue,
            stopValue,
            none,
            endFile
        };


        T Order<T>(object o, ref GetResult res) where T : class
        {
            if (o is http.ActiveKey)
            {
                http.ActiveKey ak = (http.ActiveKey)o;
                switch (ak.response.@return)
                {
                    case "1":
                        res = GetResult.BrakTokena;
                        return null;
                    case "0":
                        res = GetResult.Ok;
                        return (T)System.Convert.ChangeType(ak.response.ActiveKey, typeof(T));

                    default:
                        res = GetResult.BladPolaczenia;
                        Program.WriteLogGT("", "Generowanie klucza aktywującego - !!!nieznany kod błedu!!!", null);
                        return null;
                }
            }

            if (o is http.ActiveStartKey)
            {
                res = GetResult.Ok;
                return (T)System.Convert.ChangeType((http.ActiveStartKey)o, typeof(T));
            }
            
            if (o is http.Info)
            {
                res = GetResult.Ok;
                return (T)System.Convert.ChangeType((http.Info)o, typeof(T));
            }

            if (o is http.GetDate)
            {
                res = GetResult.Ok;
                return (T)System.Convert.ChangeType((http.GetDate)o, typeof(T));
            }

            if (o is http.GetBlok) {
                res = GetResult.Ok;
                return (T)System.Convert.ChangeType((http.GetBlok)o, typeof(T));
            }

            return null;

        }

        public class response
        {
            public string @return;
            public string ActiveKey;
        }

        public class resSAK
        {
            public string @return;
            public string ActiveKey;
            public DateTime data_instalacji;
        }

        public class ActiveKey
        {
            public response response;
            public List<string> errors;
        }

        public class ActiveStartKey
        {
            public resSAK response;
            public List<string> errors;
        }

        public class resInfo
        {
            public string nazwa;
            public int pid;
            public string info2;
            public string link;
            public string nip;
            public DateTime data;
        }

        public class resInfos
        {
            public List<resInfo> @return;
        }

        public class Info
        {
            public resInfos response;
            public List<string> errors;
        }

        public class resDate
        {
            public DateTime @return;
        }

        public class GetDate
        {
            public resDate response;
            public List<string> errors;
        }

        public class resBlok
        {
            public int @return;
        }

        public class GetBlok
        {
            public resBlok response;
            public List<string> errors;
        }

        public class Licencja {
          public  string ak;
            public string data_waznosci;
            public int err;
        }

        GetResult SendRequestToPrinter(string url)
        {
            var parts = url.Split('/');
            var pod = parts[3];

            System.Net.WebRequest request = System.Net.WebRequest.Create(url);
            request.Timeout = 30000000;
            byte[] authBytes = null;
            switch (pod)
            {
                case "gus":
                    authBytes = new UTF8Encoding().GetBytes("gus:<PASSWORD>");
                    break;
                case "licencje":
                    authBytes = new UTF8Encoding().GetBytes("licencje:<PASSWORD>");
                    break;
            }
            request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(authBytes);
            request.ContentType = "application/json";

            Licencja licencja;
            try
            {
                using (var respons = request.GetResponse())
                {
                    StreamReader reader = new StreamReader(respons.GetResponseStream());
                    string content = reader.ReadToEnd();
                    licencja = (new json2()).Deserialize<Licencja>(content);

                    respons.Close();
                }
            }
            catch {
                return GetResult.BladPolaczenia;
            }

            if (licencja == null)
                return GetResult.BladPolaczenia;
            else if (licencja.err == 0)
            {
                ak = licencja.ak;
                if (DateTime.Today > Convert.ToDateTime(licencja.data_waznosci))
                {
                    return GetResult.Przeterminowana;
                }
                else
                {
                    return GetResult.Ok;
                }
            }
            else
            {
                return GetResult.BrakTokena;
            }
        }
    }
}
