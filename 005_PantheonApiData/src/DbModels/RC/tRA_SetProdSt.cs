using Dapper.Contrib.Extensions;

namespace PantheonApi.Data.DbModels.RC
{
    [Table("tRA_SetProdSt")]
    public class tRA_SetProdSt { }
}
