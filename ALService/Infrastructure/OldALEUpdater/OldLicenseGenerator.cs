using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace ALService.Infrastructure.OldALEUpdater
{
    class OldLicenseGenerator
    {
        private static Func<Object, string> gm;

        public string GenerateLicense(string username, string product, int usernum, string machash = "", DateTime expDate = default(DateTime), DateTime supExpDate = default(DateTime))
        {
            DateTime cur_time = DateTime.Now;
            cur_time = cur_time.AddYears(1);
            long end_time = DateTimeToTime(cur_time);
            long exp_time = 2144073425L;
            if (expDate != default(DateTime))
            {
                exp_time = DateTimeToTime(expDate);
            }
            if (supExpDate != default(DateTime))
            {
                end_time = DateTimeToTime(supExpDate);
            }
            return GenerateLicense(username, product, usernum, machash, exp_time, end_time);
        }

        private string GenerateLicense(string username, string product, int usernum, string machash, long expDate, long supExpDate)
        {
            Func<Object, string> gm = x => string.Format("{0:x8}", x);
            string usernum_hex = gm(usernum);
            string expdate_hex = gm(expDate);
            string supexpdate_hex = gm(supExpDate);
            string source = username + "_" + product + "_" + usernum_hex + "_" + machash + "_" + expdate_hex;
            var hash = MD5.Create().ComputeHash(Encoding.Unicode.GetBytes(source));
            var exp_time_part = Enumerable.Range(0, 4).Select(i => string.Format("{0:x2}", (byte)(expDate >> (i * 8)))).ToArray();
            var md_hash_part = Enumerable.Range(0, 7).Select(i => string.Format("{0:x2}", hash[i + 7])).ToArray();
            var end_time_part = supexpdate_hex.ToArray();
            string key = md_hash_part[0] + end_time_part[1] + end_time_part[0] + exp_time_part[0] + "-" +
                                 md_hash_part[1] + end_time_part[3] + end_time_part[2] + exp_time_part[1] + "-" +
                                 md_hash_part[2] + end_time_part[5] + end_time_part[4] + exp_time_part[2] + "-" +
                                 md_hash_part[3] + end_time_part[7] + end_time_part[6] + exp_time_part[3] + "-" +
                                 md_hash_part[4] + md_hash_part[5] + md_hash_part[6];
            return key;
        }

        private DateTime TimeToDateTime(long time_t)
        {
            long ctim = (10000000 * time_t) + 116444736000000000;
            DateTime date = DateTime.FromFileTimeUtc(ctim);
            return date;
        }

        private long DateTimeToTime(DateTime time)
        {
            long ctim = time.ToFileTimeUtc();
            return (ctim - 116444736000000000) / 10000000;
        }

        private DateTime GetDateFromCode(string code, int[] charNumbers)
        {
            if (code.Length != 34 || charNumbers.Length != 8) return new DateTime();
            char[] codeChars = code.ToCharArray();
            string hexDate = charNumbers.Aggregate("", (acc, i) => acc + codeChars[i]);
            return TimeToDateTime(long.Parse(hexDate, System.Globalization.NumberStyles.HexNumber));
        }

        public DateTime GetExpDate(string code)
        {
            int[] charNumbers = { 25, 26, 18, 19, 11, 12, 4, 5 };
            return GetDateFromCode(code, charNumbers);
        }

        public DateTime GetSupportExpDate(string code)
        {
            int[] charNumbers = { 3, 2, 10, 9, 17, 16, 24, 23 };
            return GetDateFromCode(code, charNumbers);
        }
    }
}
