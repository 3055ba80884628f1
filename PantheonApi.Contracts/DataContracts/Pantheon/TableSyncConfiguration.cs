/*
 * Describes how one table of a device is synchronized: enable flag, SyncDirection, last successful
 * transfer time, transfer columns, prerequisites, ordinal code, names of its key-change and
 * key-delete tables and procedures, order and date-compare columns, primary and alternative key
 * definitions, and linked, cyclic and recursive references. CyclicReferenceData names a column,
 * the table it refers to and a default foreign key value; RecursiveReferenceData has only a column
 * and a default.
 */
using PantheonSync.Common.Enumerations;
using System;
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class TableSyncConfiguration
    {
        public int DeviceId { get; set; }

        public int TableId { get; set; }

        public bool IsSyncEnabled { get; set; }

        public SyncDirection SyncDirection { get; set; }

        public DateTime LastSuccessfulTransferTime { get; set; }

        public bool DisableIntegrityTriggers { get; set; }

        public string TableName { get; set; }

        public string TransferColumns { get; set; }

        public string Prerequisites { get; set; }

        public string OrdinalCode { get; set; }

        public string PrimaryKeyChangeTableName { get; set; }

        public string PrimaryKeyDeleteTableName { get; set; }

        public string PrimaryKeyChangeProcedureName { get; set; }

        public string PrimaryKeyDeleteProcedureName { get; set; }

        public string OrderColumnName { get; set; }

        public string DateCompareColumnName { get; set; }

        public PrimaryKeyDefinitionData PrimaryKeyDefinition { get; set; }

        public PrimaryKeyDefinitionData AlternativePrimaryKeyDefinition { get; set; }

        /// <summary>
        /// None of these lists is created by this class, so each is null until assigned.
        /// </summary>
        public List<string> LinkedTables { get; set; }

        public List<CyclicReferenceData> CyclicReferences { get; set; }

        public List<RecursiveReferenceData> RecursiveReferences { get; set; }

        /// <summary>
        /// Returns only TableName, so logs and debugger views show the table; a null TableName
        /// yields null.
        /// </summary>
        public override string ToString()
        {
            return TableName;
        }
    }

    public class CyclicReferenceData
    {
        public string CyclicColumnName { get; set; }

        public string ReferencedTableName { get; set; }

        /// <summary>
        /// Kept as a string whatever the column's own type.
        /// </summary>
        public string DefaultForeignKeyValue { get; set; }
    }

    public class RecursiveReferenceData
    {
        public string ColumnName { get; set; }

        public string DefaultForeignKeyValue { get; set; }
    }
}
