/*
 * Same shape as the integer-key change record, but OldKey and NewKey are strings; Created is also
 * a string.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_PrimaryKeyStringChanges_Db
    {
        public int Id { get; set; }
        public int anQId { get; set; }
        public string TableName { get; set; }
        public string OldKey { get; set; }
        public string NewKey { get; set; }
        public string Created { get; set; }
    }
}
