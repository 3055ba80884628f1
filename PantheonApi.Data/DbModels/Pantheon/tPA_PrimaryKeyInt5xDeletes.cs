/*
 * Plain data class for one row: an integer Id and anQId, a table name, and five slots that each
 * pair one integer key with its column name, with no old and new split.
 */
using System;
namespace PantheonApi.Data.DbModels.Pantheon
{
  public  class tPA_PrimaryKeyInt5xDeletes
    {
        public int Id { get; set; }
        public int anQId { get; set; }
        public string TableName { get; set; }
        public int IntKey1 { get; set; }
        public string ColumnName1 { get; set; }
        public int IntKey2 { get; set; }
        public string ColumnName2 { get; set; }
        public int IntKey3 { get; set; }
        public string ColumnName3 { get; set; }
        public int IntKey4 { get; set; }
        public string ColumnName4 { get; set; }
        public int IntKey5 { get; set; }
        public string ColumnName5 { get; set; }
        /// <summary>
        /// Created is typed as String, so any date it carries stays text in this class.
        /// </summary>
        public String Created { get; set; }
    }
}
