/*
 * Defines eight named sync actions as one enum.
 */
namespace PantheonApi.Managers.Pantheon
{
    /// <summary>
    /// Members take implicit values 0 to 7 by position, so reordering them changes their values.
    /// </summary>
    public enum SyncProcessAction
    {
        REGULAR_TRANSFER,
        CYCLIC_REF_TRANSFER,
        RECURSIVE_REF_TRANSFER,
        Insert,
        CustomColumns,
        SyncChanges,
        UpdateReferencesFromChildToParent,
        UpdateReferencesFromParentToChild
    }
}
