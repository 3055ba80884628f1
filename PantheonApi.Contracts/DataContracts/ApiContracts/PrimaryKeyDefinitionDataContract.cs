/*
 * Serializable key definition pairing a PrimaryKeyType with a string-keyed dictionary of column
 * definitions; UpdatePrimaryKeysRequestContract and UpdateRequestContract embed it.
 */
using PantheonSync.Common.Enumerations;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class PrimaryKeyDefinitionDataContract
    {
        [DataMember]
        public PrimaryKeyType PrimaryKeyType { get; set; }

        [DataMember]
        public Dictionary<String, PrimaryKeyColumnDefinitionContract> Definition { get; set; }
    }
}
