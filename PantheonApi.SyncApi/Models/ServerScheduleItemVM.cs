using PantheonApi.Data.DbModels.Pantheon;
using PantheonApi.SyncApi.Enumerations;

namespace PantheonApi.SyncApi.Models
{
    public class ServerScheduleItemVM : tPA_SyncServerSchedule
    {
        public ScheduleType ScheduleType { get; set; }
    }
}
