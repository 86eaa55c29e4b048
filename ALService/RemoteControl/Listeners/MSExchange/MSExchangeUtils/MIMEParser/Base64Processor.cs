/*
 * Decodes a long Base64 string into bytes in chunks of 102400 characters. Each full chunk gives
 * exactly 76800 bytes, so the write offset moves in step with the read offset, and the result is
 * sized from the length minus the padding. For example, "QUI=" gives (4-1)*3/4 = 2 bytes.
 */
using System;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
    {
    public static class Base64Processor
        {
        const int LOAD_PORTION = 102400;
        const int DPORTION_SIZE = 76800;

        public static byte[] DecodeToByteArray(string data)
            {
            int total = data.Length;
            int padding = 0;

            if (data.EndsWith("=="))
                padding = 2;
            else if (data.EndsWith("="))
                padding = 1;

            byte[] res = new byte[(total - padding) * 3 / 4];

            int totalParsed = 0, resPos = 0;

            while (totalParsed < total)
                {
                string portion = data.Substring(
                    totalParsed,
                    Math.Min(LOAD_PORTION, total - totalParsed));
                byte[] decodedPortion = Convert.FromBase64String(portion);

                decodedPortion.CopyTo(res, resPos);

                totalParsed += LOAD_PORTION;
                resPos += DPORTION_SIZE;
                }

            GC.Collect();

            return res;
            }
        }
    }
