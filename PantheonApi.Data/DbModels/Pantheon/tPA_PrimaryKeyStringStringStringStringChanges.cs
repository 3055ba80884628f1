/*
 * Plain data class for one row with an Id, anQId, a table name and five string key slots, each
 * holding an old value, a new value and the column name, plus Created as text.
 */
using System;
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_PrimaryKeyStringStringStringStringChanges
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
        public string OldStringKey4 { get; set; }
        public string NewStringKey4 { get; set; }
        public string StringColumnName4 { get; set; }
        /// <summary>
        /// The fifth slot is the last, so a key with more than five string parts has no place in
        /// this class.
        /// </summary>
        public string OldStringKey5 { get; set; }
        public string NewStringKey5 { get; set; }
        public string StringColumnName5 { get; set; }
        public String Created { get; set; }
    }
}
