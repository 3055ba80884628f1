/*
 * Maps tRA_SyncErrorLog, which records an exception message and data for an optional site.
 */
using Dapper.Contrib.Extensions;
using System;

namespace PantheonApi.Data.DbModels.RC.Master
{
    /// <summary>
    /// The name is written in square brackets, so it is passed through as a bracketed SQL
    /// identifier.
    /// </summary>
    [Table("[tRA_SyncErrorLog]")]
    public class tRA_SyncErrorLog
    {
        public int id { get; set; }
        public int? site_id { get; set; }
        public string exceptionMessage { get; set; }
        public string data { get; set; }
        public DateTime created { get; set; }
    }
}
