/*
 * Holds a two-part key of one string and one integer, each part as an old and a new value beside a
 * column-name string. The integer parts read 0 when never set.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_PrimaryKeyStringIntChanges
    {
        public int Id { get; set; }
        public int anQId { get; set; }
        public string TableName { get; set; }
        public string OldStringKey1 { get; set; }
        public string NewStringKey1 { get; set; }
        public string StringColumnName1 { get; set; }

        public int OldIntKey1 { get; set; }
        public int NewIntKey1 { get; set; }
        public string IntColumnName1 { get; set; }
        public string Created { get; set; }
    }
}
