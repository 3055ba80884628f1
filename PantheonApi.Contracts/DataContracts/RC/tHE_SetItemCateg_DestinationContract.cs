/*
 * Validates an item-category contract and gathers every failure into one ValidationResponse
 * instead of stopping at the first.
 */
using PantheonApi.Common;
using System;

namespace PantheonApi.Contracts.DataContracts.RC
{
    public class tHE_SetItemCateg_DestinationContract
    {
        public string code { get; set; }
        public string acName { get; set; }
        public DateTime? system_version_uts { get; set; }


        public int ReferredId { get; set; }
        public int RcId { get; set; }
        public int PantheonId { get; set; }
    }


    public static class tHE_SetItemCateg_DestinationContract_Validator
    {
        public static ValidationResponse Validate(this tHE_SetItemCateg_DestinationContract category)
        {
            var result = new ValidationResponse();

            // Null, empty or whitespace-only counts as not set; otherwise the raw length is
            // checked, so a 41-character name adds the error "acName length is 41. Max length is
            // 40."
            if (String.IsNullOrWhiteSpace(category.acName))
            {
                result.AddError("acName is not set.");
            }
            else if (category.acName.Length > 40)
            {
                result.AddError($"acName length is {category.acName.Length.ToString()}. Max length is 40.");
            }
            // Same rule as acName, with a 16-character limit.
            if (String.IsNullOrWhiteSpace(category.code))
            {
                result.AddError("code is not set.");
            }
            else if (category.code.Length > 16)
            {
                result.AddError($"code length is {category.code.Length.ToString()}. Max length is 16.");
            }
            if (!category.system_version_uts.HasValue)
            {
                result.AddError("system_version_uts is not set");
            }
            // Zero is the only rejected value; RcId and PantheonId are not checked at all.
            if (category.ReferredId == 0)
            {
                result.AddError("ReferredId is not set");
            }
            return result;
        }

    }
}
