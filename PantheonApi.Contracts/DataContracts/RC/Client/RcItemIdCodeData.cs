/*
 * Data contract that pairs an integer id with a code; ItemIdCodeData in the PantheonSync.Common
 * namespace derives from it and adds nothing.
 */
namespace PantheonApi.Contracts.DataContracts.RC.Client
{
    using System.Runtime.Serialization;

    [DataContract()]
    public class RcItemIdCodeData
    {
        [DataMember()]
        public int id { get; set; }

        [DataMember()]
        public string code { get; set; }
    }
}

namespace PantheonSync.Common
{
    public class ItemIdCodeData : PantheonApi.Contracts.DataContracts.RC.Client.RcItemIdCodeData { }
}
