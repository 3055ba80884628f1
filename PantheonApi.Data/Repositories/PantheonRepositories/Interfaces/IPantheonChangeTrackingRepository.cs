/*
 * Declares asynchronous reads of change records and delete records for a named table within a
 * from/to time window. There is one method pair for each of fourteen primary key shapes, from a
 * single string or int up to five-part keys. A caller picks the pair that matches the table's key
 * columns and can call both members with the same window to get changed and removed rows. Each
 * shape returns its own row type.
 */
using PantheonApi.Data.DbModels.Pantheon;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Data.Repositories.PantheonRepositories.Interfaces
{
    /// <summary>
    /// Every member takes the same three arguments. Adding a key shape means adding both a Changes
    /// and a Deletes member with this signature.
    /// </summary>
    public interface IPantheonChangeTrackingRepository
    {
        /// <summary>
        /// These are the string counterparts of the int pair below; the caller chooses between them
        /// by the type of the table's key column.
        /// </summary>
        Task<IEnumerable<tPA_PrimaryKeyStringChanges_Db>> GetPrimaryKeyStringChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringDeletes_Db>> GetPrimaryKeyStringDeletesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyIntChanges_Db>> GetPrimaryKeyIntChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyIntDeletes_Db>> GetPrimaryKeyIntDeletesAsync(string tableName, DateTime from, DateTime to);
        /// <summary>
        /// Method names and row type names carry the same type sequence, so StringInt pairs with
        /// tPA_PrimaryKeyStringIntChanges and tPA_PrimaryKeyStringIntDeletes. From here on, the row
        /// types have no _Db suffix.
        /// </summary>
        Task<IEnumerable<tPA_PrimaryKeyStringIntChanges>> GetPrimaryKeyStringIntChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringIntDeletes>> GetPrimaryKeyStringIntDeletesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringIntDateTimeChanges>> GetPrimaryKeyStringIntDateTimeChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringIntDateTimeDeletes>> GetPrimaryKeyStringIntDateTimeDeletesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringIntIntChanges>> GetPrimaryKeyStringIntIntChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringIntIntDeletes>> GetPrimaryKeyStringIntIntDeletesAsync(string tableName, DateTime from, DateTime to);
        /// <summary>
        /// Within each shape, the Changes row type and the Deletes row type are distinct types.
        /// Results of the two calls therefore can't share one typed collection without conversion.
        /// </summary>
        Task<IEnumerable<tPA_PrimaryKeyStringStringChanges>> GetPrimaryKeyStringStringChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringDeletes>> GetPrimaryKeyStringStringDeletesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringDateTimeChanges>> GetPrimaryKeyStringStringDateTimeChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringDateTimeDeletes>> GetPrimaryKeyStringStringDateTimeDeletesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringIntChanges>> GetPrimaryKeyStringStringIntChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringIntDeletes>> GetPrimaryKeyStringStringIntDeletesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringStringChanges>> GetPrimaryKeyStringStringStringChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringStringDeletes>> GetPrimaryKeyStringStringStringDeletesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringStringDateTimeChanges>> GetPrimaryKeyStringStringStringDateTimeChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringStringDateTimeDeletes>> GetPrimaryKeyStringStringStringDateTimeDeletesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringStringIntDateTimeChanges>> GetPrimaryKeyStringStringStringIntDateTimeChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringStringIntDateTimeDeletes>> GetPrimaryKeyStringStringStringIntDateTimeDeletesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringStringStringChanges>> GetPrimaryKeyStringStringStringStringChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringStringStringDeletes>> GetPrimaryKeyStringStringStringStringDeletesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringStringIntIntChanges>> GetPrimaryKeyStringStringStringIntIntChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyStringStringStringIntIntDeletes>> GetPrimaryKeyStringStringStringIntIntDeletesAsync(string tableName, DateTime from, DateTime to);
        /// <summary>
        /// Int5x is the only shape whose name doesn't list its parts one by one. It still follows
        /// the same pairing and signature.
        /// </summary>
        Task<IEnumerable<tPA_PrimaryKeyInt5xChanges>> GetPrimaryKeyInt5xChangesAsync(string tableName, DateTime from, DateTime to);
        Task<IEnumerable<tPA_PrimaryKeyInt5xDeletes>> GetPrimaryKeyInt5xDeletesAsync(string tableName, DateTime from, DateTime to);
    }
}
