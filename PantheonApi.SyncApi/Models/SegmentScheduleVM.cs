using PantheonApi.Contracts.DataContracts.ApiContracts;

namespace PantheonApi.SyncApi.Models
{
    public class SegmentScheduleVM : SegmentSchedule
    {
    }
}
