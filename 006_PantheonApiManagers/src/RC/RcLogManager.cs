using PantheonApi.Data.Repositories.RcRepositories.Master;
using System;

namespace PantheonApi.Managers.RC
{
    public static class RcLogManager
    {
        public static async void InsertLog(int? masterSiteId, string exceptionStatus, string exceptionMessage, DateTime currentTime)
        {
            await new RcMasterRepository().InsertSyncErrorLog(masterSiteId, exceptionStatus, exceptionMessage, currentTime);
        }
    }
}
