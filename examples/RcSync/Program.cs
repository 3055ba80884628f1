// Does the RC sync host's part, which is not in this tree: for one RC master site (the argument), runs each RC processor
// (PantheonApi.Managers RC/Processors) once, in the order of SynchronizationConcepts, from the site's last sync to now, against the API at
// apiBaseAddress, and prints each concept and the count it returns. It writes no status tables of its own.
using System;
using System.Threading.Tasks;
using PantheonApi.Data.Repositories.RcRepositories;
using PantheonApi.Data.Repositories.RcRepositories.Master;
using PantheonApi.Managers.RC.Processors;
using PantheonApi.RaClientServices;
using static PantheonApi.Common.SynchronizationConcepts;

namespace RcSync
{
    internal static class Program
    {
        private const int _CODE_ID_MAP_BATCH_SIZE = 100;

        private static readonly RcMasterRepository _rcMasterRepository = new RcMasterRepository();
        private static readonly RcApiClient _apiClient = new RcApiClient();

        private static void Main(string[] args)
        {
            SyncSiteAsync(int.Parse(args[0])).Wait();
        }

        private static async Task SyncSiteAsync(int masterSiteId)
        {
            var site = await _rcMasterRepository.GetApiUserAsync(masterSiteId);
            // The processors encrypt the Pantheon connection string into the DataLink themselves (PantheonEncryptor).
            var pantheon = $"Data Source={site.pantheon_data_source};Initial Catalog={site.pantheon_initial_catalog};User ID={site.pantheon_db_user_id};Password={site.pantheon_db_password}";
            var rc = $"Data Source={site.rc_data_source};Initial Catalog={site.rc_initial_catalog};User ID={site.rc_db_user_id};Password={site.rc_db_password}";
            var localSiteId = (await new RcSiteRepository(rc).GetRcSiteByUid(site.site_uid)).site_id;
            var from = site.last_sync_ended ?? site.sync_starting_date.Value;
            var now = DateTime.Now;
            var mapping = new RcDataMappingRepository(rc, localSiteId, masterSiteId);

            Print(Subjects, await new SubjectProcessor(_rcMasterRepository, _apiClient, mapping, _CODE_ID_MAP_BATCH_SIZE).process(masterSiteId, localSiteId, from, now, site, pantheon, rc));
            Print(PaymentMethods, await new PaymentMethodProcessor(_rcMasterRepository, _apiClient, mapping, _CODE_ID_MAP_BATCH_SIZE).process(masterSiteId, localSiteId, from, now, site, pantheon, rc));
            Print(ItemTypes, await new ItemTypeProcessor(_rcMasterRepository, _apiClient, mapping, _CODE_ID_MAP_BATCH_SIZE).process(masterSiteId, localSiteId, from, now, site, pantheon, rc));
            Print(ItemCategories, await new ItemCategoryProcessor(_rcMasterRepository, _apiClient, mapping, _CODE_ID_MAP_BATCH_SIZE).process(masterSiteId, localSiteId, from, now, site, pantheon, rc));
            Print(MeasurementUnits, await new MeasureProcessor(_rcMasterRepository, _apiClient, mapping, _CODE_ID_MAP_BATCH_SIZE).process(masterSiteId, localSiteId, from, now, site, pantheon, rc));
            Print(Items, await new ItemProcessor(_rcMasterRepository, _apiClient, mapping, _CODE_ID_MAP_BATCH_SIZE).process(masterSiteId, localSiteId, from, now, site, pantheon, rc));
            Print(Stock, await new StockProcessor(_rcMasterRepository, _apiClient, mapping).process(masterSiteId, localSiteId, from, now, site, pantheon, rc));
            Print(Invoices, await new InvoiceProcessor(_rcMasterRepository, _apiClient).process(masterSiteId, localSiteId, from, now, site.sync_starting_date ?? from, site, pantheon, rc));
            Print(CashRegisters, await new CashRegisterProcessor(_rcMasterRepository, _apiClient).process(masterSiteId, localSiteId, from, now, site.sync_starting_date ?? from, site, pantheon, rc));
        }

        private static void Print(PantheonApi.Common.SynchronizationConcept concept, int count)
        {
            Console.WriteLine($"{concept.Name}: {count}");
        }
    }
}
