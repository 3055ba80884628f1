/*
 * Plain data class for one row with an Id, anQId, a table name and a key of three strings, each
 * paired with the name of its column, plus Created as text.
 */
using System;
namespace PantheonApi.Data.DbModels.Pantheon
{
public class tPA_PrimaryKeyStringStringStringDeletes
    {
        public int Id { get; set; }
        public int anQId { get; set; }
        public string TableName { get; set; }
        public string StringKey1 { get; set; }
        public string StringColumnName1 { get; set; }
        public string StringKey2 { get; set; }
        public string StringColumnName2 { get; set; }
        public string StringKey3 { get; set; }
        public string StringColumnName3 { get; set; }
        public String Created { get; set; }
    }
}
