/*
 * Builds and reads activation keys. NewActiveKey and NewActiveKey2 join a ten-character prefix,
 * nip and sn, rotate the text right by a checksum-derived count and substitute each character
 * through the tab grid. They then append the rotation count as two hex digits and insert sn's
 * length as two hex digits at index 7. DecodeActiveKey and DecodeActiveKey2 strip those two hex
 * fields, reverse the substitution using the same grid row for each position, rotate back and
 * split out the fields. CheckActiveKey and CheckActiveKey2 test a key's shape and turn any parse
 * failure into false, and LicencjaRoczna compares today with a fixed start date.
 */
using System;
using System.Collections.Generic;

namespace SerwerGT
{
    public class license
    {
        /// <summary>
        /// Substitution grid of 25 rows by 36 columns. Code writes the entry at row (position %
        /// maxLineInCodeTab) and column (the input character's value, 0-35). Decode searches the
        /// same row and stops at the first match, so a character repeated within a row would decode
        /// to its first column.
        /// </summary>
        public static char[,] tab = { { 'U', 'F', '6', 'y', 'S', '7', '9', '5', 'o', 'd', 'f', 'D', 'm', 'H', 'Y', 'j', 'Q', 'O', 'I', 'T', 'a', 'l', 'C', 'v', 'p', 'P', 'c', 'N', 'M', 'h', 'x', 'X', 'W', '4', '3', '1' },
                                      { 'i', 'u', 'b', 'V', 'B', 'g', 'U', 'G', '6', 'r', 'd', 'z', '8', '2', 't', '5', 'k', 'E', 'D', 'S', 'A', 'm', 'H', 'e', 'q', 'J', 'o', 'R', 'T', 'c', 'C', 'f', '9', 'I', 'M', 'X' },
                                      { '3', 'O', 'F', 'i', 'Y', 's', 'y', 'w', '7', 'W', 'P', 'Z', 'z', '4', '6', '8', 'n', 'B', 'h', 'p', 'G', 'U', 'u', 't', 'r', 'E', '5', '1', 'D', 'g', 'k', 'K', 'e', 'c', 'l', 'v' },
                                      { 'V', '2', 'M', 'S', 'I', 'j', 'x', 'C', 'N', 'd', 'b', '3', 'a', 'Q', 's', 'T', 'R', '7', '4', 'X', 'q', 'z', 'F', '8', 'h', 'A', 't', 'p', 'r', 'o', 'D', 'n', 'G', 'w', 'c', '1' },
                                      { 'L', 'l', '2', 'g', 'V', '9', 'e', 'f', 'E', 'U', '5', '6', 'C', '3', 'M', 'y', 'W', 'H', 'u', 'Y', 'x', 'P', 'v', 'I', 'Z', 'T', 'i', '7', 'd', 'B', 'q', 'b', 'N', 't', 'A', 'O' },
                                      { '1', 'm', 'h', 'k', 'L', 'w', 'F', 'r', 'e', 'j', 'o', 'g', 'p', '9', 'z', 'G', 'X', 'a', 'f', 'H', 'V', 'S', 'Q', 's', 'U', '6', 'y', 'v', 'x', '7', 'M', 'B', 'u', 'i', 'Z', 'W' },
                                      { 'b', 'O', 'A', 'h', 'E', 'c', 'I', 'L', '5', 'r', 'n', 'j', '2', 'q', 'D', 'J', 'o', 'p', '3', 'K', 'X', 'k', '8', 'l', 'w', '9', 'F', 'Y', 'a', 'P', 't', 'v', '4', '1', 'B', 'T' },
                                      { 'e', 'N', 'Q', '7', 'z', 'f', 'y', 'I', 'L', '5', 'i', 'm', 'Z', 'j', 'g', 'V', '6', 'n', 'M', 'u', 'A', 'C', 'D', 'H', 'b', 'r', 'O', 'c', 'S', '8', 'E', 'P', 'U', 'd', 'G', '9' },
                                      { 'h', 's', '1', 'T', 'N', 'K', 'w', 't', 'y', 'z', '5', 'X', 'a', 'L', 'j', 'Y', 'g', 'q', 'W', 'I', 'Z', 'A', 'n', '6', 'Q', 'f', 'R', '4', '3', 'o', 'v', 'p', 'D', 'r', 'M', 'b' },
                                      { 'E', 'H', 's', '1', 'F', '9', 'G', 'c', 'u', 'w', 'y', 'k', 'C', 'a', '2', '7', 'U', 'V', 'd', 'B', 'z', 'T', 'I', '5', 'W', 'P', 'Q', 'g', '8', 'f', 't', 'x', 'n', 'D', 'h', 'l' },
                                      { 'K', 'm', 'H', 'S', 'M', 'p', 'F', 's', '1', 'e', 'w', 'q', 'b', 'j', 'L', '4', 'J', 'O', 'V', 'a', 'k', 'r', 'o', 'y', 'u', 'c', 'B', 'E', 'R', 'U', 'I', 'Y', 'i', 'v', '5', 'C' },
                                      { '2', 'T', 'z', 't', 'f', 'Q', '8', 'h', 'g', 'N', 'M', 'F', '3', 'P', 'd', 'x', 'Z', '4', 'A', 'm', 's', '1', 'p', 'a', 'r', 'j', 'o', 'u', 'y', 'G', 'n', 'l', 'S', '7', 'X', 'I' },
                                      { 'b', 'q', '6', 'w', '9', 'K', 'f', 'C', 'T', 'E', 'z', '8', 'F', 'Q', 'W', 'c', 'M', 'h', 'k', 'g', 'A', 'm', 'H', 'p', 'D', 'R', 'd', '5', 'i', 'y', 'B', 'O', 'P', 'N', 'L', 'l' },
                                      { 'v', 'r', 't', 'U', 'j', 'Y', 'Z', 'n', '2', 'e', 'S', 'K', '3', 'G', 'X', 'x', '7', 'c', 'f', 'I', '8', 'g', 'u', 'a', 'o', 'b', 'q', 'm', '4', 'i', 'M', 'z', 'D', 's', 'h', 'p' },
                                      { 'F', '1', 'T', 'O', 'y', 'J', 'A', 't', 'Q', 'Y', 'v', 'C', 'S', '6', 'e', 'G', 'd', '2', 'B', 'E', '7', '8', 'P', 'H', '3', 'L', 'I', 'j', 'V', 'K', 'i', 'l', 'g', 'x', 'o', 'f' },
                                      { 'k', 'N', 'M', 'F', 'q', 'W', 's', 'D', '5', 'Q', 'A', 'R', 'v', 'a', 'Z', 'm', 'O', 'Y', 'X', '6', 'E', 'h', 'r', 'P', 'c', 't', 'J', '1', 'L', 'S', '9', 'y', 'e', '4', 'C', 'B' },
                                      { 'u', 'T', 'i', '7', 'M', 'K', 'V', '2', 'H', '5', 'b', 'l', 'w', 'R', 'D', 'U', 'W', 'p', 'N', 'd', 'A', 'k', 'a', '8', 'g', 'Z', 'G', 'v', '1', 't', 'z', 'F', 'J', 'I', 'c', 'X' },
                                      { 'P', 'u', 'm', '3', 'o', 'q', 'f', 'i', '7', '4', 'Y', 'n', 'l', 'B', '5', 'C', 'x', 'b', 'W', 'r', 'd', 'y', 'w', 'D', 's', 'A', 'Z', '2', 'e', 'p', 'a', 'h', '9', 'v', 'M', 'R' },
                                      { 'Q', 'U', 'G', '8', '6', 'z', '3', 'F', 'o', 'O', 'J', 'N', 'K', 'i', 'u', 'Y', 'f', 'I', 'V', 'g', 'r', 'E', 'm', 't', 'w', 'X', 'c', 'y', 'l', 'x', 'n', 'a', '4', 'b', 'T', 'A' },
                                      { 's', 'H', 'e', 'v', 'B', 'M', 'h', 'S', 'z', 'D', '7', 'W', 'J', 'N', 'K', '9', 'u', '1', 'o', 'k', '3', 'R', 'i', 'q', 'g', 't', 'P', 'w', 'Z', '2', 'C', 'G', 'j', 'a', '8', 'Q' },
                                      { 'l', 'T', 'b', 'd', 'n', '6', 'f', 'F', 'e', 'O', 'h', 's', 'B', 'D', 'V', 'K', 'A', '9', 'M', 'L', 'p', 'X', 'Y', 'H', 'y', '4', 'U', 'z', 't', 'w', 'v', 'Z', 'u', 'G', '3', 'J' },
                                      { 'Q', '1', 'q', '8', 'b', 'C', 'S', 'W', 'I', 'T', 'O', '7', 'g', 'E', 'h', 'F', 'k', 'B', 'x', 'f', '2', 's', 'd', '9', 'j', 'N', 'K', 'p', 'l', 'U', 'i', 'a', 'r', 'v', 'n', 't' },
                                      { 'L', 'A', '1', 'Z', 'V', '6', 'z', 'S', 'q', '4', 'I', 'w', 'Y', 'g', '3', 'h', 'b', 'm', 'G', 'C', 'R', 'O', 'e', 's', 'M', '7', 'B', 'K', 'P', 'Q', 'x', 'T', 'y', 'j', 'U', '2' },
                                      { 'f', 'J', 'v', 'X', '8', 'Z', 'L', 'N', '6', 'q', 'F', 'd', 'w', 'V', 'a', 'c', 'H', '1', '5', 'E', '9', 'n', '4', 'o', 'u', 'S', 'M', 'G', 'h', 'b', 'g', 'p', 'D', 'k', 'Q', 'O' },
                                      { '2', 's', 'x', 'P', 'B', 'm', 'I', 'j', 'W', 'R', 'N', 'Z', 'A', 'l', 'v', 'y', 'F', 'H', 'U', '5', 'r', 't', 'n', 'T', 'J', 'w', 'e', 'K', '9', '4', 'Y', 'M', 'g', '8', 'z', '3' } };


