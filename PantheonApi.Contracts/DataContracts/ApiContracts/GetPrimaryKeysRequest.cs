/*
 * Request whose bounds are DateTimeOffset, unlike the DateTime windows in other requests; its
 * table name, window, key definition and doc type match GetKeyValues parameters.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class GetPrimaryKeysRequest
    {
        public string TableName { get; set; }
        public string IdentityColumnName { get; set; }
        public string DateCompareColumnName { get; set; }
        public DateTimeOffset From { get; set; }
        public DateTimeOffset To { get; set; }
        public PrimaryKeyDefinitionData PrimaryKeyDefinition { get; set; }
        public string LocalDocType { get; set; }
    }
}
