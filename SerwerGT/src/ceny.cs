using ADODB;
using CDNBase;
using CDNHlmn;
using CDNTwrb1;
using System.Data;
using System.Data.OleDb;

namespace SerwerGT
{
    public class ceny
    {
        public virtual DataTable CenyGM(navireo SubGT, bool doSzablonu)
        {
            return null;
        }

        public virtual DataTable WszystkieCenyNaDokument(navireo SubGT)
        {
            return null;
        }
    }
}