        public const string startData = "2041-01-01";
        /// <summary>
        /// Must equal the number of rows in tab. A larger value would index past the last row, and
        /// a smaller one would leave rows unused.
        /// </summary>
        public const int maxLineInCodeTab = 25;


        public bool LicencjaRoczna() // nie limituje kluczem
        {
            // True from the start date onward; Convert.ToDateTime parses startData using the
            // current culture.
            return (DateTime.Today >= Convert.ToDateTime(startData));
        }
        /// <summary>
        /// Inverse of NewActiveKey. Nothing here catches, so a key that is too short or has a field
        /// that is not hex throws to the caller.
        /// </summary>
        public void DecodeActiveKey(string ak, out string token, out string nip, out string sn)
        {
            // The sn length that NewActiveKey inserted at index 7 is read and removed first, so
            // the remaining characters sit at the positions Code saw; this matters because the
            // grid row depends on position. Example: "02" at index 7 means sn is 2 characters.
            int leSnNaKonc = Convert.ToInt32(ak.Substring(7, 2), 16);
            ak = ak.Remove(7, 2);

            // The trailing pair is the right rotation NewActiveKey applied; for example "0B" is
            // 11.
            int indexElementuOdKtoregoZaczac = Convert.ToInt32(ak.Substring(ak.Length - 2, 2), 16);
            ak = ak.Remove(ak.Length - 2, 2);


            // Both hex fields must be gone before this call, because they are plain hex and were
            // never grid-coded.
            ak = this.Decode(ak);

            // A left rotation by the same count undoes the right rotation. For a length of 20 and
            // a count of 11, characters 11..19 move to the front and 0..10 follow.
            ak = ak.Substring(indexElementuOdKtoregoZaczac, ak.Length - indexElementuOdKtoregoZaczac) + ak.Substring(0, indexElementuOdKtoregoZaczac);


            // The prefix is fixed at 10 characters; nip is whatever lies between it and the last
            // sn-length characters.
            token = ak.Substring(0, 10);
            nip = ak.Substring(10, ak.Length - 10 - leSnNaKonc);
            sn = ak.Substring(ak.Length - leSnNaKonc, leSnNaKonc);
        }

