/*
 * Counts inserts, updates, deletes and key updates on the source and destination sides of one
 * transfer, plus warnings grouped by a string key. Merge combines the results of the two
 * directions into a new object and leaves the dictionaries and lists of both inputs unchanged.
 */
using PantheonApi.Contracts.DataContracts.Pantheon;
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts
{
    public class TransferResult
    {
        public TransferResult()
        {
            // Warnings start empty so Merge can enumerate them without a null check; the counters
            // start at zero.
            TransferWarnings = new Dictionary<string, List<SyncTransferLogData>>();
        }
        public int NumberOfSourceRowInserts { get; set; }
        public int NumberOfSourceRowUpdates { get; set; }
        public int NumberOfSourceRowDeletes { get; set; }
        public int NumberOfSourceRowPkUpdates { get; set; }
        public int NumberOfDestinationRowInserts { get; set; }
        public int NumberOfDestinationRowUpdates { get; set; }
        public int NumberOfDestinationRowDeletes { get; set; }
        public int NumberOfDestinationRowPkUpdates { get; set; }
        public Dictionary<string, List<SyncTransferLogData>> TransferWarnings { get; set; }

        public static TransferResult Merge(TransferResult localToCentralTransferResult,TransferResult centralToLocalTransferResult)
        {
            Dictionary<string, List<SyncTransferLogData>> mergedWarnings = new Dictionary<string, List<SyncTransferLogData>>();
            // Each key from the first result gets a fresh list, so appending the second result's
            // warnings never modifies the input lists; the warning objects themselves are shared,
            // not copied.
            foreach ( var warningType in localToCentralTransferResult.TransferWarnings)
            {
                mergedWarnings.Add(warningType.Key, new List<SyncTransferLogData>());
                mergedWarnings[warningType.Key].AddRange(warningType.Value);
            }

            foreach (var warningType in centralToLocalTransferResult.TransferWarnings)
            {
                // A key present in both results ends with the first result's warnings followed by
                // the second's; for example, 2 and 3 entries under one key give 5.
                if (!mergedWarnings.ContainsKey(warningType.Key))
                {
                    mergedWarnings.Add(warningType.Key, new List<SyncTransferLogData>());
                }
                mergedWarnings[warningType.Key].AddRange(warningType.Value);
            }
            // Every counter is the sum of the two inputs; for example, 4 source inserts
            // local-to-central and 6 central-to-local give 10.
            return new TransferResult
            {
                NumberOfDestinationRowDeletes = localToCentralTransferResult.NumberOfDestinationRowDeletes + centralToLocalTransferResult.NumberOfDestinationRowDeletes,
                NumberOfDestinationRowInserts = localToCentralTransferResult.NumberOfDestinationRowInserts + centralToLocalTransferResult.NumberOfDestinationRowInserts,
                NumberOfDestinationRowPkUpdates = localToCentralTransferResult.NumberOfDestinationRowPkUpdates + centralToLocalTransferResult.NumberOfDestinationRowPkUpdates,
                NumberOfDestinationRowUpdates = localToCentralTransferResult.NumberOfDestinationRowUpdates + centralToLocalTransferResult.NumberOfDestinationRowUpdates,
                NumberOfSourceRowDeletes = localToCentralTransferResult.NumberOfSourceRowDeletes + centralToLocalTransferResult.NumberOfSourceRowDeletes,
                NumberOfSourceRowInserts = localToCentralTransferResult.NumberOfSourceRowInserts + centralToLocalTransferResult.NumberOfSourceRowInserts,
                NumberOfSourceRowPkUpdates = localToCentralTransferResult.NumberOfSourceRowPkUpdates + centralToLocalTransferResult.NumberOfSourceRowPkUpdates,
                NumberOfSourceRowUpdates = localToCentralTransferResult.NumberOfSourceRowUpdates+centralToLocalTransferResult.NumberOfSourceRowUpdates,
                TransferWarnings= mergedWarnings
            };
        }

    }
}
