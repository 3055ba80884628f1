/*
 * Exposes a data access layer over HTTP as POST endpoints, each of which unpacks a request body
 * and hands its fields to a single IDataManagerExt call, so all querying and writing happens in
 * the manager. Read endpoints name the returned DataTable after the requested table and wrap it in
 * a new DataSet. Write endpoints report the manager's integer result as NumberOfRowsAffected. The
 * update endpoints first convert the wire form of a primary key definition into
 * PrimaryKeyDefinitionData, resolving column types by name. The remaining endpoints forward a
 * table name and a From/To range to a matching manager method per key shape and return its items
 * unchanged.
 */
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Contracts.DataContracts.ApiContracts;
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Managers.Pantheon.Interfaces;
using PantheonApi.SyncApi.Filters;

namespace PantheonApi.SyncApi.Controllers
{
    /// <summary>
    /// Both filter attributes are on the class, so they apply to every action below. Their behavior
    /// lives in the filter classes. The empty RoutePrefix adds nothing, so each Route attribute
    /// carries the full path.
    /// </summary>
    [PantheonApiAuthenticationFilter]
    [RoutePrefix("")]
    [ApiLoggingFilter]
    public class PantheonDataController : ApiController
    {
        /// <summary>
        /// This is the one dependency every action uses. It is assigned only in the constructor and
        /// never replaced, so all requests handled by an instance go to the same manager.
        /// </summary>
        private IDataManagerExt _pantheonDataManager;

        /// <summary>
        /// There is no parameterless constructor, so Web API can create this controller only
        /// through a dependency resolver that can supply an IDataManagerExt.
        /// </summary>
        public PantheonDataController(IDataManagerExt dataManager)
        {
            _pantheonDataManager = dataManager;
        }

        /// <summary>
        /// This is the paged, range-filtered read. Every request field goes to the manager
        /// unchanged, apart from From and To.
        /// </summary>
        [HttpPost]
        [Route("api/pa/Data/Get")]
        public async Task<DataSet> GetDataAsync(GetDataRequest request)
        {
            // From and To are cast explicitly to DateTimeOffset here, while the other range
            // endpoints pass them as they are. If the contract declares them as DateTimeOffset?, a
            // request without them throws InvalidOperationException on the cast before any query
            // runs.
            var resultDataTable = await _pantheonDataManager.GetDataAsync(
                request.TableName,
                request.SelectColumnNames,
                request.OrderByColumnName,
                request.VersionColumnName,
                (System.DateTimeOffset)request.From,
                (System.DateTimeOffset)request.To,
                request.Skip,
                request.Take,
                request.SelectQueryData);
            // A DataTable's own TableName identifies it inside the DataSet and in its serialized
            // form. It is therefore overwritten with the name the caller asked for, whatever name
            // the manager gave it.
            resultDataTable.TableName = request.TableName;
            // The collection initializer calls Tables.Add, giving a DataSet with exactly one
            // table. Callers can read it back either as Tables[0] or by the requested table name.
            return new DataSet() { Tables = { resultDataTable } };
        }

        /// <summary>
        /// Unlike Data/Get, only TableName and SelectColumnNames are forwarded. Any paging,
        /// ordering or range values sent on the same GetDataRequest contract are ignored here.
        /// </summary>
        [HttpPost]
        [Route("api/pa/Data/GetTable")]
        public async Task<DataSet> GetTableAsync(GetDataRequest request)
        {
            var resultDataTable = await _pantheonDataManager.GetTableAsync(
                request.TableName,
                request.SelectColumnNames);
            resultDataTable.TableName = request.TableName;
            return new DataSet() { Tables = { resultDataTable } };
        }

        /// <summary>
        /// This route sits outside the api/pa/Data path used by the other actions. It returns the
        /// manager's DataTable directly instead of wrapping it in a DataSet, and acDocType is the
        /// only request field it reads.
        /// </summary>
        [HttpPost]
        [Route("api/AdHoc")]
        public async Task<DataTable> GetAdHocData(AdHocRequest request)
        {
            return await _pantheonDataManager.GetAdHocData(request.acDocType);
        }

