/*
 * Holds a three-part key of one string and two integer values, each beside a column-name string;
 * Created is a string rather than a DateTime.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
    public class tPA_PrimaryKeyStringIntIntDeletes
    {
        public int Id { get; set; }
        public int anQId { get; set; }
        public string TableName { get; set; }
        public string StringKey1 { get; set; }
        public string StringColumnName1 { get; set; }

        public int IntKey1 { get; set; }
        public string IntColumnName1 { get; set; }

        public int IntKey2 { get; set; }
        public string IntColumnName2 { get; set; }

        public string Created { get; set; }
    }
}
