namespace PantheonApi.SyncApi.Enumerations
{
    public enum ScheduleType
    {
        Hourly,
        Daily,
        Manual
    }
}
