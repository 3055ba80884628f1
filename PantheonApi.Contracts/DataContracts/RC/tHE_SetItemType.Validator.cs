/*
 * Validates a tHE_SetItemType_DestinationContract and adds one message per broken rule to the
 * returned ValidationResponse, without stopping at the first.
 */
namespace PantheonApi.Contracts.DataContracts.RC;

using PantheonApi.Common;

public static class tHE_SetItemType_DestinationContract_Validator
{
    public static ValidationResponse Validate(this tHE_SetItemType_DestinationContract itemType)
    {
        var response = new ValidationResponse();

        // acName is optional: null, empty and whitespace values pass, and only a value longer than
        // 100 characters fails.
        if (itemType.acName != null && itemType.acName.Length > 100)
        {
            response.AddError(string.Format("acName length is {0}. Max length is 100.", itemType.acName.Length.ToString()));
        }

        if (string.IsNullOrWhiteSpace(itemType.acSetOfItem))
        {
            response.AddError("acSetOfItem is not set.");
        }
        else if (itemType.acSetOfItem.Length > 3)
        {
            response.AddError(string.Format("acSetOfItem length is {0}. Max length is 3.", itemType.acSetOfItem.Length.ToString()));
        }

        // acType must be one non-blank character; for example, a value of length 2 fails the
        // length check.
        if (string.IsNullOrWhiteSpace(itemType.acType))
        {
            response.AddError("acType is not set.");
        }
        else if (itemType.acType.Length > 1)
        {
            response.AddError(string.Format("acType length is {0}. Max length is 1.", itemType.acType.Length.ToString()));
        }

        if (!itemType.system_version_uts.HasValue)
        {
            response.AddError("system_version_uts is not set");
        }

        // A ReferredId of 0 counts as not set.
        if (itemType.ReferredId == 0)
        {
            response.AddError("ReferredId is not set");
        }

        return response;
    }
}
