/*
 * Records a sync error for a master site through RcMasterRepository, and catches any failure of
 * that write so it goes to Trace instead.
 */
using PantheonApi.Data.Repositories.RcRepositories.Master;
using System;
using System.Diagnostics;

namespace PantheonApi.Managers.RC
{
    public static class RcLogManager
    {
        /// <summary>
        /// Being async void, callers cannot await it: it returns at the first await and the write
        /// finishes later.
        /// </summary>
        public static async void InsertLog(int? masterSiteId, string exceptionStatus, string exceptionMessage, DateTime currentTime)
        {
            try
            {
                await new RcMasterRepository().InsertSyncErrorLog(masterSiteId, exceptionStatus, exceptionMessage, currentTime);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }
    }
}