        /// <summary>
        /// Same steps as DecodeActiveKey, for NewActiveKey2 keys, whose prefix is an eight-digit
        /// date followed by the two-character DT marker.
        /// </summary>
        public void DecodeActiveKey2(string ak, out string data, out string nip, out string sn)
        {
            int leSnNaKonc = Convert.ToInt32(ak.Substring(7, 2), 16);
            ak = ak.Remove(7, 2);

            int indexElementuOdKtoregoZaczac = Convert.ToInt32(ak.Substring(ak.Length - 2, 2), 16);
            ak = ak.Remove(ak.Length - 2, 2);


            ak = this.Decode(ak);

            ak = ak.Substring(indexElementuOdKtoregoZaczac, ak.Length - indexElementuOdKtoregoZaczac) + ak.Substring(0, indexElementuOdKtoregoZaczac);


            // Characters 0-7 are formatted as yyyy-MM-dd. Characters 8-9 hold the marker and are
            // skipped, so nip still starts at 10.
            data = $"{ak.Substring(0,4)}-{ak.Substring(4, 2)}-{ak.Substring(6, 2)}";
            nip = ak.Substring(10, ak.Length - 10 - leSnNaKonc);
            sn = ak.Substring(ak.Length - leSnNaKonc, leSnNaKonc);
        }
        /// <summary>
        /// token is used as given, with no uppercasing or filtering, and must be 10 characters for
        /// DecodeActiveKey to split it back out. nip and sn are reduced to 0-9 and A-Z, the only
        /// characters Code maps into the grid's 36 columns.
        /// </summary>
        public string NewActiveKey(string token, string nip, string sn)
        {
            sn = sn.ToUpper();
            sn = System.Text.RegularExpressions.Regex.Replace(sn, @"[^0-9A-Z]", "");
            nip = nip.ToUpper();
            nip = System.Text.RegularExpressions.Regex.Replace(nip, @"[^0-9A-Z]", "");
            string ak = token + nip + sn; //10 az
            int suma = 0;
            // The rotation count is the sum of sn's character codes modulo the full length.
            // Example: sn "AB" sums to 65+66=131; with a 20-character ak, 131 % 20 = 11.
            foreach (char ch in sn)
                suma += ch;
            suma %= ak.Length;


            if (suma == 0) // 0 powoduje brak przesuniecia; wiec damy 1
                suma = 1;

            // Right rotation: the last suma characters move to the front, and DecodeActiveKey's
            // left rotation reverses it.
            ak = ak.Substring(ak.Length - suma, suma) + ak.Substring(0, ak.Length - suma);

            ak = this.Code(ak);

            // dopisuje na koniec ile przesunelismy
            ak += suma.ToString("X2");
            // This is inserted after the append, so a decoder removes index 7 before reading the
            // trailing pair. X2 gives two uppercase hex digits; for example, a length of 2 becomes
            // "02".
            ak = ak.Insert(7, sn.Length.ToString("X2"));
            // na poczatek dodaje ile wziac spreadsheet numberow z konca (7 miejsce)





            return ak;
        }

