/*
 * Plain data class combining per-device table settings, the same string table settings as
 * tPA_SyncTable, and further column, order and procedure settings. It has properties only and no
 * logic.
 */
using System;
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_SyncTableConfiguration
    {
        public int anDeviceId { get; set; }
        public int anTableId { get; set; }
        public bool abIsSyncEnabled { get; set; }
        public String acTransferDirection { get; set; }
        /// <summary>
        /// adLastSuccessfulTransferTime is a non-nullable DateTime, so a row with no time set reads
        /// DateTime.MinValue.
        /// </summary>
        public DateTime adLastSuccessfulTransferTime { get; set; }
        public String acTableName { get; set; }
        public String acPrerequisites { get; set; }
        public String acPrimaryKey { get; set; }
        public String acPrimaryKeyUpdateTable { get; set; }
        public String acPrimaryKeyDeleteTable { get; set; }
        public String acLinkTables { get; set; }
        public String acTransferColumns { get; set; }
        public String acCyclicColumnUpdateConfiguration { get; set; }
        public String acRecursiveColumnUpdateConfiguration { get; set; }
        /// <summary>
        /// acIsDeviceSpecific holds a Boolean, so it reads false when unset.
        /// </summary>
        public Boolean acIsDeviceSpecific { get; set; }
        public String acDeviceColumn { get; set; }
        public String acSyncTableOrderCode { get; set; }
        public String acAlternativePrimaryKey { get; set; }
        public String acPrimaryKeyUpdateProcedureName { get; set; }
        public String acPrimaryKeyDeleteProcedureName { get; set; }
        public String acTimeColumnName { get; set; }
        public String acOrderColumnName { get; set; }
        /// <summary>
        /// abDisableIntegrityTriggers is nullable, so null is a third state besides true and false.
        /// </summary>
        public Boolean? abDisableIntegrityTriggers { get; set; }
    }
}