        /// <summary>
        /// Selects rows by the key values in the request. The naming and wrapping steps match
        /// Data/Get, so the response has the same single-table DataSet shape.
        /// </summary>
        [HttpPost]
        [Route("api/pa/Data/GetByPrimaryKeys")]
        public async Task<DataSet> GetDataByPrimaryKeysAsync(GetDataByPrimaryKeyRequest request)
        {
            var resultDataTable = await _pantheonDataManager.GetByPrimaryKeyAsync(
                request.TableName,
                request.PrimaryKeyValues,
                request.SelectColumnNames);
            resultDataTable.TableName = request.TableName;
            return new DataSet() { Tables = { resultDataTable } };
        }

        /// <summary>
        /// Follows the same flow as GetByPrimaryKeys, but selects rows by the AnQIds list from the
        /// request.
        /// </summary>
        [HttpPost]
        [Route("api/pa/Data/GetByAnQIds")]
        public async Task<DataSet> GetDataByAnQIdsAsync(GetDataByAnQIdsRequest request)
        {
            var resultDataTable = await _pantheonDataManager.GetByAnQIdsAsync(
                request.TableName,
                request.AnQIds,
                request.SelectColumnNames);
            resultDataTable.TableName = request.TableName;
            return new DataSet() { Tables = { resultDataTable } };
        }

        [HttpPost]
        [Route("api/pa/Data/Insert")]
        public async Task<PantheonProcessingResponse> InsertDataAsync(InsertRequest request)
        {
            // Only the first table of the posted DataSet is sent, and any further tables are
            // ignored. If the DataSet has no tables, Tables[0] throws IndexOutOfRangeException
            // before the manager is reached. DeviceId and DisableTriggerChecks travel to the
            // manager alongside the rows.
            int numberOfAffectedRows = await _pantheonDataManager.InsertAsync(
                request.DeviceId,
                request.TableName,
                request.Data.Tables[0],
                request.DisableTriggerChecks);
            // The count is whatever the manager returns. This action does not compare it with the
            // number of posted rows.
            return new PantheonProcessingResponse() { NumberOfRowsAffected = numberOfAffectedRows };
        }

        /// <summary>
        /// Takes the same InsertRequest contract and applies the same first-table rule as
        /// Data/Insert. The only difference is the manager method called.
        /// </summary>
        [HttpPost]
        [Route("api/pa/Data/InsertAdHoc")]
        public async Task<PantheonProcessingResponse> InsertDataAsyncAdHoc(InsertRequest request)
        {
            int numberOfAffectedRows = await _pantheonDataManager.InsertAsyncAdHoc(
                request.DeviceId,
                request.TableName,
                request.Data.Tables[0],
                request.DisableTriggerChecks);
            return new PantheonProcessingResponse() { NumberOfRowsAffected = numberOfAffectedRows };
        }

        [HttpPost]
        [Route("api/pa/Data/PostDocumentKey")]
        public async Task<PantheonProcessingResponse> PostDocumentKeyAsync(DocumentKeyRequest request)
        {
            // Unlike the insert and update actions, this one forwards the whole DataSet together
            // with a list of table names. Choosing which tables to process is left to the manager.
            int numberOfAffectedRows = await _pantheonDataManager.PostDocumentKeyAsync(
                request.DeviceId,
                request.TableNames,
                request.DataSet);
            return new PantheonProcessingResponse() { NumberOfRowsAffected = numberOfAffectedRows };
        }

