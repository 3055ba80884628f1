/*
 * Plain data class for one row: an integer Id and anQId, a table name, and five slots that each
 * pair an old and a new integer key with the name of its column.
 */
using System;
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_PrimaryKeyInt5xChanges
    {
        public int Id { get; set; }
        public int anQId { get; set; }
        public string TableName { get; set; }
        /// <summary>
        /// Key fields are non-nullable int, so an unset slot reads 0 and cannot be told apart from
        /// a real key of 0 by its value alone.
        /// </summary>
        public int OldIntKey1 { get; set; }
        public int NewIntKey1 { get; set; }
        public string ColumnName1 { get; set; }
        public int OldIntKey2 { get; set; }
        public int NewIntKey2 { get; set; }
        public string ColumnName2 { get; set; }
        public int OldIntKey3 { get; set; }
        public int NewIntKey3 { get; set; }
        public string ColumnName3 { get; set; }
        public int OldIntKey4 { get; set; }
        public int NewIntKey4 { get; set; }
        public string ColumnName4 { get; set; }
        public int OldIntKey5 { get; set; }
        public int NewIntKey5 { get; set; }
        public string ColumnName5 { get; set; }
        public String Created { get; set; }
    }
}
