/*
 * Six operations on Pantheon or RC data; only RC has a delete value.
 */
namespace PantheonApi.Managers.RC
{
    public enum ProcessingOperationType
    {
        INSERT_PANTHEON,
        UPDATE_PANTHEON,
        INSERT_RC,
        UPDATE_RC,
        DELETE_RC,
        UPDATE_PANTHEON_DATA_AND_RC_CODE
    }
}
