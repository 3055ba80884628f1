namespace PantheonApi.Contracts.DataContracts.RC
{
    using System;
    using System.Linq;
    using PantheonApi.Common;

    public static class tHE_SetItem_DestinationContract_Validator
    {
        public static ValidationResponse Validate(this tHE_SetItem_DestinationContract category)
        {
            string[] validValues = new[] { "T", "F" };

            var response = new ValidationResponse();

            if (string.IsNullOrWhiteSpace(category.name))
            {
                response.AddError("name is not set.");
            }
            else if (category.name.Length > 80)
            {
                response.AddError(string.Format("name length is {0}. Max length is 80.", category.name.Length.ToString()));
            }

            if (string.IsNullOrWhiteSpace(category.code))
            {
                response.AddError("code is not set.");
            }
            else if (category.code.Length > 16)
            {
                response.AddError(string.Format("code length is {0}. Max length is 16.", category.code.Length.ToString()));
            }

            if (string.IsNullOrWhiteSpace(category.is_active))
            {
                response.AddError("is_active is not set.");
            }
            else if (!validValues.Contains(category.is_active))
            {
                response.AddError(string.Format("is_active has invalid value {0}. T and F are valid values.", category.is_active));
            }
            
            if (!string.IsNullOrWhiteSpace(category.acVatCode) && category.acVatCode.Length > 2)
            {
                response.AddError(string.Format("acVatCode length is {0}. Max length is 2.", category.acVatCode.Length.ToString()));
            }

            if (!category.system_version_uts.HasValue)
            {
                response.AddError("system_version_uts is not set");
            }

            if (category.ReferredId == 0)
            {
                response.AddError("ReferredId is not set");
            }

            return response;
        }
    }
}
