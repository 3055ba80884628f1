/*
 * Extension method that checks a tHE_SetItem_DestinationContract field by field and returns a
 * ValidationResponse with one message per failed rule. No check stops the others, so a single call
 * reports every problem found.
 */
namespace PantheonApi.Contracts.DataContracts.RC
{
    using System;
    using System.Linq;
    using PantheonApi.Common;

    public static class tHE_SetItem_DestinationContract_Validator
    {
        public static ValidationResponse Validate(this tHE_SetItem_DestinationContract item)
        {
            // is_active must be exactly T or F, and the comparison is case-sensitive, so a
            // lowercase t fails.
            string[] validValues = new[] { "T", "F" };

            var response = new ValidationResponse();

            // name is required; the length check runs only when a value exists, so a blank name
            // gives one message, not two.
            if (string.IsNullOrWhiteSpace(item.name))
            {
                response.AddError("name is not set.");
            }
            else if (item.name.Length > 80)
            {
                response.AddError(string.Format("name length is {0}. Max length is 80.", item.name.Length.ToString()));
            }

            if (string.IsNullOrWhiteSpace(item.code))
            {
                response.AddError("code is not set.");
            }
            else if (item.code.Length > 16)
            {
                response.AddError(string.Format("code length is {0}. Max length is 16.", item.code.Length.ToString()));
            }

            if (string.IsNullOrWhiteSpace(item.is_active))
            {
                response.AddError("is_active is not set.");
            }
            else if (!validValues.Contains(item.is_active))
            {
                response.AddError(string.Format("is_active has invalid value {0}. T and F are valid values.", item.is_active));
            }
            
            // acVatCode is optional: a blank or null value passes, and only a set value longer
            // than 2 characters fails.
            if (!string.IsNullOrWhiteSpace(item.acVatCode) && item.acVatCode.Length > 2)
            {
                response.AddError(string.Format("acVatCode length is {0}. Max length is 2.", item.acVatCode.Length.ToString()));
            }

            if (!item.system_version_uts.HasValue)
            {
                response.AddError("system_version_uts is not set");
            }

            // A ReferredId of 0 is treated as unset, so 0 is never accepted as a reference.
            if (item.ReferredId == 0)
            {
                response.AddError("ReferredId is not set");
            }

            return response;
        }
    }
}
