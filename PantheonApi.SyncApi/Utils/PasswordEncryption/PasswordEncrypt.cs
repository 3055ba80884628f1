using System.Linq;
using System.Security.Cryptography;

namespace PantheonApi.SyncApi.Utils.PasswordEncryption
{
    public class PasswordData
    {
        public byte[] Salt { get; set; }
        public byte[] Key { get; set; }
    }

    // The PBKDF2 (Rfc2898, 20-byte salt and key) that UserManager and ApiUserConfig use.
    public static class PasswordEncrypt
    {
        public static PasswordData Generate(string password)
        {
            using (var rfc = new Rfc2898DeriveBytes(password, 20))
            {
                return new PasswordData { Salt = rfc.Salt, Key = rfc.GetBytes(20) };
            }
        }

        public static bool IsValidPassword(string password, byte[] salt, byte[] key)
        {
            if (password == null || salt == null || key == null)
                return false;

            using (var rfc = new Rfc2898DeriveBytes(password, salt))
            {
                return rfc.GetBytes(20).SequenceEqual(key);
            }
        }
    }
}
