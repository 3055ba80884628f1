/*
 * Groups two tPA_SyncCycle values, LastSyncCycle and LastSuccessfulSyncCycle, with a sequence of
 * tPA_SyncTableConfiguration rows.
 */
using System.Collections.Generic;
namespace PantheonApi.Data.DbModels.Pantheon
{
public class tPA_SyncData
    {
        public tPA_SyncCycle LastSyncCycle { get; set; }
        public tPA_SyncCycle LastSuccessfulSyncCycle { get; set; }
        public IEnumerable<tPA_SyncTableConfiguration> TablesConfiguration { get; set; }
    }
}
