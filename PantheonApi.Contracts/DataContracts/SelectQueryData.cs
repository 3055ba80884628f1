/*
 * Pieces of a SQL SELECT: alias, FROM and WHERE text, a column list, and parameters in both Dapper
 * and SqlClient form.
 */
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts
{
    public class SelectQueryData
    {
        public SelectQueryData()
        {
            SelectColumns = new List<string>();
            SqlParameters = new List<System.Data.SqlClient.SqlParameter>();
        }
        public string TableAlias { get; set; }
        public string FromClause { get; set; }
        public string WhereClause { get; set; }
        public List<string> SelectColumns { get; set; }
        /// <summary>
        /// Unlike the two lists, the constructor leaves this null.
        /// </summary>
        public Dapper.DynamicParameters Parameters { get; set; }
        public List<System.Data.SqlClient.SqlParameter> SqlParameters { get; set; }
    }
}
