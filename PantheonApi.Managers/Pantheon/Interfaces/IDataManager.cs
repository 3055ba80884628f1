using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts;

namespace PantheonApi.Managers.Pantheon.Interfaces
{
    /// <summary>
    /// Only GetDataAsync takes version bounds and paging; GetTableAsync and GetAdHocData return
    /// their whole result in one DataTable per call.
    /// </summary>
    public interface IDataManager
    {
        /// <summary>
        /// Loads a data table of data from the specified table for sync 
        /// </summary>
        /// <param name="tableName">Name of table from which we are getting data</param>
        /// <param name="columnNames">List of column names for selection</param>
        /// <param name="orderByColumnName">The name of the column to order by</param>
        /// <param name="versionColumnName">The name of the rowversion column that is compared with from date and is compared with or equal to to date</param>
        /// <param name="from">The low boundary datetimeoffset value of the date comparison</param>
        /// <param name="to">The high boundary datetimeoffset value of the date comparison</param>
        /// <param name="skip">The number of rows to skip from the top</param>
        /// <param name="take">The number of rows to select from the top</param>
        /// <param name="selectQueryData">The select query that loads specific identity values</param>
        /// <returns>The loaded data</returns>
        Task<DataTable> GetDataAsync(string tableName, IEnumerable<string> columnNames, string orderByColumnName, string versionColumnName, DateTimeOffset from, DateTimeOffset to, int skip, int take, SelectQueryData selectQueryData);

        /// <summary>
        /// Loads a data table from the database by the table name
        /// </summary>
        /// <param name="tableName">The name of the table to load a maximal dataset from</param>
        /// <param name="columnNamesToSkip">The names of the columns to exlcude from select</param>
        /// <returns>Loaded data table</returns>
        Task<DataTable> GetTableAsync(string tableName, IEnumerable<string> columnNamesToSkip);

        /// <summary>
        /// The parameter is named acDocType here but docType in ISyncAPIService.GetAdHocData, which
        /// has the same shape.
        /// </summary>
        Task<DataTable> GetAdHocData(string acDocType);
    }
}
