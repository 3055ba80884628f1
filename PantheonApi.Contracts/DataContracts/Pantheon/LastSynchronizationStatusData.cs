/*
 * Reports the start and end of the last successful synchronization cycle, a status string and the
 * per-table configurations, on top of the BaseManagerResponse fields.
 */
using System;
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class LastSynchronizationStatusData: BaseManagerResponse
    {
        public DateTimeOffset EndOfLastSuccessfulSynchronizationCycle { get; set; }

        public DateTimeOffset StartOfLastSuccessfulSynchronizationCycle { get; set; }

        public string LastSynchronizationStatus { get; set; }

        public IEnumerable<TableSyncConfiguration> TablesConfiguration { get; set; }
    }
}
