/*
 * Validates a tHE_SetPayMet_DestinationContract. It requires name, code, a timestamp and a nonzero
 * ReferredId, and collects every failure in the returned ValidationResponse.
 */
namespace PantheonApi.Contracts.DataContracts.RC;

using PantheonApi.Common;

public static class tHE_SetPayMet_DestinationContract_Validator
{
    public static ValidationResponse Validate(this tHE_SetPayMet_DestinationContract paymentMethod)
    {
        var response = new ValidationResponse();

        // name is required and may have at most 100 characters; a blank name skips the length
        // check and gives one message.
        if (string.IsNullOrWhiteSpace(paymentMethod.name))
        {
            response.AddError("name is not set.");
        }
        else if (paymentMethod.name.Length > 100)
        {
            response.AddError(string.Format("name length is {0}. Max length is 100.", paymentMethod.name.Length.ToString()));
        }

        if (string.IsNullOrWhiteSpace(paymentMethod.code))
        {
            response.AddError("code is not set.");
        }
        else if (paymentMethod.code.Length > 3)
        {
            response.AddError(string.Format("code length is {0}. Max length is 3.", paymentMethod.code.Length.ToString()));
        }

        // payment_method may be blank or null; when it is set, it must be a single character.
        if (!string.IsNullOrWhiteSpace(paymentMethod.payment_method) && paymentMethod.payment_method.Length > 1)
        {
            response.AddError(string.Format("payment_method length is {0}. Max length is 1.", paymentMethod.payment_method.Length.ToString()));
        }

        // system_version_uts only has to hold a value; the date itself is not checked.
        if (!paymentMethod.system_version_uts.HasValue)
        {
            response.AddError("system_version_uts is not set");
        }

        if (paymentMethod.ReferredId == 0)
        {
            response.AddError("ReferredId is not set");
        }

        return response;
    }


}
