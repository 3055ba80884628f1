namespace PantheonApi.Data.DbModels.RC.Master
{
    public enum ErrorDataType
    {
        INVOICE,
        CASH_REGISTER,
        ITEM_CATEGORY,
        ITEM_TYPE,
        MEASUREMENT_UNIT,
        SUBJECT,
        TAX,
        PRODUCT,
        PAYMENT_METHOD,
        GENERAL_ERROR,
        SKIPPED_ITEM,
        UNMAPPED_DATA,
        DATA_MAPPING
    }
}
