/*
 * Request whose table name, primary key values and column list match the three parameters of
 * GetByPrimaryKeyAsync.
 */
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class GetDataByPrimaryKeyRequest
    {
        public string TableName { get; set; }
        public IEnumerable<PrimaryKeyData> PrimaryKeyValues { get; set; }
        public IEnumerable<string> SelectColumnNames { get; set; }
    }
}
