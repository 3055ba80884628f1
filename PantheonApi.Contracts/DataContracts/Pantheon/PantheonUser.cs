/*
 * Holds one login's properties: name, password hash bytes with an int algorithm code, policy and
 * expiration flags, sid bytes, default database and language, credential, type, certificate and
 * asymmetric key names, and a login script. Names keep mixed casing such as Password_hashed and
 * sid, and any by-name mapping sees exactly these spellings.
 */
namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class PantheonUser
    {
        public string Name { get; set; }

        public byte[] PasswordHash { get; set; }

        public int PasswordHashAlgorithm { get; set; }

        public bool Password_hashed { get; set; }

        public bool password_must_change { get; set; }

        public byte[] sid { get; set; }

        public string default_database_name { get; set; }

        public string default_language_name { get; set; }

        public bool is_expiration_checked { get; set; }

        public bool is_policy_checked { get; set; }

        public string credential { get; set; }

        public string type { get; set; }

        public string certificate_name { get; set; }

        public string asymmetric_key_name { get; set; }

        public string acLoginScript { get; set; }
    }
}
