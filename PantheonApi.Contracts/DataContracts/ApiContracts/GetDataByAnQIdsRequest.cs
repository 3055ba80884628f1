/*
 * Request carrying a DataLink, table name, anQId list and column names; the last three match the
 * parameters of GetByAnQIds.
 */
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class GetDataByAnQIdsRequest
    {
        public string DataLink { get; set; }
        public string TableName { get; set; }
        public IEnumerable<int> AnQIds { get; set; }
        public IEnumerable<string> SelectColumnNames { get; set; }
    }
}
