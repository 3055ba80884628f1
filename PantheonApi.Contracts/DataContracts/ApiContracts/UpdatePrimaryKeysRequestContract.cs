/*
 * Three update request bodies, each with a device ID, a table name and a DataSet of rows.
 * UpdatePrimaryKeysRequestContract adds a From time, UpdateRequest holds the plain
 * PrimaryKeyDefinitionData, and UpdateRequestContract adds a trigger flag alongside the
 * serializable key definition.
 */
using PantheonSync.Common.Enumerations;
using System;
using System.Data;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class UpdatePrimaryKeysRequestContract
    {
        [DataMember]
        public int DeviceId { get; set; }
        [DataMember]
        public string TableName { get; set; }
        /// <summary>
        /// A DateTime, matching the from parameter of UpdatePrimaryKeysAsync.
        /// </summary>
        [DataMember]
        public DateTime From { get; set; }
        [DataMember]
        public PrimaryKeyDefinitionDataContract PrimaryKeyDefinition { get; set; }
        [DataMember]
        public DataSet Data { get; set; }
    }
  
    [DataContract]
    public class UpdateRequest
    {
        [DataMember]
        public int DeviceId { get; set; }

        [DataMember]
        public string TableName { get; set; }

        /// <summary>
        /// Unlike the other two requests, this one holds PrimaryKeyDefinitionData, the type the
        /// repository methods take.
        /// </summary>
        [DataMember]
        public PrimaryKeyDefinitionData PrimaryKeyDefinition { get; set; }

        [DataMember]
        public DataSet Data { get; set; }
    }
    [DataContract]
    public class UpdateRequestContract
    {
        [DataMember]
        public int DeviceId { get; set; }

        [DataMember]
        public string TableName { get; set; }

        [DataMember]
        public PrimaryKeyDefinitionDataContract PrimaryKeyDefinition { get; set; }

        [DataMember]
        public DataSet Data { get; set; }

        [DataMember]
        public bool DisableTriggerChecks { get; set; }
    }
}
