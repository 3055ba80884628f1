/*
 * Copies Pantheon stock quantities into RC stock records, page by page, and returns how many
 * records were written or one of the ResponseCodes values. Each page is read through the API
 * client, and its item idents and warehouse codes are resolved to Pantheon ids and then, through
 * the data-mapping tables, to RC ids. Stocks whose item has no RC mapping are dropped. Existing RC
 * stock for the mapped items is indexed by item and warehouse to choose between update and insert,
 * and both writes finish before the next page is fetched. process is the public entry and only
 * forwards to the private sync method.
 */
using Encryption;
using PantheonApi.Common;
using PantheonApi.Contracts.DataContracts.RC;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.DbModels.RC.Master;
using PantheonApi.Data.Repositories.RcRepositories;
using PantheonApi.Data.Repositories.RcRepositories.Master;
using PantheonApi.RaClientServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PantheonApi.Managers.RC.Processors
{
    public class StockProcessor
    {
        public StockProcessor(RcMasterRepository rcMasterRepository, RcApiClient apiClient, RcDataMappingRepository rcDataMappingManager)
        {
            _rcMasterRepository = rcMasterRepository;
            this.apiClient = apiClient;
            this.rcDataMappingManager = rcDataMappingManager;
        }

        private RcMasterRepository _rcMasterRepository;
        private RcApiClient apiClient;
        private RcDataMappingRepository rcDataMappingManager;

        public async Task<int> process(int masterSiteId, int localSiteId, DateTime lastSynchronizationTime, DateTime currentTime, vRA_LastSyncStatus lastSyncStatus, string pantheonConnectionString, string rcConnectionString)
        {
            return await _syncStockToRcAsync(masterSiteId, localSiteId, lastSynchronizationTime, currentTime, lastSyncStatus, pantheonConnectionString, rcConnectionString);
        }

        /// <summary>
        /// Page size for GetStock; each loop pass handles at most this many Pantheon stock rows.
        /// </summary>
        private static readonly int STOCK_TRANSFER_BATCH_SIZE = 10;
        private async Task<int> _syncStockToRcAsync(int masterSiteId, int localSiteId, DateTime lastSynchronizationTime, DateTime currentTime, vRA_LastSyncStatus lastSyncStatus, string pantheonConnectionString, string rcConnectionString)
        {
            // The connection string is encrypted once, and that encrypted form is what every API
            // client call receives.
            var pantheonEncryptor = PantheonEncryptor.GenerateEncryptor();
            var encryptedPantheonConnectionString = pantheonEncryptor.Encrypt(pantheonConnectionString);

            var rcItemManager = new RcItemManager();
            var rcStockManager = new RcStockManager();

            var totalNumberOfAffectedStock = 0;
            int stockSkip = 0;
            int stockTake = STOCK_TRANSFER_BATCH_SIZE;

            // Loops until GetStock returns an empty page; a failed read or write returns a
            // response code at once, so batches already written stay written.
            while (true)
            {
                var pantheonStocks =
                    (await apiClient.GetStock(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, lastSynchronizationTime, currentTime, stockSkip, stockTake))
                    .ToList();
                if (pantheonStocks == null)
                    return ResponseCodes.SOURCE_READ_FAILED;

                if (!pantheonStocks.Any())
                    break;

                // The offset advances by every row fetched, including rows dropped below, so
                // paging stays aligned with the source: pages of 10, 10 and 4 move the skip to 10,
                // 20 and 24, and the call at 24 returns nothing and ends the loop.
                stockSkip += pantheonStocks.Count();

                // The lambda writes the trimmed ident back onto each stock as it collects it, so
                // later map lookups by ident match the trimmed value; ToList makes this run now.
                var pantheonStocksIdents = pantheonStocks.Select(ps => ps.tHE_Stock_acIdent = ps.tHE_Stock_acIdent.TrimEnd()).ToList();
                var paItemsCodeToIdMap = (await apiClient.GetItemsMapByCodes(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, pantheonStocksIdents))
                    .ToDictionary(i => i.Code, i => i.Id);

                // Pantheon item ids found by code are translated to RC local ids through the
                // tRA_SetItem mapping; an item with no mapping row is simply absent from this
                // dictionary.
                var itemsPaIdToRcIdMap =
                    (await rcDataMappingManager.GetDataMappingForTable("tRA_SetItem", null,
                    paItemsCodeToIdMap.Values.ToArray()))
                    .ToDictionary(map => map.pantheon_id, map => map.local_id);

                var pantheonWarehouses = pantheonStocks.Select(s => s.tHE_Stock_acWarehouse).Distinct().ToList();

                var paSubjectsCodeToIdMap = (await apiClient.GetSubjectsMapByCodes(encryptedPantheonConnectionString, masterSiteId, lastSyncStatus.build, lastSyncStatus.revision, pantheonWarehouses))
                    .ToDictionary(i => i.Code, i => i.Id);

                var subjectsPaIdToRcIdMap =
                    (await rcDataMappingManager.GetDataMappingForTable("tRA_SetSubj", null,
                    paSubjectsCodeToIdMap.Values.ToArray()))
                    .ToDictionary(map => map.pantheon_id, map => map.local_id);
                
                // The default warehouse is fetched on each batch and receives any stock whose
                // warehouse cannot be resolved to an RC subject.
                var rcSubjectManager = new RcSubjectManager();
                var defaultWarehouse = await rcSubjectManager.GetDefaultWarehouseAsync(rcConnectionString, localSiteId);

                //ignore stocks that does not have a matching item
                var pantheonStocksToCheck = new Queue<tRA_Stock_DestinationContract>(pantheonStocks);
                // Walking a queue copy lets stocks be removed from pantheonStocks inside the loop
                // without breaking enumeration. A stock is dropped when its ident has no Pantheon
                // item or that item has no RC mapping, and an unknown warehouse code is cleared to
                // null so the stock falls back to the default warehouse.
                while (pantheonStocksToCheck.Any())
                {
                    var pantheonStock = pantheonStocksToCheck.Dequeue();
                    if (paItemsCodeToIdMap.ContainsKey(pantheonStock.tHE_Stock_acIdent))
                    {
                        if (!itemsPaIdToRcIdMap.ContainsKey(paItemsCodeToIdMap[pantheonStock.tHE_Stock_acIdent]))
                        {
                            pantheonStocks.Remove(pantheonStock);
                            continue;
                        }

                        if (!string.IsNullOrWhiteSpace(pantheonStock.tHE_Stock_acWarehouse))
                        {
                            if (!paSubjectsCodeToIdMap.ContainsKey(pantheonStock.tHE_Stock_acWarehouse))
                            {
                                pantheonStock.tHE_Stock_acWarehouse = null;
                            }
                        }
                    }
                    else
                        pantheonStocks.Remove(pantheonStock);
                }

                // Existing RC stock is loaded for every mapped item of the batch, not only for the
                // stocks that survived the filter.
                var rcItemIds = itemsPaIdToRcIdMap.Values.ToList();
                var stockData = await rcStockManager.GetStockByItemIdsAsync(rcConnectionString, localSiteId, rcItemIds);
                if (stockData == null)
                    return ResponseCodes.SOURCE_READ_FAILED;

                // Indexes RC stock by product id, then by warehouse id; if RC returns two rows for
                // the same pair, the first one is kept.
                var stockPerItemPerWarehouse = new Dictionary<int, Dictionary<int, tRA_Stock>>();
                foreach (var stock in stockData)
                {
                    if (!stockPerItemPerWarehouse.ContainsKey(stock.product_id))
                        stockPerItemPerWarehouse.Add(stock.product_id, new Dictionary<int, tRA_Stock>());

                    if (!stockPerItemPerWarehouse[stock.product_id].ContainsKey(stock.warehouse_id))
                        stockPerItemPerWarehouse[stock.product_id].Add(stock.warehouse_id, stock);
                }

                //determine which records are created as new and which are going to be updated
                var stockToInsert = new List<tRA_Stock>();
                var stockToUpdate = new List<tRA_Stock>();
                foreach (var pantheonStock in pantheonStocks)
                {
                    if (!paItemsCodeToIdMap.ContainsKey(pantheonStock.tHE_Stock_acIdent))
                        throw new Exception("Ident not found on RC side: " + pantheonStock.tHE_Stock_acIdent);

                    var paItemId = paItemsCodeToIdMap[pantheonStock.tHE_Stock_acIdent];

                    // Indexing without a check relies on the filter above having removed every
                    // stock whose item lacks an RC mapping.
                    var rcItemId = itemsPaIdToRcIdMap[paItemId];

                    var pantheonStockWarehouseCode = pantheonStock.tHE_Stock_acWarehouse == null ? null : pantheonStock.tHE_Stock_acWarehouse;
                    // Starts from the default warehouse and switches to the mapped RC warehouse
                    // only when both the code-to-Pantheon-id lookup and the tRA_SetSubj mapping
                    // lookup succeed.
                    var rcWarehouseId = defaultWarehouse.partner_id;
                    if (!string.IsNullOrWhiteSpace(pantheonStockWarehouseCode) && paSubjectsCodeToIdMap.ContainsKey(pantheonStockWarehouseCode))
                    {
                        var pantheonWarehouseId = paSubjectsCodeToIdMap[pantheonStockWarehouseCode];
                        if (subjectsPaIdToRcIdMap.ContainsKey(pantheonWarehouseId))
                            rcWarehouseId = subjectsPaIdToRcIdMap[pantheonWarehouseId];
                    }

                    // A matching entry is either a row read from RC or one queued for insert
                    // earlier in this batch; in both cases its fields are overwritten with the
                    // Pantheon values, and a missing version_uts falls back to currentTime.
                    if (stockPerItemPerWarehouse.ContainsKey(rcItemId) &&
                        stockPerItemPerWarehouse[rcItemId].ContainsKey(rcWarehouseId))
                    {
                        var rcStock = stockPerItemPerWarehouse[rcItemId][rcWarehouseId];
                        rcStock.quantity = pantheonStock.quantity;
                        rcStock.version_uts = pantheonStock.version_uts ?? currentTime;
                        rcStock.warehouse_id = rcWarehouseId;
                        rcStock.product_id = rcItemId;
                        if (rcStock.warehouse_item_id != 0) // read from RC; a stock added in this batch is inserted with its last quantity
                            stockToUpdate.Add(rcStock);
                    }
                    else
                    {
                        var rcStock = new tRA_Stock
                        {
                            product_id = rcItemId,
                            quantity = pantheonStock.quantity,
                            site_id = localSiteId,
                            version_uts = pantheonStock.version_uts ?? currentTime,
                            warehouse_id = rcWarehouseId,
                        };

                        stockToInsert.Add(rcStock);
                        // Registering the new record in the index means a later stock in the same
                        // batch with the same item and warehouse updates this pending object
                        // instead of queuing a second insert.
                        if (!stockPerItemPerWarehouse.ContainsKey(rcItemId))
                            stockPerItemPerWarehouse.Add(rcItemId, new Dictionary<int, tRA_Stock>());
                        stockPerItemPerWarehouse[rcItemId][rcWarehouseId] = rcStock;
                    }
                }

                // Inserts run before updates; a negative count from either write aborts with its
                // response code, and otherwise the count is added to the running total.
                if (stockToInsert.Any())
                {
                    var result = await rcStockManager.InsertStockAsync(rcConnectionString, localSiteId, currentTime, stockToInsert);
                    if (result < 0)
                        return ResponseCodes.INSERT_FAILED;
                    totalNumberOfAffectedStock += result;
                }

                if (stockToUpdate.Any())
                {
                    var result = await rcStockManager.UpdateStockAsync(rcConnectionString, localSiteId, currentTime, stockToUpdate);
                    if (result < 0)
                        return ResponseCodes.UPDATE_FAILED;
                    totalNumberOfAffectedStock += result;
                }
            }

            // A run that wrote nothing reports NO_CHANGE rather than zero.
            if (totalNumberOfAffectedStock == 0)
                return ResponseCodes.NO_CHANGE;
            return totalNumberOfAffectedStock;
        }
    }
}
