/*
 * Data contract carrying a user name and password; both are marked as serialized members.
 */
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts
{
    [DataContract()]
    public class UserContract
    {
        [DataMember()]
        public string UserName { get; set; }
        [DataMember()]
        public string Password { get; set; }
    }
}
