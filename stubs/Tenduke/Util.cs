// Stand-in for the entitlement client's crypto helper: reads a PEM public key for real.
using System.Security.Cryptography;

namespace Tenduke.Client.Util
{
    public static class CryptoUtil
    {
        /// <summary>
        /// Reads an RSA public key from PEM ("BEGIN PUBLIC KEY", SubjectPublicKeyInfo) text.
        /// </summary>
        public static RSA ReadRsaPublicKey(string pem)
        {
            string body = string.Concat(pem.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("-----")));
            byte[] der = Convert.FromBase64String(body);
            int pos = 0;
            Enter(der, ref pos, 0x30);                      // SubjectPublicKeyInfo
            int algorithmLength = Enter(der, ref pos, 0x30);
            pos += algorithmLength;                         // skip the algorithm identifier
            Enter(der, ref pos, 0x03);                      // subjectPublicKey BIT STRING
            pos++;                                          // unused-bits byte
            Enter(der, ref pos, 0x30);                      // RSAPublicKey
            byte[] modulus = Integer(der, ref pos);
            byte[] exponent = Integer(der, ref pos);
            var rsa = RSA.Create();
            rsa.ImportParameters(new RSAParameters { Modulus = modulus, Exponent = exponent });
            return rsa;
        }

        /// <summary>
        /// Reads a DER tag and length, leaving pos at the content; returns the content length.
        /// </summary>
        static int Enter(byte[] der, ref int pos, byte tag)
        {
            if (der[pos++] != tag)
                throw new CryptographicException("Not an RSA public key");
            int len = der[pos++];
            if (len > 0x80)
            {
                int n = len & 0x7f;
                len = 0;
                while (n-- > 0)
                    len = (len << 8) | der[pos++];
            }
            return len;
        }

        static byte[] Integer(byte[] der, ref int pos)
        {
            int len = Enter(der, ref pos, 0x02);
            int start = pos;
            pos += len;
            while (len > 1 && der[start] == 0) { start++; len--; }
            return der.Skip(start).Take(len).ToArray();
        }
    }
}
