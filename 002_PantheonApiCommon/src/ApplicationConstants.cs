namespace PantheonApi.Common
{
    public enum ApplicationType
    {
        MOBILE_TO_PANTHEON_SYNC = 0,

        PANTHEON_TO_PANTHEON_SYNC = 1,

        SYNCHRONIZATION_API = 2

    }

    public enum ResponseCodesEnum
    {
        NO_CHANGE = 0,
        INSERT_FAILED = -1,
        UPDATE_FAILED = -2,
        SOURCE_READ_FAILED = -3,
        DESTINATION_READ_FAILED = -4,
        TRANSFER_FAILED = -5,
    }

    public enum ColumnFilterType
    {
        STRING,
        INT,
        DATETIME,
        String = STRING,
        Number = INT,
        Date = DATETIME,
    }
}
