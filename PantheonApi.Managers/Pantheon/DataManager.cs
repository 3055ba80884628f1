/*
 * Passes calls from the two manager interfaces through to two repositories. Table reads, inserts,
 * updates, deletes and key-value lookups go to the data repository; the primary-key change and
 * delete history queries go to the change-tracking repository. Apart from one branch in
 * GetDataAsync and a fixed flag in GetPrimaryKeyValues, the data methods hand their arguments over
 * unchanged and return the repository's task without awaiting it. The history methods await the
 * tracking repository, then turn each returned record into a new instance of the contract type
 * named in the method signature, copying every listed property by name. The only state is the two
 * repository references set in the constructor, so no call order is required between methods.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;
using PantheonApi.Managers.Pantheon.Interfaces;

namespace PantheonApi.Managers.Pantheon
{
    using System;
    using System.Linq;
    using Contracts.DataContracts.Pantheon;

    /// <summary>
    /// One object implements both manager interfaces, so a caller resolving either one reaches the
    /// same repository pair; nothing is cached between calls.
    /// </summary>
    public class DataManager : IDataManager, IDataManagerExt
    {
        /// <summary>
        /// The only source for the history queries: every Get...ChangesAsync and Get...DeletesAsync
        /// method here reads from it, and no other method touches it.
        /// </summary>
        private readonly IPantheonChangeTrackingRepository _pantheonChangeTrackingRepository;
        /// <summary>
        /// Backs every read, insert, update, delete and key-value call that is not a history query;
        /// readonly, so it cannot be replaced after construction.
        /// </summary>
        private readonly IPantheonDataRepository _pantheonDataRepository;

        /// <summary>
        /// Both repositories arrive through the constructor and are stored as given, with no null
        /// check; this class never creates or disposes them, so their lifetime belongs to whoever
        /// supplies them.
        /// </summary>
        public DataManager(IPantheonDataRepository pantheonDataRepository, IPantheonChangeTrackingRepository pantheonChangeTrackingRepository)
        {
            // Assigned only here, so one instance always talks to the same pair of repositories
            // for its whole life.
            _pantheonDataRepository = pantheonDataRepository;
            _pantheonChangeTrackingRepository = pantheonChangeTrackingRepository;
        }

        /// <summary>
        /// Reads one page of rows from tableName, forwarding the column list, ordering column,
        /// version column, from/to window and skip/take paging untouched; the only decision made
        /// here is which repository query runs.
        /// </summary>
        public Task<DataTable> GetDataAsync(string tableName, IEnumerable<string> columnNames, string orderByColumnName, string versionColumnName, DateTimeOffset from,
            DateTimeOffset to, int skip, int take, SelectQueryData selectQueryData)
        {
            // Only the null test matters. A non-null selectQueryData, even one with no meaningful
            // content, takes the select-query path; null falls through to the plain query.
            if (selectQueryData != null)
            {
                // Gets every argument of the plain call plus selectQueryData, in the same order,
                // so both paths see identical paging: skip 100 and take 50 reach either repository
                // method as 100 and 50.
                return _pantheonDataRepository.GetDataAsync_WithSelectQuery(tableName, columnNames, orderByColumnName, versionColumnName, from, to, skip, take, selectQueryData);
            }
            // Reached only when selectQueryData is null. The task is returned rather than awaited,
            // so an exception the repository throws before producing its task surfaces directly at
            // this call.
            return _pantheonDataRepository.GetDataAsync(tableName, columnNames, orderByColumnName, versionColumnName, from, to, skip, take);
        }

        /// <summary>
        /// Fetches a whole table minus the columns in columnNamesToSkip; how an empty or null skip
        /// list is treated is decided entirely inside the repository.
        /// </summary>
        public Task<DataTable> GetTableAsync(string tableName, IEnumerable<string> columnNamesToSkip)
        {
            return _pantheonDataRepository.GetTableAsync(tableName, columnNamesToSkip);
        }

        /// <summary>
        /// Takes only acDocType and no table name, so which data that value selects is settled by
        /// the repository alone.
        /// </summary>
        public Task<DataTable> GetAdHocData(string acDocType)
        {
            return _pantheonDataRepository.GetAdHocData(acDocType);
        }

        /// <summary>
        /// Looks up rows of tableName by the given key values and returns only columnNames; the key
        /// list is forwarded as is, so an empty list gets whatever the repository does for no keys.
        /// </summary>
        public Task<DataTable> GetByPrimaryKeyAsync(string tableName, IEnumerable<PrimaryKeyData> primaryKeyValues, IEnumerable<string> columnNames)
        {
            return _pantheonDataRepository.GetByPrimaryKeyAsync(tableName, primaryKeyValues, columnNames);
        }

        /// <summary>
        /// The public name carries the Async suffix while the repository method it calls does not;
        /// both return Task&lt;DataTable&gt;, and the id and column lists pass through unchanged.
        /// </summary>
        public Task<DataTable> GetByAnQIdsAsync(string tableName, IEnumerable<int> anQIds, IEnumerable<string> selectColumnNames)
        {
            return _pantheonDataRepository.GetByAnQIds(tableName, anQIds, selectColumnNames);
        }

        /// <summary>
        /// Writes the rows of data into tableName for deviceId and returns the repository's integer
        /// result; disableTriggerChecks is passed through unread, so its effect lives in the
        /// repository.
        /// </summary>
        public Task<int> InsertAsync(int deviceId, string tableName, DataTable data, bool disableTriggerChecks)
        {
            return _pantheonDataRepository.InsertAsync(deviceId, tableName, data, disableTriggerChecks);
        }

        /// <summary>
        /// Same signature as InsertAsync but routed to a separate repository method; this layer
        /// adds no difference between the two, so any contrast in behaviour comes from the
        /// repository.
        /// </summary>
        public Task<int> InsertAsyncAdHoc(int deviceId, string tableName, DataTable data, bool disableTriggerChecks)
        {
            return _pantheonDataRepository.InsertAsyncAdHoc(deviceId, tableName, data, disableTriggerChecks);
        }

        /// <summary>
        /// Forwards a whole DataSet with one tableNames string for deviceId; the string is neither
        /// split nor parsed here, so its format is whatever the repository expects.
        /// </summary>
        public Task<int> PostDocumentKeyAsync(int deviceId, string tableNames, DataSet dataSet)
        {
            return _pantheonDataRepository.PostDocumentKeyAsync(deviceId, tableNames, dataSet);
        }

        /// <summary>
        /// Because of the ?. before Select, a null repository result comes back as null, not as an
        /// empty sequence. Select is deferred, so no contract objects exist until the caller
        /// enumerates, and each enumeration builds a fresh set of them.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyIntChanges>> GetPrimaryKeyIntChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // The named arguments follow the same order the sibling methods pass positionally.
            // With a single integer key, a change from key 5 to key 7 arrives as OldKey 5 and
            // NewKey 7.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyIntChangesAsync(tableName: tableName, from: from, to: to))?.Select(change => new PrimaryKeyIntChanges
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                NewKey = change.NewKey,
                OldKey = change.OldKey,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// String-keyed counterpart of the integer change query, with the same null and
        /// deferred-mapping behaviour; the DateTime window is forwarded unaltered, so any time-zone
        /// handling sits in the repository.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringChanges>> GetPrimaryKeyStringChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // Copies the same six properties as the integer version; a key changed from "A1" to
            // "A2" arrives as OldKey "A1" and NewKey "A2".
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringChangesAsync(tableName, from, to))?.Select(change => new PrimaryKeyStringChanges
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                NewKey = change.NewKey,
                OldKey = change.OldKey,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// Delete records hold one PrimaryKey value instead of an Old/New pair; null handling and
        /// deferred mapping follow the change methods.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyIntDeletes>> GetPrimaryKeyIntDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // Copies five properties, the same set the string-keyed delete method copies, with no
            // conversion of any value.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyIntDeletesAsync(tableName, from, to))?.Select(change => new PrimaryKeyIntDeletes
            {
                anQId = change.anQId,
                Created = change.Created,
                TableName = change.TableName,
                Id = change.Id,
                PrimaryKey = change.PrimaryKey
            });
        }

        /// <summary>
        /// String-keyed delete history; a null repository result stays null, and each record
        /// becomes one PrimaryKeyStringDeletes only when enumerated.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringDeletes>> GetPrimaryKeyStringDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // Same five-property copy as the integer delete mapping; values are copied without
            // conversion.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringDeletesAsync(tableName, from, to))?.Select(change => new PrimaryKeyStringDeletes
            {
                anQId = change.anQId,
                Created = change.Created,
                TableName = change.TableName,
                Id = change.Id,
                PrimaryKey = change.PrimaryKey
            });
        }

        /// <summary>
        /// History for tables keyed by one string column and one integer column; each record
        /// carries both column names beside the old and new value of each key part.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringIntChanges>> GetPrimaryKeyStringIntChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // Ten properties copied. If the string part changes from "X" to "Y" while the integer
            // stays 3, the record reads OldStringKey1 "X", NewStringKey1 "Y", OldIntKey1 3,
            // NewIntKey1 3.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringIntChangesAsync(tableName, from, to))?.Select(change => new PrimaryKeyStringIntChanges
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                IntColumnName1 = change.IntColumnName1,
                NewIntKey1 = change.NewIntKey1,
                NewStringKey1 = change.NewStringKey1,
                OldIntKey1 = change.OldIntKey1,
                OldStringKey1 = change.OldStringKey1,
                StringColumnName1 = change.StringColumnName1,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// Delete history for the string-plus-integer key shape, returning null whenever the
        /// tracking repository returns null.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringIntDeletes>> GetPrimaryKeyStringIntDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // A deleted row keeps one StringKey1 and one IntKey1 beside the two column names: the
            // change record's shape without the old and new halves.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringIntDeletesAsync(tableName, from, to))?.Select(change => new PrimaryKeyStringIntDeletes
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                IntColumnName1 = change.IntColumnName1,
                StringColumnName1 = change.StringColumnName1,
                IntKey1 = change.IntKey1,
                StringKey1 = change.StringKey1,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// Adds a date-time column to the string-plus-integer key; each of the three key columns
        /// brings a column name and an old and a new value.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringIntDateTimeChanges>> GetPrimaryKeyStringIntDateTimeChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // Thirteen properties copied. A date key moved from one day to the next shows that
            // pair in OldDateTimeKey1 and NewDateTimeKey1, whatever the other two key parts hold.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringIntDateTimeChangesAsync(tableName, from, to))?.Select(change => 
            new PrimaryKeyStringIntDateTimeChanges
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                StringColumnName1 = change.StringColumnName1,
                IntColumnName1 = change.IntColumnName1,
                OldStringKey1 = change.OldStringKey1,
                OldIntKey1 = change.OldIntKey1,
                NewStringKey1 = change.NewStringKey1,
                DateTimeColumnName1 = change.DateTimeColumnName1,
                NewDateTimeKey1 = change.NewDateTimeKey1,
                NewIntKey1 = change.NewIntKey1,
                OldDateTimeKey1 = change.OldDateTimeKey1,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// Delete history for string, integer and date-time keys; a null repository result passes
        /// through as null.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringIntDateTimeDeletes>> GetPrimaryKeyStringIntDateTimeDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // Three key values, their three column names and the common anQId, Created, Id and
            // TableName make up the ten properties of each delete record.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringIntDateTimeDeletesAsync(tableName, from, to))?.Select(change => new PrimaryKeyStringIntDateTimeDeletes
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                DateTimeColumnName1 = change.DateTimeColumnName1,
                IntColumnName1 = change.IntColumnName1,
                DateTimeKey1 = change.DateTimeKey1,
                IntKey1 = change.IntKey1,
                StringColumnName1 = change.StringColumnName1,
                StringKey1 = change.StringKey1,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// Forwards the table, identity column, date-compare column, key definition, from/to window
        /// and docType to the repository's key-value query, and returns a DataSet rather than a
        /// DataTable.
        /// </summary>
        public Task<DataSet> GetPrimaryKeyValues(string tableName, string identityColumnName, string dateCompareColumnName, PrimaryKeyDefinitionData primaryKeyDefinition, DateTimeOffset from, DateTimeOffset to, string docType)
        {
            // The leading false is fixed here and is the one argument callers cannot set; every
            // other parameter keeps its position, and changing that literal would change the
            // repository call for every caller of this method.
            return _pantheonDataRepository.GetKeyValues(false, tableName, identityColumnName, dateCompareColumnName, primaryKeyDefinition, from, to, docType);
        }
        
        /// <summary>
        /// Updates rows of tableName from data, passing primaryKeyDefinition with the rows, and
        /// returns the repository's integer result unchanged.
        /// </summary>
        public Task<int> UpdateAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, bool disableTriggerChecks)
        {
            return _pantheonDataRepository.UpdateAsync(deviceId, tableName, primaryKeyDefinition, data, disableTriggerChecks);
        }
        
        /// <summary>
        /// Same parameters as UpdateAsync but routed to the repository's by-anqid update; the
        /// caller chooses between the two, since this class never picks one itself.
        /// </summary>
        public Task<int> UpdateByAnqidAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, bool disableTriggerChecks)
        {
            return _pantheonDataRepository.UpdateByAnqidAsync(deviceId, tableName, primaryKeyDefinition, data, disableTriggerChecks);
        }
        
        /// <summary>
        /// Forwards key rewrites for tableName with a single DateTime lower bound instead of a
        /// window; no upper limit is applied at this layer.
        /// </summary>
        public Task<int> UpdatePrimaryKeysAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, DateTime from)
        {
            return _pantheonDataRepository.UpdatePrimaryKeysAsync(deviceId, tableName, primaryKeyDefinition, data, from);
        }

        /// <summary>
        /// By-anqid variant of UpdatePrimaryKeysAsync, taking the same five arguments in the same
        /// order.
        /// </summary>
        public Task<int> UpdatePrimaryKeysByAnqidAsync(int deviceId, string tableName, PrimaryKeyDefinitionData primaryKeyDefinition, DataTable data, DateTime from)
        {
            return _pantheonDataRepository.UpdatePrimaryKeysByAnqidAsync(deviceId, tableName, primaryKeyDefinition, data, from);
        }

        /// <summary>
        /// Deletes by key values and, unlike the insert and update calls, takes no device id; the
        /// repository's integer result is returned as is.
        /// </summary>
        public Task<int> DeleteAsync(string tableName, IEnumerable<PrimaryKeyData> primaryKeyValues)
        {
            return _pantheonDataRepository.DeleteAsync(tableName, primaryKeyValues);
        }

        /// <summary>
        /// History for one string and two integer key columns; like every history method here, it
        /// returns null for a null repository result and maps lazily.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringIntIntChanges>> GetPrimaryKeyStringIntIntChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // Thirteen properties. For a change from ("A", 1, 2) to ("A", 1, 3), only OldIntKey2 2
            // and NewIntKey2 3 differ, yet all three columns' names and old and new values are
            // copied.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringIntIntChangesAsync(tableName, from, to))?.Select(change => new PrimaryKeyStringIntIntChanges
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                StringColumnName1 = change.StringColumnName1,
                IntColumnName1 = change.IntColumnName1,
                NewIntKey1 = change.NewIntKey1,
                IntColumnName2 = change.IntColumnName2,
                NewIntKey2 = change.NewIntKey2,
                NewStringKey1 = change.NewStringKey1,
                OldIntKey1 = change.OldIntKey1,
                OldIntKey2 = change.OldIntKey2,
                OldStringKey1 = change.OldStringKey1,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// Delete history for the string-int-int key; each record holds one value per key column:
        /// StringKey1, IntKey1 and IntKey2.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringIntIntDeletes>>GetPrimaryKeyStringIntIntDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // Ten properties are copied one to one; no value is derived or converted.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringIntIntDeletesAsync(tableName, from, to))?.Select(change => new PrimaryKeyStringIntIntDeletes
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                IntColumnName2 = change.IntColumnName2,
                IntColumnName1 = change.IntColumnName1,
                IntKey1 = change.IntKey1,
                IntKey2 = change.IntKey2,
                StringColumnName1 = change.StringColumnName1,
                StringKey1 = change.StringKey1,
                TableName = change.TableName
            });
        }
        /// <summary>
        /// History for a two-string key; StringColumnName1 and StringColumnName2 name the columns
        /// whose old and new values follow.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringChanges>>GetPrimaryKeyStringStringChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // Ten properties. If the second key part is renamed from "B" to "C", the record reads
            // OldStringKey2 "B" and NewStringKey2 "C", while key part 1 keeps equal old and new
            // values.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringChangesAsync(tableName, from, to))?.Select(change => new PrimaryKeyStringStringChanges
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                StringColumnName1 = change.StringColumnName1,
                OldStringKey1 = change.OldStringKey1,
                NewStringKey1 = change.NewStringKey1,
                NewStringKey2 = change.NewStringKey2,
                OldStringKey2 = change.OldStringKey2,
                StringColumnName2 = change.StringColumnName2,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// Delete history for the two-string key; null is preserved and mapping is deferred, as in
        /// the other history methods.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringDeletes>>GetPrimaryKeyStringStringDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // Eight properties: the four shared fields, two column names and two key values.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringDeletesAsync(tableName, from, to))?.Select(change => new PrimaryKeyStringStringDeletes
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                StringColumnName2 = change.StringColumnName2,
                StringColumnName1 = change.StringColumnName1,
                StringKey1 = change.StringKey1,
                StringKey2 = change.StringKey2,
                TableName = change.TableName
            });
        }
        /// <summary>
        /// History for two string columns plus one date-time column, with old and new values for
        /// each.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringDateTimeChanges>>GetPrimaryKeyStringStringDateTimeChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // Change records follow 4 + 3n properties for n key columns; here n is 3, giving 13:
            // three names, three old/new pairs, and anQId, Created, Id and TableName.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringDateTimeChangesAsync(tableName, from, to))?.Select(
                change => new PrimaryKeyStringStringDateTimeChanges
                {
                    anQId = change.anQId,
                    Created = change.Created,
                    Id = change.Id,
                    StringColumnName1 = change.StringColumnName1,
                    StringColumnName2 = change.StringColumnName2,
                    OldStringKey2 = change.OldStringKey2,
                    NewStringKey2 = change.NewStringKey2,
                    NewStringKey1 = change.NewStringKey1,
                    OldStringKey1 = change.OldStringKey1,
                    DateTimeColumnName1 = change.DateTimeColumnName1,
                    NewDateTimeKey1 = change.NewDateTimeKey1,
                    OldDateTimeKey1 = change.OldDateTimeKey1,
                    TableName = change.TableName
                });
        }

        /// <summary>
        /// Delete history for the string-string-date-time key; a null result from the tracking
        /// repository is returned as null.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringDateTimeDeletes>>GetPrimaryKeyStringStringDateTimeDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // Delete records follow 4 + 2n properties; here n is 3, giving 10: StringKey1,
            // StringKey2 and DateTimeKey1, their column names, and the shared four.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringDateTimeDeletesAsync(tableName, from, to))?.Select(change => 
                new PrimaryKeyStringStringDateTimeDeletes
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                DateTimeColumnName1 = change.DateTimeColumnName1,
                StringColumnName2 = change.StringColumnName2,
                DateTimeKey1 = change.DateTimeKey1,
                StringColumnName1 = change.StringColumnName1,
                StringKey1 = change.StringKey1,
                StringKey2 = change.StringKey2,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// History for two string columns and one integer column, each with old and new values.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringIntChanges>>GetPrimaryKeyStringStringIntChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // Thirteen properties, matching 4 + 3 × 3: three names, three old/new pairs and the
            // four shared fields.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringIntChangesAsync(tableName, from, to))?.Select(change =>
                new PrimaryKeyStringStringIntChanges
                {
                    anQId = change.anQId,
                    Created = change.Created,
                    Id = change.Id,
                    StringColumnName1 = change.StringColumnName1,
                    StringColumnName2 = change.StringColumnName2,
                    IntColumnName1 = change.IntColumnName1,
                    NewIntKey1 = change.NewIntKey1,
                    NewStringKey1 = change.NewStringKey1,
                    NewStringKey2 = change.NewStringKey2,
                    OldIntKey1 = change.OldIntKey1,
                    OldStringKey1 = change.OldStringKey1,
                    OldStringKey2 = change.OldStringKey2,
                    TableName = change.TableName
                });
        }

        /// <summary>
        /// Delete history for the string-string-int key; null and deferred behaviour as in the
        /// other history methods.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringIntDeletes>>GetPrimaryKeyStringStringIntDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // Ten properties, matching 4 + 2 × 3: StringKey1, StringKey2 and IntKey1 with their
            // column names, plus the shared four.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringIntDeletesAsync(tableName, from, to))?.Select(change => 
            new PrimaryKeyStringStringIntDeletes
                {
                    anQId = change.anQId,
                    Created = change.Created,
                    Id = change.Id,
                    StringColumnName2 = change.StringColumnName2,
                    IntColumnName1 = change.IntColumnName1,
                    IntKey1 = change.IntKey1,
                    StringColumnName1 = change.StringColumnName1,
                    StringKey1 = change.StringKey1,
                    StringKey2 = change.StringKey2,
                    TableName = change.TableName
                });
        }

        /// <summary>
        /// History for a three-string key; each of the three columns brings a name and an old and a
        /// new value.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringStringChanges>>GetPrimaryKeyStringStringStringChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // Thirteen properties. A change from ("a","b","c") to ("a","b","d") leaves key parts 1
            // and 2 with equal old and new values and sets OldStringKey3 "c" and NewStringKey3
            // "d".
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringStringChangesAsync(tableName, from, to))?.Select(change =>
                new PrimaryKeyStringStringStringChanges
                {
                    anQId = change.anQId,
                    Created = change.Created,
                    Id = change.Id,
                    StringColumnName1 = change.StringColumnName1,
                    StringColumnName2 = change.StringColumnName2,
                    OldStringKey3 = change.OldStringKey3,
                    OldStringKey2 = change.OldStringKey2,
                    NewStringKey1 = change.NewStringKey1,
                    NewStringKey2 = change.NewStringKey2,
                    NewStringKey3 = change.NewStringKey3,
                    OldStringKey1 = change.OldStringKey1,
                    StringColumnName3 = change.StringColumnName3,
                    TableName = change.TableName
                });
        }

        /// <summary>
        /// Delete history for the three-string key, returning null when the tracking repository
        /// does.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringStringDeletes>>GetPrimaryKeyStringStringStringDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // Ten properties, matching 4 + 2 × 3: three column names, three key values and the
            // shared four.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringStringDeletesAsync(tableName, from, to))?.Select(change => new 
                PrimaryKeyStringStringStringDeletes
                {
                    anQId = change.anQId,
                    Created = change.Created,
                    Id = change.Id,
                    StringColumnName3 = change.StringColumnName3,
                    StringColumnName2 = change.StringColumnName2,
                    StringColumnName1 = change.StringColumnName1,
                    StringKey1 = change.StringKey1,
                    StringKey2 = change.StringKey2,
                    StringKey3 = change.StringKey3,
                    TableName = change.TableName
                });
        }

        /// <summary>
        /// History for three string columns plus one date-time column, the first four-column shape
        /// in this class.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringStringDateTimeChanges>>GetPrimaryKeyStringStringStringDateTimeChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // Sixteen properties, matching 4 + 3 × 4: four column names, four old/new pairs and
            // the shared four.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringStringDateTimeChangesAsync(tableName, from, to))?.Select(change =>
                new PrimaryKeyStringStringStringDateTimeChanges
                {
                    anQId = change.anQId,
                    Created = change.Created,
                    Id = change.Id,
                    StringColumnName1 = change.StringColumnName1,
                    StringColumnName2 = change.StringColumnName2,
                    StringColumnName3 = change.StringColumnName3,
                    OldStringKey1 = change.OldStringKey1,
                    NewStringKey3 = change.NewStringKey3,
                    DateTimeColumnName1 = change.DateTimeColumnName1,
                    NewDateTimeKey1 = change.NewDateTimeKey1,
                    NewStringKey1 = change.NewStringKey1,
                    NewStringKey2 = change.NewStringKey2,
                    OldDateTimeKey1 = change.OldDateTimeKey1,
                    OldStringKey2 = change.OldStringKey2,
                    OldStringKey3 = change.OldStringKey3,
                    TableName = change.TableName
                });
        }

        /// <summary>
        /// Delete history for the three-string-plus-date-time key; a null repository result stays
        /// null.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringStringDateTimeDeletes>>GetPrimaryKeyStringStringStringDateTimeDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // Twelve properties, matching 4 + 2 × 4: StringKey1 to StringKey3, DateTimeKey1, their
            // four column names and the shared four.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringStringDateTimeDeletesAsync(tableName, from, to))?.Select(change => 
            new PrimaryKeyStringStringStringDateTimeDeletes
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                DateTimeColumnName1 = change.DateTimeColumnName1,
                DateTimeKey1 = change.DateTimeKey1,
                StringColumnName1 = change.StringColumnName1,
                StringColumnName2 = change.StringColumnName2,
                StringColumnName3 = change.StringColumnName3,
                StringKey1 = change.StringKey1,
                StringKey2 = change.StringKey2,
                StringKey3 = change.StringKey3,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// History for a five-column key of three strings, one integer and one date-time.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringStringIntDateTimeChanges>>GetPrimaryKeyStringStringStringIntDateTimeChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // Nineteen properties, matching 4 + 3 × 5: five column names, five old/new pairs and
            // the shared four, each copied without conversion.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringStringIntDateTimeChangesAsync(tableName, from, to))?.Select(change => new 
                PrimaryKeyStringStringStringIntDateTimeChanges
                {
                    anQId = change.anQId,
                    Created = change.Created,
                    Id = change.Id,
                    StringColumnName3 = change.StringColumnName3,
                    StringColumnName2 = change.StringColumnName2,
                    StringColumnName1 = change.StringColumnName1,
                    DateTimeColumnName1 = change.DateTimeColumnName1,
                    IntColumnName1 = change.IntColumnName1,
                    NewDateTimeKey1 = change.NewDateTimeKey1,
                    NewIntKey1 = change.NewIntKey1,
                    NewStringKey1 = change.NewStringKey1,
                    NewStringKey2 = change.NewStringKey2,
                    NewStringKey3 = change.NewStringKey3,
                    OldDateTimeKey1 = change.OldDateTimeKey1,
                    OldIntKey1 = change.OldIntKey1,
                    OldStringKey1 = change.OldStringKey1,
                    OldStringKey2 = change.OldStringKey2,
                    OldStringKey3 = change.OldStringKey3,
                    TableName = change.TableName
                });
        }

        /// <summary>
        /// Delete history for the three-string, integer and date-time key; null and deferred
        /// behaviour as in the other history methods.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringStringIntDateTimeDeletes>>GetPrimaryKeyStringStringStringIntDateTimeDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // Fourteen properties, matching 4 + 2 × 5: five key values, their five column names
            // and the shared four.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringStringIntDateTimeDeletesAsync(tableName, from, to))?.Select(change => 
            new PrimaryKeyStringStringStringIntDateTimeDeletes
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                DateTimeColumnName1 = change.DateTimeColumnName1,
                DateTimeKey1 = change.DateTimeKey1,
                IntColumnName1 = change.IntColumnName1,
                IntKey1 = change.IntKey1,
                StringColumnName1 = change.StringColumnName1,
                StringColumnName2 = change.StringColumnName2,
                StringColumnName3 = change.StringColumnName3,
                StringKey1 = change.StringKey1,
                StringKey2 = change.StringKey2,
                StringKey3 = change.StringKey3,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// History for a five-column key of three strings and two integers.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringStringIntIntChanges>>GetPrimaryKeyStringStringStringIntIntChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // Nineteen properties, as 4 + 3 × 5 predicts; StringColumnName2 is set near the end of
            // the initializer but is copied like every other name.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringStringIntIntChangesAsync(tableName, from, to))?.Select(change => 
            new PrimaryKeyStringStringStringIntIntChanges
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                StringColumnName3 = change.StringColumnName3,
                StringColumnName1 = change.StringColumnName1,
                IntColumnName2 = change.IntColumnName2,
                IntColumnName1 = change.IntColumnName1,
                NewIntKey1 = change.NewIntKey1,
                NewIntKey2 = change.NewIntKey2,
                NewStringKey1 = change.NewStringKey1,
                NewStringKey2 = change.NewStringKey2,
                NewStringKey3 = change.NewStringKey3,
                OldIntKey1 = change.OldIntKey1,
                OldIntKey2 = change.OldIntKey2,
                OldStringKey1 = change.OldStringKey1,
                OldStringKey2 = change.OldStringKey2,
                OldStringKey3 = change.OldStringKey3,
                StringColumnName2 = change.StringColumnName2,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// Delete history for the three-string, two-integer key, returning null when the tracking
        /// repository does.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringStringIntIntDeletes>>GetPrimaryKeyStringStringStringIntIntDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // Fourteen properties, matching 4 + 2 × 5: StringKey1 to StringKey3, IntKey1 and
            // IntKey2, five column names and the shared four.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringStringIntIntDeletesAsync(tableName, from, to))?.Select(change => 
            new PrimaryKeyStringStringStringIntIntDeletes
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                IntColumnName1 = change.IntColumnName1,
                StringColumnName2 = change.StringColumnName2,
                IntColumnName2 = change.IntColumnName2,
                IntKey1 = change.IntKey1,
                IntKey2 = change.IntKey2,
                StringColumnName1 = change.StringColumnName1,
                StringColumnName3 = change.StringColumnName3,
                StringKey1 = change.StringKey1,
                StringKey2 = change.StringKey2,
                StringKey3 = change.StringKey3,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// History for a four-string key; each record names all four columns and gives an old and a
        /// new value for each.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringStringStringChanges>>GetPrimaryKeyStringStringStringStringChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // Sixteen properties, matching 4 + 3 × 4; a change touching only the fourth part still
            // copies equal old and new values for parts 1 to 3.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringStringStringChangesAsync(tableName, from, to))?.Select(change => 
            new PrimaryKeyStringStringStringStringChanges
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                StringColumnName4 = change.StringColumnName4,
                StringColumnName3 = change.StringColumnName3,
                StringColumnName1 = change.StringColumnName1,
                NewStringKey1 = change.NewStringKey1,
                NewStringKey2 = change.NewStringKey2,
                NewStringKey3 = change.NewStringKey3,
                NewStringKey4 = change.NewStringKey4,
                OldStringKey1 = change.OldStringKey1,
                OldStringKey2 = change.OldStringKey2,
                OldStringKey3 = change.OldStringKey3,
                OldStringKey4 = change.OldStringKey4,
                StringColumnName2 = change.StringColumnName2,
                TableName = change.TableName
            });
        }

        /// <summary>
        /// Delete history for the four-string key; null is preserved and mapping is deferred.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyStringStringStringStringDeletes>>GetPrimaryKeyStringStringStringStringDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // Twelve properties, matching 4 + 2 × 4: four column names, StringKey1 to StringKey4,
            // and the shared four.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyStringStringStringStringDeletesAsync(tableName, from, to))?.Select(change => new 
                PrimaryKeyStringStringStringStringDeletes
                {
                    anQId = change.anQId,
                    Created = change.Created,
                    Id = change.Id,
                    StringColumnName2 = change.StringColumnName2,
                    StringColumnName1 = change.StringColumnName1,
                    StringColumnName3 = change.StringColumnName3,
                    StringColumnName4 = change.StringColumnName4,
                    StringKey1 = change.StringKey1,
                    StringKey2 = change.StringKey2,
                    StringKey3 = change.StringKey3,
                    StringKey4 = change.StringKey4,
                    TableName = change.TableName
                });
        }

        /// <summary>
        /// History for a five-integer key; the column-name properties here are plain ColumnName1 to
        /// ColumnName5, without a type prefix.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyInt5xChanges>> GetPrimaryKeyInt5xChangesAsync(string tableName, DateTime from, DateTime to)
        {
            // Nineteen properties, matching 4 + 3 × 5. A change from (1,2,3,4,5) to (1,2,3,4,6)
            // differs only in OldIntKey5 5 and NewIntKey5 6.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyInt5xChangesAsync(tableName, from, to))?.Select(
                change => new PrimaryKeyInt5xChanges
                {
                    anQId = change.anQId,
                    Created = change.Created,
                    Id = change.Id,
                    ColumnName1 = change.ColumnName1,
                    ColumnName2 = change.ColumnName2,
                    ColumnName3 = change.ColumnName3,
                    ColumnName4 = change.ColumnName4,
                    ColumnName5 = change.ColumnName5,
                    OldIntKey1 = change.OldIntKey1,
                    OldIntKey2 = change.OldIntKey2,
                    OldIntKey3 = change.OldIntKey3,
                    OldIntKey4 = change.OldIntKey4,
                    OldIntKey5 = change.OldIntKey5,
                    NewIntKey1 = change.NewIntKey1,
                    NewIntKey2 = change.NewIntKey2,
                    NewIntKey3 = change.NewIntKey3,
                    NewIntKey4 = change.NewIntKey4,
                    NewIntKey5 = change.NewIntKey5,
                    TableName = change.TableName
                });
        }

        /// <summary>
        /// Delete history for the five-integer key, returning null when the tracking repository
        /// returns null.
        /// </summary>
        public async Task<IEnumerable<PrimaryKeyInt5xDeletes>> GetPrimaryKeyInt5xDeletesAsync(string tableName, DateTime from, DateTime to)
        {
            // Fourteen properties, matching 4 + 2 × 5: ColumnName1 to ColumnName5, IntKey1 to
            // IntKey5, and anQId, Created, Id and TableName.
            return (await _pantheonChangeTrackingRepository.GetPrimaryKeyInt5xDeletesAsync(tableName, from, to))?.Select(change => new PrimaryKeyInt5xDeletes
            {
                anQId = change.anQId,
                Created = change.Created,
                Id = change.Id,
                ColumnName1 = change.ColumnName1,
                ColumnName2 = change.ColumnName2,
                ColumnName3 = change.ColumnName3,
                ColumnName4 = change.ColumnName4,
                ColumnName5 = change.ColumnName5,
                IntKey1 = change.IntKey1,
                IntKey2 = change.IntKey2,
                IntKey3 = change.IntKey3,
                IntKey4 = change.IntKey4,
                IntKey5 = change.IntKey5,
                TableName = change.TableName
            });
        }
    }
}
