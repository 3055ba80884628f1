/*
 * Two request bodies carrying a DataSet of rows for a device: InsertRequest targets one table and
 * can disable trigger checks, while DocumentKeyRequest passes its table names in one string, as
 * PostDocumentKeyAsync takes them.
 */
using System.Data;

using System.Runtime.Serialization;
using PantheonSync.Common.Enumerations;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class InsertRequest
    {
        [DataMember]
        public int DeviceId { get; set; }
        [DataMember]
        public string TableName { get; set; }
        [DataMember]
        public DataSet Data { get; set; }

        [DataMember]
        public bool DisableTriggerChecks { get; set; }
    }

    public class DocumentKeyRequest
    {
        [DataMember]
        public int DeviceId { get; set; }

        [DataMember]
        public string TableNames { get; set; }

        [DataMember]
        public DataSet DataSet { get; set; }
    }
}
