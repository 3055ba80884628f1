/*
 * Holds shared application kinds with fixed values and non-positive synchronization result codes,
 * where zero means no change. It also holds the column filter kinds.
 */
namespace PantheonApi.Common
{
    public enum ApplicationType
    {
        MOBILE_TO_PANTHEON_SYNC = 0,

        PANTHEON_TO_PANTHEON_SYNC = 1,

        SYNCHRONIZATION_API = 2,

        SAL_CLIENT = 3

    }

    public static class ResponseCodes
    {
        public const int NO_CHANGE = 0;
        public const int INSERT_FAILED = -1;
        public const int UPDATE_FAILED = -2;
        public const int SOURCE_READ_FAILED = -3;
        public const int DESTINATION_READ_FAILED = -4;
        public const int TRANSFER_FAILED = -5;
    }

    public enum ColumnFilterType
    {
        STRING,
        INT,
        DATETIME,
        /// <summary>
        /// These three are aliases, so each shares the value of the upper-case member above it.
        /// </summary>
        String = STRING,
        Number = INT,
        Date = DATETIME,
    }
}
