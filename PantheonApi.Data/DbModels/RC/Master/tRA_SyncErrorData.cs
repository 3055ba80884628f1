/*
 * Maps tRA_SyncErrorData rows and checks them before insert. Validate requires a site ID of at
 * least 1 and a non-blank type and message, with limits of 20 and 500 characters. Each failed rule
 * adds an error to one response.
 */
using Dapper.Contrib.Extensions;
using PantheonApi.Common;
using System;

namespace PantheonApi.Data.DbModels.RC.Master
{
    [Table("tRA_SyncErrorData")]
    public class tRA_SyncErrorData
    {
        /// <summary>
        /// The class has no id property and no key attribute, so Dapper.Contrib has no key for it.
        /// </summary>
        public int site_id { get; set; }
        public int? referred_id { get; set; }
        public string type { get; set; }
        public string message { get; set; }
        public string data { get; set; }
        public DateTime created { get; set; }
    }

    public static class tRA_SyncErrorDataValidator
    {
        public static ValidationResponse Validate(this tRA_SyncErrorData errorData)
        {
            var response = new ValidationResponse();

            // Zero or negative site IDs count as not set.
            if (errorData.site_id < 1)
            {
                response.AddError("Site ID is not set.");
            }

            // Whitespace-only types count as unset; 21 characters or more fails.
            if (string.IsNullOrWhiteSpace(errorData.type))
            {
                response.AddError("Error type is not set.");
            }
            else if (errorData.type.Length > 20)
            {
                response.AddError($"Error type length is {errorData.type.Length}. Max length is 20.");
            }

            // The message follows the same rule with a 500 limit; data, referred_id and created
            // are not checked.
            if (string.IsNullOrWhiteSpace(errorData.message))
            {
                response.AddError("Error message is not set.");
            }
            else if (errorData.message.Length > 500)
            {
                response.AddError($"Error message length is {errorData.message.Length}. Max length is 500.");
            }

            return response;
        }
    }
}
