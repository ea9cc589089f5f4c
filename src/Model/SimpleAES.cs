using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Quepland
{
    /// <summary>
    /// AES (CBC, PKCS7) with a key and IV of its own, as Base64 text. The browser runtime has no
    /// AES of its own, so this uses BouncyCastle's.
    /// </summary>
    public class SimpleAES
    {
        private static readonly byte[] Key = { 0xB8, 0x60, 0x0A, 0x6F, 0xB5, 0xA3, 0xBD, 0x44, 0x63, 0x45, 0x5E, 0x74, 0x8F, 0xFF, 0x57, 0x54, 0x14, 0x38, 0xE7, 0xC2, 0x4F, 0x2F, 0xBA, 0xAB, 0x10, 0xC3, 0xB8, 0xB1, 0x4B, 0x9C, 0xBC, 0x10 };
        private static readonly byte[] Vector = { 0x92, 0x34, 0xB5, 0x62, 0x40, 0x07, 0x7B, 0xDB, 0x35, 0xD0, 0x1D, 0x1D, 0x57, 0xE2, 0x69, 0x4F };

        public string EncryptToString(string text)
        {
            return Convert.ToBase64String(Process(true, Encoding.UTF8.GetBytes(text)));
        }

        public string DecryptString(string encrypted)
        {
            return Encoding.UTF8.GetString(Process(false, Convert.FromBase64String(encrypted)));
        }

        private static byte[] Process(bool encrypt, byte[] input)
        {
            IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CBC/PKCS7PADDING");
            cipher.Init(encrypt, new ParametersWithIV(new KeyParameter(Key), Vector));
            return cipher.DoFinal(input);
        }
    }
}