        /// <summary>
        /// Works like NewActiveKey, with data expected as eight digits (yyyyMMdd) so that the
        /// appended DT marker lands at indices 8-9, where CheckActiveKey2 and DecodeActiveKey2
        /// expect it.
        /// </summary>
        public string NewActiveKey2(string data, string nip, string sn)
        {
            data += "DT";
            sn = sn.ToUpper();
            sn = System.Text.RegularExpressions.Regex.Replace(sn, @"[^0-9A-Z]", "");
            nip = nip.ToUpper();
            nip = System.Text.RegularExpressions.Regex.Replace(nip, @"[^0-9A-Z]", "");
            string ak = data + nip + sn; 
            int suma = 0;
            // Unlike NewActiveKey, the rotation count here sums the whole joined text, not only
            // sn.
            foreach (char ch in ak)
                suma += ch;
            suma %= ak.Length;


            if (suma == 0) // 0 powoduje brak przesuniecia; wiec damy 1
                suma = 1;

            ak = ak.Substring(ak.Length - suma, suma) + ak.Substring(0, ak.Length - suma);

            ak = this.Code(ak);

            // dopisuje na koniec ile przesunelismy
            ak += suma.ToString("X2");
            ak = ak.Insert(7, sn.Length.ToString("X2"));
            // na poczatek dodaje ile wziac spreadsheet numberow z konca (7 miejsce)





            return ak;
        }

