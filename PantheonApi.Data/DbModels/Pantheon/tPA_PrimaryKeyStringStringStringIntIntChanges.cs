/*
 * Plain data class for one row with a table name and five key slots, three string and two int,
 * each giving an old value, a new value and the column name.
 */
using System;
namespace PantheonApi.Data.DbModels.Pantheon
{
    public  class tPA_PrimaryKeyStringStringStringIntIntChanges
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
        /// Int slots cannot be null, so a slot left unset reads 0 for both old and new values and
        /// looks like an unchanged key of 0.
        /// </summary>
        public int OldIntKey1 { get; set; }
        public int NewIntKey1 { get; set; }
        public string IntColumnName1 { get; set; }
        public int OldIntKey2 { get; set; }
        public int NewIntKey2 { get; set; }
        public string IntColumnName2 { get; set; }
        public String Created { get; set; }
    }
}