        [HttpPost]
        [Route("api/pa/Data/Update")]
        public async Task<PantheonProcessingResponse> UpdateDataAsync(UpdateRequestContract request)
        {
            // Rebuilds the key definition from the request. The key type goes to the constructor,
            // and each entry is copied into a PrimaryKeyColumnDefinition under the same key;
            // ToDictionary throws ArgumentException if two entries share a key. Type.GetType
            // returns null rather than throwing when TypeName cannot be resolved, so an unknown
            // name reaches the manager as a null Type. A name like System.Int32 resolves on its
            // own, but a type from another assembly needs an assembly-qualified name.
            var primaryKeyDefinition = new PrimaryKeyDefinitionData(request.PrimaryKeyDefinition.PrimaryKeyType)
            {
                Definition = request.PrimaryKeyDefinition.Definition.ToDictionary(
                    def => def.Key,
                    def => new PrimaryKeyColumnDefinition()
                    {
                        ColumnName = def.Value.ColumnName,
                        Length = def.Value.Length,
                        SqlDbType = def.Value.SqlDbType,
                        Type = System.Type.GetType(def.Value.TypeName)
                    }
                )
            };
            // The rebuilt definition goes to the manager, with the first table of the posted
            // DataSet as the rows to update.
            int numberOfAffectedRows = await _pantheonDataManager.UpdateAsync(
                request.DeviceId,
                request.TableName,
                primaryKeyDefinition,
                request.Data.Tables[0],
                request.DisableTriggerChecks);
            return new PantheonProcessingResponse() { NumberOfRowsAffected = numberOfAffectedRows };
        }

        [HttpPost]
        [Route("api/pa/Data/UpdateByAnqid")]
        public async Task<PantheonProcessingResponse> UpdateDataByAnqidAsync(UpdateRequestContract request)
        {
            // Uses the same conversion as Data/Update. Each of the four update actions builds its
            // own copy inline, so any change to how column definitions are built must be made in
            // all four.
            var primaryKeyDefinition = new PrimaryKeyDefinitionData(request.PrimaryKeyDefinition.PrimaryKeyType)
            {
                Definition = request.PrimaryKeyDefinition.Definition.ToDictionary(
                    def => def.Key,
                    def => new PrimaryKeyColumnDefinition()
                    {
                        ColumnName = def.Value.ColumnName,
                        Length = def.Value.Length,
                        SqlDbType = def.Value.SqlDbType,
                        Type = System.Type.GetType(def.Value.TypeName)
                    }
                )
            };
            // Passes the same arguments as Data/Update; only the target manager method differs.
            int numberOfAffectedRows = await _pantheonDataManager.UpdateByAnqidAsync(
                request.DeviceId,
                request.TableName,
                primaryKeyDefinition,
                request.Data.Tables[0],
                request.DisableTriggerChecks);
            return new PantheonProcessingResponse() { NumberOfRowsAffected = numberOfAffectedRows };
        }

        [HttpPost]
        [Route("api/pa/Data/UpdatePrimaryKeys")]
        public async Task<PantheonProcessingResponse> UpdatePrimaryKeysAsync(UpdatePrimaryKeysRequestContract request)
        {
            // The key conversion is identical to the update actions above.
            var primaryKeyDefinition = new PrimaryKeyDefinitionData(request.PrimaryKeyDefinition.PrimaryKeyType)
            {
                Definition = request.PrimaryKeyDefinition.Definition.ToDictionary(
                    def => def.Key,
                    def => new PrimaryKeyColumnDefinition()
                    {
                        ColumnName = def.Value.ColumnName,
                        Length = def.Value.Length,
                        SqlDbType = def.Value.SqlDbType,
                        Type = System.Type.GetType(def.Value.TypeName)
                    }
                )
            };
            // The fifth argument here is request.From rather than a DisableTriggerChecks flag. The
            // contract's From value, not a trigger setting, is what reaches the manager.
            int numberOfAffectedRows = await _pantheonDataManager.UpdatePrimaryKeysAsync(
                request.DeviceId,
                request.TableName,
                primaryKeyDefinition,
                request.Data.Tables[0],
                request.From);
            return new PantheonProcessingResponse() { NumberOfRowsAffected = numberOfAffectedRows };
        }