        /// <summary>
        /// Maps a digit to 0-9 and any other character to its offset from 'A' plus 10, so A-Z gives
        /// 10-35. The output is the grid entry in row i % maxLineInCodeTab; for example, '5' at
        /// position 27 uses row 2, column 5.
        /// </summary>
        string Code(string we)
        {
            string wyn = "";
            for (int i = 0; i < we.Length; i++)
            {
                char znak = we[i];
                int nrZnaku = 0;
                if (char.IsDigit(znak))
                {
                    nrZnaku = znak - '0';
                }
                else
                {
                    nrZnaku = znak - 'A' + 10;
                }

                wyn += tab[i % maxLineInCodeTab, nrZnaku];
            }
            return wyn;
        }
        /// <summary>
        /// Scans row i % maxLineInCodeTab for the character and turns its column back into '0'-'9'
        /// or 'A'-'Z'. A character missing from that row appends nothing, so the output becomes
        /// shorter.
        /// </summary>
        string Decode(string ak)
        {
            string wyn = "";
            for (int i = 0; i < ak.Length; i++)
            {
                for (int j = 0; j < 36; j++)
                {
                    if (ak[i] == tab[i % maxLineInCodeTab, j])
                    {
                        if (j < 10)
                        {
                            wyn += (char)(j + '0');
                        }
                        else
                        {
                            wyn += (char)(j - 10 + 'A');

                        }
                        break;
                    }
                }
            }
            return wyn;
        }
        /// <summary>
        /// Checks shape only: both hex fields must parse, and the rest must be long enough and
        /// contain only ASCII letters and digits. The text is not decoded here.
        /// </summary>
        public bool CheckActiveKey(string ak)
        {
            try
            {
                int leSnNaKonc = Convert.ToInt32(ak.Substring(7, 2), 16);
                ak = ak.Remove(7, 2);

                int indexElementuOdKtoregoZaczac = Convert.ToInt32(ak.Substring(ak.Length - 2, 2), 16);
                ak = ak.Remove(ak.Length - 2, 2);
                // Requires room for the 10-character prefix, the sn length and 10 more characters.
                // Example: an sn length of 2 needs at least 22 characters once both hex fields are
                // removed.
                if (ak.Length < 10 + leSnNaKonc + 10) 
                    return false;
                // The regex-stripped copy differs from ak whenever any character outside 0-9, a-z
                // and A-Z is present.
                if (ak != System.Text.RegularExpressions.Regex.Replace(ak, @"[^0-9a-zA-Z]", ""))
                    return false;
            }
            catch
            {
                // An out-of-range Substring or Remove, or a field that is not hex, ends up here as
                // false.
                return false;
            }
            return true;                 
        }

        public bool CheckActiveKey2(string ak)
        {
            try
            {              
                // Decodes with DecodeActiveKey, so data holds the first 10 decoded characters; for
                // a NewActiveKey2 key, that is the date followed by DT.
                DecodeActiveKey(ak, out string data, out string nip, out string sn);
                if (data.Substring(8, 2) != "DT")
                {
                    return false;
                }

                // Parsed only so that an impossible date throws and the catch returns false; d
                // itself is not used afterwards.
                DateTime d = Convert.ToDateTime($"{data.Substring(0, 4)}-{data.Substring(4, 2)}-{data.Substring(6, 2)}");

                // From here on, the same shape checks as CheckActiveKey apply.
                int leSnNaKonc = Convert.ToInt32(ak.Substring(7, 2), 16);
                ak = ak.Remove(7, 2);

                int indexElementuOdKtoregoZaczac = Convert.ToInt32(ak.Substring(ak.Length - 2, 2), 16);
                ak = ak.Remove(ak.Length - 2, 2);
                if (ak.Length < 10 + leSnNaKonc + 10)
                    return false;
                if (ak != System.Text.RegularExpressions.Regex.Replace(ak, @"[^0-9a-zA-Z]", ""))
                    return false;
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
