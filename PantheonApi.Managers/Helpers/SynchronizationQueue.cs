/*
 * Builds the ordered list of table synchronization steps from table configurations, filling the
 * queue entirely in the constructor. Configurations are walked in OrdinalCode order, and each
 * table with a primary key definition gets an Insert item, followed at once by a CustomColumns
 * item for its recursive reference columns if it has any. Cyclic reference columns get a
 * CustomColumns item that is held in a pending list until its referenced tables are queued, and is
 * then enqueued right after the table that completed it.
 * GenerateCustomTransferColumnSyncProcessItem builds each CustomColumns item from a copy of the
 * table's configuration.
 */
using PantheonApi.Contracts.DataContracts.Pantheon;
using PantheonApi.Managers.Pantheon;
using PantheonSync.Common.Enumerations;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PantheonApi.Managers.Helpers
{
    /// <summary>
    /// Callers read the steps with the normal Queue operations, and this class adds nothing after
    /// construction.
    /// </summary>
    public class SynchronizationQueue : Queue<SyncProcessItem>
    {
        public SynchronizationQueue(List<TableSyncConfiguration> tablesConfiguration)
        {
            // Pending cyclic reference items waiting for their referenced tables; an entry is
            // removed once it has been enqueued.
            var cycleReferences = new List<CyclicReferenceSyncPrequeueData>();
            // Holds the names of tables already given an Insert item and is used as a set; the
            // default string comparer is case-sensitive, so prerequisite names must match
            // TableName exactly.
            var queuedTables = new Dictionary<string, bool>();
            // OrderBy is stable, so configurations with equal OrdinalCode keep their input order,
            // and a prerequisite passes the check below only if it was processed earlier.
            foreach (var tableConfig in tablesConfiguration.OrderBy(c => c.OrdinalCode))
            {
                // Only enqueued tables are recorded, so a repeated name throws only if an earlier
                // occurrence had a primary key definition.
                if (queuedTables.ContainsKey(tableConfig.TableName))
                {
                    throw new ArgumentException($"Table {tableConfig.TableName} is already added to the queue. Loaded table configuration is invalid.");
                }

                if (!string.IsNullOrWhiteSpace(tableConfig.Prerequisites))
                {
                    // Splits on commas, drops blank parts and trims the rest, so " A, ,B " becomes
                    // ["A","B"].
                    var prerequisites = tableConfig
                        .Prerequisites
                        .Split(',')
                        .Where(prq => !string.IsNullOrWhiteSpace(prq))
                        .Select(prq => prq.Trim())
                        .ToList();

                    foreach (var prerequisite in prerequisites)
                    {
                        // A table skipped for lacking a primary key definition never enters
                        // queuedTables, so naming it as a prerequisite also throws.
                        if (!queuedTables.ContainsKey(prerequisite))
                        {
                            throw new ArgumentException($"Table {tableConfig.TableName} has not met all of its requisites: {prerequisite}! Loaded table configuration is invalid.");
                        }
                    }
                }

                // Tables without a primary key definition get no queue items and are not recorded
                // as queued.
                if (tableConfig.PrimaryKeyDefinition == null)
                {
                    continue;
                }

                Enqueue(new SyncProcessItem
                {
                    Action = SyncProcessAction.Insert,
                    TableName = tableConfig.TableName,
                    Configuration = tableConfig
                });
                queuedTables.Add(tableConfig.TableName, true);

                // stavljaj zavisne recenice u red
                if (tableConfig.RecursiveReferences.Any())
                {
                    // The recursive reference columns are transferred in a separate CustomColumns
                    // step placed directly after this table's Insert.
                    var transferColumnNames = tableConfig.RecursiveReferences.Select(rr => rr.ColumnName).AsEnumerable();
                    var syncProcessItem = GenerateCustomTransferColumnSyncProcessItem(tableConfig, transferColumnNames);
                    Enqueue(syncProcessItem);
                }

                // provjeri da li je table cycle reference item, i, ako je, stavi u red sve ostale pripadajuće tabele koje zavise o tom
                var cycleReferencesToBeDequeued = new List<CyclicReferenceSyncPrequeueData>();
                // The current table sets its flag in every pending cycle that lists it, and any
                // entry whose flags are now all true is enqueued directly after this table's
                // items.
                foreach (var cycle in cycleReferences)
                {
                    if (cycle.TablePrerequisites.ContainsKey(tableConfig.TableName))
                    {
                        cycle.TablePrerequisites[tableConfig.TableName] = true;

                        if (cycle.TablePrerequisites.All(kvp => kvp.Value))
                        {
                            Enqueue(cycle.SyncItem);
                            cycleReferencesToBeDequeued.Add(cycle);
                        }
                    }
                }

                // Removal waits until after the loop because a List cannot be changed while
                // foreach is enumerating it.
                if (cycleReferencesToBeDequeued.Any())
                {
                    foreach (var cycleReference in cycleReferencesToBeDequeued)
                    {
                        cycleReferences.Remove(cycleReference);
                    }

                    cycleReferencesToBeDequeued.Clear();
                }

                // provjeri da li ima cyclic reference sync itema acija za kreiranje istih, a koji čekaju da se tabele sinhronizuju, i dodaj ih
                if (tableConfig.CyclicReferences.Any())
                {
                    // The pending entry is added only after the check above, so its flags can be
                    // set only by tables processed later or by the self-name case after the loop.
                    // Example: B (ordinal 2) references C (ordinal 3) through column X; when C is
                    // queued, C's flag is set and, if no flag is still false, B's CustomColumns
                    // item for X follows C's Insert.
                    var prerequisites = tableConfig.CyclicReferences.Select(cr => cr.ReferencedTableName).AsEnumerable();
                    var transferColumnNames = tableConfig.CyclicReferences.Select(cr => cr.CyclicColumnName).AsEnumerable();
                    var syncProcessItem = GenerateCustomTransferColumnSyncProcessItem(tableConfig, transferColumnNames);

                    cycleReferences.Add(new CyclicReferenceSyncPrequeueData(prerequisites)
                    {
                        SyncItem = syncProcessItem
                    });
                }
            }

            // ovdje bi trebalo ostati samo cycle reference sync itema acije za kreiranje istih, a koji čekaju da se referišuće tabele sinhronizuju
            if (cycleReferences.Any())
            {
                // Each remaining entry gets one more pass that sets the flag of its own table if
                // that table is listed, and the entry is enqueued if this completes it; any other
                // unsatisfied entry is removed by the Clear below without ever being queued.
                foreach (var cycle in cycleReferences)
                {
                    if (cycle.TablePrerequisites.ContainsKey(cycle.SyncItem.TableName))
                    {
                        cycle.TablePrerequisites[cycle.SyncItem.TableName] = true;

                        if (cycle.TablePrerequisites.All(kvp => kvp.Value))
                        {
                            Enqueue(cycle.SyncItem);
                        }
                    }
                }

                cycleReferences.Clear();
            }
        }

        /// <summary>
        /// Copies the scalar settings of tableConfig but gives the copy empty CyclicReferences,
        /// LinkedTables and RecursiveReferences lists, and sets TransferColumns to the comma-joined
        /// names, so ["X","Y"] becomes "X,Y".
        /// </summary>
        private SyncProcessItem GenerateCustomTransferColumnSyncProcessItem(TableSyncConfiguration tableConfig, IEnumerable<string> transferColumnNames)
        {
            return new SyncProcessItem
            {
                Action = SyncProcessAction.CustomColumns,
                Configuration = new TableSyncConfiguration
                {
                    CyclicReferences = new List<CyclicReferenceData>(),
                    DeviceId = tableConfig.DeviceId,
                    IsSyncEnabled = tableConfig.IsSyncEnabled,
                    LinkedTables = new List<string>(),
                    OrdinalCode = tableConfig.OrdinalCode,
                    Prerequisites = tableConfig.Prerequisites,
                    PrimaryKeyChangeTableName = tableConfig.PrimaryKeyChangeTableName,
                    PrimaryKeyDefinition = tableConfig.PrimaryKeyDefinition,
                    PrimaryKeyDeleteTableName = tableConfig.PrimaryKeyDeleteTableName,
                    RecursiveReferences = new List<RecursiveReferenceData>(),
                    TableId = tableConfig.TableId,
                    TableName = tableConfig.TableName,
                    TransferColumns = string.Join(",", transferColumnNames)
                },
                TableName = tableConfig.TableName
            };
        }
    }

    /// <summary>
    /// One queued step: the action to run, its table, and the configuration to use, which for
    /// CustomColumns items is the copy built above.
    /// </summary>
    public class SyncProcessItem
    {
        public SyncProcessAction Action { get; set; }
        public string TableName { get; set; }
        public TableSyncConfiguration Configuration { get; set; }
    }
}