        [HttpPost]
        [Route("api/pa/Data/UpdatePrimaryKeysByAnqid")]
        public async Task<PantheonProcessingResponse> UpdatePrimaryKeysByAnqidAsync(UpdatePrimaryKeysRequestContract request)
        {
            var primaryKeyDefinition = new PrimaryKeyDefinitionData(request.PrimaryKeyDefinition.PrimaryKeyType)
            {
                Definition = request.PrimaryKeyDefinition.Definition.ToDictionary(
                    def => def.Key,
                    def => new PrimaryKeyColumnDefinition()
                    {
                        ColumnName = def.Value.ColumnName,
                        Length = def.Value.Length,
                        SqlDbType = def.Value.SqlDbType,
                        Type = System.Type.GetType(def.Value.TypeName)
                    }
                )
            };
            // Forwards the same five values as UpdatePrimaryKeys, but to the AnQId-based manager
            // method.
            int numberOfAffectedRows = await _pantheonDataManager.UpdatePrimaryKeysByAnqidAsync(
                request.DeviceId,
                request.TableName,
                primaryKeyDefinition,
                request.Data.Tables[0],
                request.From);
            return new PantheonProcessingResponse() { NumberOfRowsAffected = numberOfAffectedRows };
        }

        [HttpPost]
        [Route("api/pa/Data/Delete")]
        public async Task<PantheonProcessingResponse> DeleteDataAsync(DeleteRequest request)
        {
            // Only TableName and the key values are forwarded. Unlike the write actions above, no
            // DeviceId reaches the manager.
            int numberOfAffectedRows = await _pantheonDataManager.DeleteAsync(
                request.TableName,
                request.PrimaryKeyValues);
            return new PantheonProcessingResponse() { NumberOfRowsAffected = numberOfAffectedRows };
        }

        [HttpPost]
        [Route("api/pa/Data/GetPrimaryKeyValues")]
        public async Task<DataSet> GetPrimaryKeyValues(GetPrimaryKeysRequest request)
        {
            // Returns the manager's DataSet as it is, so the table naming done by the read actions
            // above does not happen here. PrimaryKeyDefinition is passed in its request form,
            // without the conversion the update actions perform.
            return await _pantheonDataManager.GetPrimaryKeyValues(
                request.TableName,
                request.IdentityColumnName,
                request.DateCompareColumnName,
                request.PrimaryKeyDefinition,
                request.From,
                request.To,
                request.LocalDocType);
        }

