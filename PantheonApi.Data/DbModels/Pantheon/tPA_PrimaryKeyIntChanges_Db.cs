/*
 * Holds Id, anQId, TableName and old and new integer keys; Created is kept as a string, not a
 * DateTime.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_PrimaryKeyIntChanges_Db
    {
        public int Id { get; set; }
        public int anQId { get; set; }
        public string TableName { get; set; }
        public int OldKey { get; set; }
        public int NewKey { get; set; }
        public string Created { get; set; }
    }
}
