/*
 * Validates a tHE_SetSubj_DestinationContract. acName, code and countryISOCode are required, and
 * several other fields are optional but limited in length or value. Each failure adds its own
 * message to the returned ValidationResponse. The country check runs last, after the timestamp and
 * ReferredId checks.
 */
namespace PantheonApi.Contracts.DataContracts.RC;

using System;
using System.Linq;
using PantheonApi.Common;

public static class tHE_SetSubj_DestinationContract_Validator
{
    public static ValidationResponse Validate(this tHE_SetSubj_DestinationContract subject)
    {
        var response = new ValidationResponse();

        // acName is required and capped at 255 characters; for example, a 256-character name
        // fails, and its length appears in the message.
        if (string.IsNullOrWhiteSpace(subject.acName))
        {
            response.AddError("acName is not set.");
        }
        else if (subject.acName.Length > 255)
        {
            response.AddError(string.Format("acName length is {0}. Max length is 255.", subject.acName.Length.ToString()));
        }

        if (string.IsNullOrWhiteSpace(subject.code))
        {
            response.AddError("code is not set.");
        }
        else if (subject.code.Length > 30)
        {
            response.AddError(string.Format("code length is {0}. Max length is 30.", subject.code.Length.ToString()));
        }

        // oib, street and is_vat are optional; each one's length is checked only when it holds
        // non-whitespace text.
        if (!string.IsNullOrWhiteSpace(subject.oib) && subject.oib.Length > 20)
        {
            response.AddError(string.Format("oib length is {0}. Max lenght is 20.", subject.oib.Length.ToString()));
        }
        if (!string.IsNullOrWhiteSpace(subject.street) && subject.street.Length > 60)
        {
            response.AddError(string.Format("street length is {0}. Max lenght is 60.", subject.street.Length.ToString()));
        }

        if (!string.IsNullOrWhiteSpace(subject.is_vat) && subject.is_vat.Length > 1)
        {
            response.AddError(string.Format("is_vat length is {0}. Max lenght is 1.", subject.is_vat.Length.ToString()));
        }

        // is_active and the four flags acBuyer, acSupplier, acWarehouse and acDept all use this
        // one list. The comparison is case-sensitive, so a lowercase y fails.
        string[] validValues = new string[] { "Y", "N" };
        // A blank or null flag is accepted; only a set value other than Y or N is rejected.
        if (!string.IsNullOrWhiteSpace(subject.is_active) && !validValues.Contains(subject.is_active))
        {
            response.AddError(string.Format("is_active is invalid. Valid values are T/F.", subject.is_active.Length.ToString()));
        }

        if (!string.IsNullOrWhiteSpace(subject.acBuyer) && !validValues.Contains(subject.acBuyer))
        {
            response.AddError(string.Format("acBuyer is invalid. Valid values are T/F.", subject.acBuyer.Length.ToString()));
        }

        if (!string.IsNullOrWhiteSpace(subject.acSupplier) && !validValues.Contains(subject.acSupplier))
        {
            response.AddError(string.Format("acSupplier is invalid. Valid values are T/F.", subject.acSupplier.Length.ToString()));
        }

        if (!string.IsNullOrWhiteSpace(subject.acWarehouse) && !validValues.Contains(subject.acWarehouse))
        {
            response.AddError(string.Format("acWarehouse is invalid. Valid values are T/F.", subject.acWarehouse.Length.ToString()));
        }

        if (!string.IsNullOrWhiteSpace(subject.acDept) && !validValues.Contains(subject.acDept))
        {
            response.AddError(string.Format("acDept is invalid. Valid values are T/F.", subject.acDept.Length.ToString()));
        }

        if (!subject.system_version_uts.HasValue)
        {
            response.AddError("system_version_uts is not set");
        }

        // A ReferredId of 0 counts as not set.
        if (subject.ReferredId == 0)
        {
            response.AddError("ReferredId is not set");
        }

        if (string.IsNullOrWhiteSpace(subject.countryISOCode))
        {
            response.AddError("country is not set.");
        }
        else if (subject.countryISOCode.Length<2 || subject.countryISOCode.Length>3)
        {
            // This is reached for a non-blank country code shorter than 2 or longer than 3
            // characters; for example, a 4-character code fails here.
            response.AddError(string.Format("country ISO code length is {0}. Length must be 2 or 3.", subject.countryISOCode.Length.ToString()));
        }

        return response;
    }


}
