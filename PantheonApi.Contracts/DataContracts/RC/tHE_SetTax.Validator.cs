/*
 * Validates a tHE_SetTax_DestinationContract: it requires tax_ref, code and a timestamp, and
 * rejects a negative factor.
 */
namespace PantheonApi.Contracts.DataContracts.RC;

using PantheonApi.Common;

public static class tHE_SetTax_DestinationContract_TransferValidator
{
    public static ValidationResponse Validate(this tHE_SetTax_DestinationContract tax)
    {
        var response = new ValidationResponse();

        if (string.IsNullOrWhiteSpace(tax.tax_ref))
        {
            response.AddError("tax_ref is not set.");
        }
        else if (tax.tax_ref.Length > 125)
        {
            // This is reached only for a non-blank tax_ref longer than 125 characters.
            response.AddError(string.Format("rax_ref length is {0}. Max length is 125.", tax.tax_ref.Length.ToString()));
        }

        if (string.IsNullOrWhiteSpace(tax.code))
        {
            response.AddError("code is not set.");
        }
        else if (tax.code.Length > 2)
        {
            response.AddError(string.Format("code length is {0}. Max length is 2.", tax.code.Length.ToString()));
        }

        // A factor of 0 is allowed; only values below zero fail, such as -0.5.
        if (tax.factor < 0)
        {
            response.AddError("factor must be greater than or equal to 0.");
        }

        if (!tax.system_version_uts.HasValue)
        {
            response.AddError("system_version_uts is not set");
        }

        return response;
    }


}
