/*
 * Holds Id, anQId, TableName and one integer PrimaryKey; Created is a plain string.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_PrimaryKeyIntDeletes_Db
    {
        public int Id { get; set; }
        public int anQId { get; set; }
        public string TableName { get; set; }
        public int PrimaryKey { get; set; }
        public string Created { get; set; }
    }
}
