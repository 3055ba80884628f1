namespace PantheonSync.Common.Enumerations
{
    // Primary key shapes of the Pantheon tables; callers use several spellings of one shape, so those share a value.
    public enum PrimaryKeyType
    {
        Regular,
        Composite3001,
        Int,
        Char,
        CharChar,
        CharInt,
        CharCharChar,
        CharCharInt,
        CharIntInt,
        CharCharDateTime,
        CharIntDateTime,
        CharCharCharChar,
        CharCharCharDateTime,
        CharCharCharIntDateTime,
        CharCharCharIntInt,
        IntIntIntIntInt,
        Int5x = IntIntIntIntInt,
        Char_Int_Int = CharIntInt,
        StringString = CharChar,
        StringIntDateTime = CharIntDateTime,
        StringStringStringDateTime = CharCharCharDateTime,
        String_String_String_String = CharCharCharChar,
        String_String_String_Int_DateTime = CharCharCharIntDateTime,
    }

    public enum SyncDirection
    {
        Bidirectional,
        Both = Bidirectional,
        LocalToCentral,
        Push = LocalToCentral,
        CentralToLocal,
        LocalToCentralOnly,
        CentralToLocalOnly,
    }

    public enum ReferenceType
    {
        ParentReference,
        ChildReference,
    }

    public enum SyncCycleStatusEnum
    {
        Started,
        Finished,
        Failed,
    }

    public enum TransferDirection
    {
        SourceToDestination,
        SOURCE_TO_DESTINATION = SourceToDestination,
        DestinationToSource,
    }

    public enum TransferLogType
    {
        Warning,
        DATA_LOSS_WARNING = Warning,
        PrimaryKey,
        PRIMARY_KEY_CHANGE_WARNING = PrimaryKey,
        DeleteAndSwitchWarning,
        DELETE_AND_SWITCH_WARNING = DeleteAndSwitchWarning,
        SwitchWarning,
    }

    public enum PantheonDatabaseConnectivityError
    {
        Success,
        UserValidDataError,
    }
}
