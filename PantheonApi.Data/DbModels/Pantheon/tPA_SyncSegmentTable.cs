/*
 * Plain data class tying a table, given by anTableId and name, to an anScheduleId.
 */
namespace PantheonApi.Data.DbModels.Pantheon
{
  public class tPA_SyncSegmentTable
    {
        public int anQId { get; set; }
        public int anTableId { get; set; }
        public int anScheduleId { get; set; }
        public string acTableName { get; set; }
    }
}
