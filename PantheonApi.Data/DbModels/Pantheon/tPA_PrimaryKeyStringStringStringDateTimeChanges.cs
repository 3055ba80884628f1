/*
 * Plain data class for one row with a table name, three string key slots and one DateTime slot,
 * each giving an old value, a new value and its column name.
 */
using System;
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_PrimaryKeyStringStringStringDateTimeChanges
    {
        public int Id { get; set; }
        public int anQId { get; set; }
        public string TableName { get; set; }
        public string OldStringKey1 { get; set; }
        public string NewStringKey1 { get; set; }
        public string StringColumnName1 { get; set; }
        public string OldStringKey2 { get; set; }
        public string NewStringKey2 { get; set; }
        public string StringColumnName2 { get; set; }
        public string OldStringKey3 { get; set; }
        public string NewStringKey3 { get; set; }
        public string StringColumnName3 { get; set; }
        /// <summary>
        /// DateTime is a value type, so an unset old or new key reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime OldDateTimeKey1 { get; set; }
        public DateTime NewDateTimeKey1 { get; set; }
        public string DateTimeColumnName1 { get; set; }
        public String Created { get; set; }
    }
}
