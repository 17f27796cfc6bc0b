namespace Asn1.BSI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Helpers for BSI certificate reference identifiers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// BSI TR-03110 v2.21 chapter 1.2
        /// 7xx.n Ассиметричное шифрование с аторизацией (ключ. пара открытый и закрытый ключ, сертификат с открытым ключом и с/без авторизацией)
        /// 8xx.n Симметричное шифрование (один ключ, используется посиделователями)
        /// CAR Object Identifier — it consists of the org-country code part CCC as detailed in [6]: 
        /// - More than one CAR per object identifier is allowed, but needs to be discripancied by 2-digit sequence number
        /// - A cryptographic mechanism, which refers in CHAT to the corresponding Country Verifying CA.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static string[] ParceCVCertId(byte[] buffer)
        {
            // Returns the text of the first element and, if present, of the second one (EF.CVCA
            // holds up to two CARs, padded with zeros).
            int offset = 0, length = 0;
            int tag = 0, @class = 0;
            var res = new List<string>();
            if (Asn1.Utils.GetObject(buffer, ref offset, ref length, ref tag, ref @class))
            {
                res.Add(Encoding.UTF8.GetString(buffer, offset, length)); // 5F20 CPI
                offset += length;
                if (Asn1.Utils.GetObject(buffer, ref offset, ref length, ref tag, ref @class) && length > 0)
                {
                    res.Add(Encoding.UTF8.GetString(buffer, offset, length)); // 5F20 CPI
                }
            }

            return res.ToArray();
        }
    }
}
