using System;
using System.IO;
using System.Linq;
using System.Net;

namespace SerwerGT
{
    public class ftp
    {
        string file;
        string dirFtp;
        string ext;

        public ftp(string file, string ext, string dirFtp) {
            this.file = file;
            this.dirFtp = dirFtp;
            this.ext = ext;
        }

        public string GetPathToFile(string ver)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)  + "\\Telnelix_Soft\\XMAG\\download\\" + file + "_v" + ver + "." + ext;
        }

        public string GetDir() {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Telnelix_Soft\\XMAG\\download";
        }

        public string CheckVersion(string verProgram)
        {
            try
            {
                string[] lines = GetFilesFtp();
                string fileInstall = "";
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] ar = lines[i].Split('/');
                    if (ar[1].StartsWith(file))
                    {
                        fileInstall = ar[1];
                        break;
                    }
                }

                if (fileInstall == "")
                    return null;

                if (Porownanie(verProgram, fileInstall))
                    return GetVersionFromFile(fileInstall);
                else
                    return null;
            }
            catch
            {
                return null;
            }

            
        }

        public bool Dowload(string ver)
        {            
            string sfile = "ftp://ftp.elzabsoft.example/" +  dirFtp +  "/" + GetInstallFileName(ver);
            string tfile = GetDir() + "\\" + file + ".$$$";
            try
            {
                WebClient request = new WebClient();
                request.Credentials = new NetworkCredential("ftp", "ftp");

                //usuwanie
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        File.Delete(tfile);
                        break;
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(1000);
                        Program.WriteLogGT("", "Błąd kasowania pliku: " + tfile, null);
                    }

                }

                System.Threading.Thread.Sleep(100);

                //pobieranie
                request.DownloadFile(sfile, tfile);

                System.Threading.Thread.Sleep(300);

                File.Move(tfile,  GetPathToFile(ver));

                return true;
            }
            catch {
                Program.WriteLogGT("", "Błąd pobierania pliku: " + sfile, null);
                return false;
            }
        }

        string GetInstallFileName(string ver) {
            return file + "_v" + ver + "." + ext;
        }

        public bool CompareStr(string p1, string p2)
        {
            string[] s1 = p1.Split('.');
            string[] s2 = p2.Split('.');

            string s11 = s1[0].PadLeft(5, '0') + "." + s1[1].PadLeft(5, '0') + "." + s1[2].PadLeft(5, '0');
            string s22 = s2[0].PadLeft(5, '0') + "." + s2[1].PadLeft(5, '0') + "." + s2[2].PadLeft(5, '0');
            string[] strArr = new string[] { s11, s22 };
            if (strArr.OrderBy(p => p).ElementAt(1) == s22)
                return true;
            else
                return false;
        }

        bool Porownanie(string verProgram, string fileInstall)
        {
            string ver = GetVersionFromFile(fileInstall);
            if (ver == verProgram)
                return false;

            if (CompareStr(ver, verProgram))
            {
                return false;//ver jest starsza
            }
            else
            {
                return true;//ver jest nowsza
            }
        }

        public string GetVersionFromFile(string file)
        {
            string[] file_po = file.Split('_', 'v', '.');
            return file_po[2] + "." + file_po[3] + "." + file_po[4];
        }

        string[] GetFilesFtp()
        {
            string result = "";
            FtpWebRequest ftp = WebRequest.Create("ftp://ftp.elzabsoft.example/" + dirFtp) as FtpWebRequest;
            ftp.Method = WebRequestMethods.Ftp.ListDirectory;
            ftp.Credentials = new NetworkCredential("ftp", "ftp");
            ftp.UsePassive = true;
            ftp.KeepAlive = false;
            StringWriter stResponse = new StringWriter();

            using (WebResponse response = ftp.GetResponse())

            using (Stream stream = response.GetResponseStream())

            {
                int newByte;
                while ((newByte = stream.ReadByte()) != -1)
                    result += Convert.ToChar(newByte);
            }

            string[] lines = new string[] { "\r\n" };




            return result.Split(lines, StringSplitOptions.RemoveEmptyEntries);

        }
    }
}
