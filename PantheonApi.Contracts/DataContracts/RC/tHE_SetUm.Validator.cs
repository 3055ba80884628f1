/*
 * Validates a tHE_SetUm_DestinationContract and returns a ValidationResponse with one message for
 * each failed rule.
 */
namespace PantheonApi.Contracts.DataContracts.RC;

using PantheonApi.Common;

public static class tHE_SetUm_DestinationContract_Validator
{
    public static ValidationResponse Validate(this tHE_SetUm_DestinationContract measurementUnit)
    {
        var response = new ValidationResponse();

        // name is required and may have at most 40 characters; a whitespace-only name counts as
        // missing.
        if (string.IsNullOrWhiteSpace(measurementUnit.name))
        {
            response.AddError("name is not set.");
        }
        else if (measurementUnit.name.Length > 40)
        {
            response.AddError(string.Format("name length is {0}. Max length is 40.", measurementUnit.name.Length.ToString()));
        }

        // code is required and may have at most 3 characters; for example, a 4-character code
        // fails, and its length is reported.
        if (string.IsNullOrWhiteSpace(measurementUnit.code))
        {
            response.AddError("code is not set.");
        }
        else if (measurementUnit.code.Length > 3)
        {
            response.AddError(string.Format("code length is {0}. Max length is 3.", measurementUnit.code.Length.ToString()));
        }

        if (!measurementUnit.system_version_uts.HasValue)
        {
            response.AddError("system_version_uts is not set");
        }

        // A ReferredId of 0 is read as not set.
        if (measurementUnit.ReferredId == 0)
        {
            response.AddError("ReferredId is not set");
        }

        return response;
    }


}
