namespace PantheonApi.SyncApi.Enumerations
{
    public enum UserRoles
    {
        Datalab,
        Telbevia,
        Administrator
    }
}
