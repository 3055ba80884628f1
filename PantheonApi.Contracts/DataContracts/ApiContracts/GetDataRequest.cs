/*
 * Paged, date-windowed read request whose fields line up with the parameters of
 * GetDataAsync_WithSelectQuery.
 */
using System;
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class GetDataRequest : DataLinkRequestBase
    {
        public string TableName { get; set; }
        public IEnumerable<string> SelectColumnNames { get; set; }
        public string OrderByColumnName { get; set; }
        public string VersionColumnName { get; set; }
        /// <summary>
        /// DateTime here but DateTimeOffset in the repository, so converting applies offset zero
        /// for Utc values and the local offset otherwise.
        /// </summary>
        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
        public SelectQueryData SelectQueryData { get; set; }
    }
}
