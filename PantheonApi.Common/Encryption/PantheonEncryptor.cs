using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Encryption
{
    // The DataLink cipher shared by RC clients and the server: AES-256-CBC with a key derived from the appSetting
    // "pantheonEncryptionKey"; the text is Base64 of a random IV followed by the cipher bytes.
    public class PantheonEncryptor
    {
        private static readonly byte[] _salt = Encoding.UTF8.GetBytes("PantheonApi.DataLink");
        private readonly byte[] _key;

        private PantheonEncryptor(string secret)
        {
            using (var rfc = new Rfc2898DeriveBytes(secret, _salt, 1000))
            {
                _key = rfc.GetBytes(32);
            }
        }

        public static PantheonEncryptor GenerateEncryptor()
        {
            return new PantheonEncryptor(ConfigurationManager.AppSettings["pantheonEncryptionKey"]);
        }

        public string Encrypt(string plainText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                var plain = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray());
            }
        }

        public string Decrypt(string encryptedText)
        {
            var data = Convert.FromBase64String(encryptedText);
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                aes.IV = data.Take(16).ToArray();
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
            }
        }
    }
}
