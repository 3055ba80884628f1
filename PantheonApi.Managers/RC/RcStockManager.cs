/*
 * Reads, inserts and updates stock rows for one local site through RcStockRepository, which is
 * created anew on every call from the given connection string. Inserts copy the source rows into
 * fresh objects with a new uid, while updates send the caller's own objects after restamping them.
 */
using PantheonApi.Common;
using PantheonApi.Data.DbModels.RC;
using PantheonApi.Data.Repositories.RcRepositories;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Managers.RC
{
    public class RcStockManager
    {
        internal Task<IEnumerable<tRA_Stock>> GetStockByItemIdsAsync(string rcConnectionString, int localSiteId, List<int> itemIds)
        {
            return new RcStockRepository(rcConnectionString).GetStockByItemIdsAsync(localSiteId, itemIds);
        }

        internal Task<int> InsertStockAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_Stock> stockToInsert)
        {
            // Only product, warehouse, quantity and version_uts are copied from each input; uid
            // and site_id are set here, so any values the input holds for those are ignored.
            List<tRA_Stock> rcStockToInsert = new List<tRA_Stock>();
            foreach (tRA_Stock stockToInsertItem in stockToInsert)
            {
                tRA_Stock rcStockToInsertItem = new tRA_Stock();
                rcStockToInsertItem.warehouse_item_uid = DataUtils.GetNewUid(localSiteId);
                rcStockToInsertItem.site_id = localSiteId;
                rcStockToInsertItem.product_id = stockToInsertItem.product_id;
                rcStockToInsertItem.quantity = stockToInsertItem.quantity;
                rcStockToInsertItem.version_uts = stockToInsertItem.version_uts;
                rcStockToInsertItem.warehouse_id = stockToInsertItem.warehouse_id;

                rcStockToInsert.Add(rcStockToInsertItem);
            }

            return new RcStockRepository(rcConnectionString).InsertStockAsync(localSiteId, rcStockToInsert);
        }

        internal Task<int> UpdateStockAsync(string rcConnectionString, int localSiteId, DateTime currentTime, List<tRA_Stock> stockToUpdate)
        {
            RcStockRepository rcStockRepository = new RcStockRepository(rcConnectionString);

            // This changes the caller's objects: each version_uts is overwritten with the current
            // server time before the update is sent.
            foreach (tRA_Stock rcStockToUpdateItem in stockToUpdate)
            {
                rcStockToUpdateItem.version_uts = DateTime.Now;
            }

            return rcStockRepository.UpdateStockAsync(localSiteId, stockToUpdate);
        }
    }
}
