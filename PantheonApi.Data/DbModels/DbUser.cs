using PantheonApi.Data.DbModels.Pantheon;

namespace PantheonApi.Data.DbModels
{
    // The API user row of tPA_SyncUsers, under the name its callers use.
    public class DbUser : tPA_SyncUsers { }
}
