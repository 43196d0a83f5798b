// Stand-in for the Chilkat .NET library (ChilkatDotNet): only the members the project calls.
// Global.UnlockBundle is a licence check and always refuses. Rsa does real RSA (PKCS#1 v1.5)
// with .NET's own crypto: a key that does not import decrypts nothing.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Chilkat
{
    public class Global
    {
        public string LastErrorText = "";

        public bool UnlockBundle(string unlockCode)
        {
            LastErrorText = "UnlockBundle: this stand-in grants no licence.";
            return false;
        }
    }

    public class Rsa
    {
        RSACryptoServiceProvider key;
        public string Charset = "utf-8";
        public string EncodingMode = "base64";
        public string LastErrorText = "";

        public bool ImportPrivateKey(string keyXml)
        {
            try
            {
                var k = new RSACryptoServiceProvider();
                k.FromXmlString(keyXml);
                key = k;
                return true;
            }
            catch (Exception e)
            {
                LastErrorText = e.Message;
                key = null;
                return false;
            }
        }

        /// <summary>Decrypts text encoded as EncodingMode ("hex" or "base64") and returns it in Charset; null on failure.</summary>
        public string DecryptStringENC(string encodedEncryptedData, bool usePrivateKey)
        {
            try
            {
                if (key == null) throw new CryptographicException("No key has been imported.");
                byte[] data = EncodingMode.Equals("hex", StringComparison.OrdinalIgnoreCase) ? FromHex(encodedEncryptedData) : Convert.FromBase64String(encodedEncryptedData);
                return Encoding.GetEncoding(Charset).GetString(key.Decrypt(data, false));
            }
            catch (Exception e)
            {
                LastErrorText = e.Message;
                return null;
            }
        }

        static byte[] FromHex(string s)
        {
            byte[] b = new byte[s.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(s.Substring(2 * i, 2), 16);
            return b;
        }
    }
}