        /// <summary>
        /// This starts the per-key-shape pairs. Each shape has a Changes and a Deletes endpoint
        /// that take GetPrimaryKeyModificationsRequest, forward only TableName, From and To, and
        /// hand the manager's sequence to Web API for serialization. The shape name in each route
        /// matches the element type returned.
        /// </summary>
        [HttpPost]
        [Route("api/pa/Data/GetIntPrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyIntChanges>> GetPrimaryKeyIntChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyIntChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        /// <summary>
        /// Uses the same request and forwarding as the int variant; only the element type of the
        /// result differs. A caller has to pick the route whose element type matches what it
        /// expects to read back.
        /// </summary>
        [HttpPost]
        [Route("api/pa/Data/GetStringPrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringChanges>> GetPrimaryKeyStringChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        /// <summary>
        /// This is the Deletes counterpart of GetIntPrimaryKeyChanges, taking the same table name
        /// and range.
        /// </summary>
        [HttpPost]
        [Route("api/pa/Data/GetIntPrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyIntDeletes>> GetPrimaryKeyIntDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyIntDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringPrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringDeletes>> GetPrimaryKeyStringDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringIntPrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringIntChanges>> GetPrimaryKeyStringIntChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringIntChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringIntPrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringIntDeletes>> GetPrimaryKeyStringIntDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringIntDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        /// <summary>
        /// The await in each of these actions only unwraps the manager's task. No filtering or
        /// mapping is applied to the returned items.
        /// </summary>
        [HttpPost]
        [Route("api/pa/Data/GetStringIntDateTimePrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringIntDateTimeChanges>> GetPrimaryKeyStringIntDateTimeChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringIntDateTimeChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringIntDateTimePrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringIntDateTimeDeletes>> GetPrimaryKeyStringIntDateTimeDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringIntDateTimeDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringIntIntPrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringIntIntChanges>> GetPrimaryKeyStringIntIntChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringIntIntChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringIntIntPrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringIntIntDeletes>> GetPrimaryKeyStringIntIntDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringIntIntDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringPrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringChanges>> GetPrimaryKeyStringStringChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringPrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringDeletes>> GetPrimaryKeyStringStringDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringDateTimePrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringDateTimeChanges>> GetPrimaryKeyStringStringDateTimeChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringDateTimeChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringDateTimePrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringDateTimeDeletes>> GetPrimaryKeyStringStringDateTimeDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringDateTimeDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        /// <summary>
        /// Routing is per method, with no shared generic endpoint. Adding a key shape therefore
        /// means adding a manager method, a result type and a pair of actions like these.
        /// </summary>
        [HttpPost]
        [Route("api/pa/Data/GetStringStringIntPrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringIntChanges>> GetPrimaryKeyStringStringIntChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringIntChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringIntPrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringIntDeletes>> GetPrimaryKeyStringStringIntDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringIntDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringStringPrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringStringChanges>> GetPrimaryKeyStringStringStringChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringStringChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringStringPrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringStringDeletes>> GetPrimaryKeyStringStringStringDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringStringDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringStringDateTimePrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringStringDateTimeChanges>> GetPrimaryKeyStringStringStringDateTimeChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringStringDateTimeChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringStringDateTimePrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringStringDateTimeDeletes>> GetPrimaryKeyStringStringStringDateTimeDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringStringDateTimeDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        /// <summary>
        /// The five-part variants forward the same three fields. From and To are passed without the
        /// cast used by Data/Get.
        /// </summary>
        [HttpPost]
        [Route("api/pa/Data/GetStringStringStringIntDateTimePrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringStringIntDateTimeChanges>> GetPrimaryKeyStringStringStringIntDateTimeChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringStringIntDateTimeChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringStringIntDateTimePrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringStringIntDateTimeDeletes>> GetPrimaryKeyStringStringStringIntDateTimeDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringStringIntDateTimeDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringStringIntIntPrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringStringIntIntChanges>> GetPrimaryKeyStringStringStringIntIntChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringStringIntIntChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringStringIntIntPrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringStringIntIntDeletes>> GetPrimaryKeyStringStringStringIntIntDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringStringIntIntDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringStringStringPrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringStringStringChanges>> GetPrimaryKeyStringStringStringStringChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringStringStringChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetStringStringStringStringPrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyStringStringStringStringDeletes>> GetPrimaryKeyStringStringStringStringDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyStringStringStringStringDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        /// <summary>
        /// Int5x is one more pair on the same pattern, and its route, method and result type all
        /// carry that name.
        /// </summary>
        [HttpPost]
        [Route("api/pa/Data/GetInt5xPrimaryKeyChanges")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyInt5xChanges>> GetPrimaryKeyInt5xChangesAsync(GetPrimaryKeyModificationsRequest request)
        {
            return await _pantheonDataManager.GetPrimaryKeyInt5xChangesAsync(
                request.TableName,
                request.From,
                request.To);
        }

        [HttpPost]
        [Route("api/pa/Data/GetInt5xPrimaryKeyDeletes")]
        public async Task<System.Collections.Generic.IEnumerable<PrimaryKeyInt5xDeletes>> GetPrimaryKeyInt5xDeletesAsync(GetPrimaryKeyModificationsRequest request)
        {
            // Like the rest of the family, this passes on whatever sequence the manager returns,
            // empty or not, without changing it.
            return await _pantheonDataManager.GetPrimaryKeyInt5xDeletesAsync(
                request.TableName,
                request.From,
                request.To);
        }
    }
}
