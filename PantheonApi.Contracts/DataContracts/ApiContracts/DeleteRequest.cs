/*
 * Request naming one table and primary key values, the two arguments DeleteAsync takes.
 */
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class DeleteRequest
    {
        public string TableName { get; set; }
        public IEnumerable<PrimaryKeyData> PrimaryKeyValues { get; set; }
    }
}
