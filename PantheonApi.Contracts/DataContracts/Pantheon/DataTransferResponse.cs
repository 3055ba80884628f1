/*
 * Gathers a transfer's outcome: errors and warnings keyed by an int id, inserted row id codes, and
 * ErrorData entries. Each Add method creates a ValidationResponse for an id on first use and adds
 * to it after that. The error paths set HasAnyErrors, which no method here resets.
 */
using PantheonApi.Common;
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class DataTransferResponse
    {
        /// <summary>
        /// Errors, Warnings and InsertedRowIdCodes start empty so the Add methods can index them at
        /// once; ErrorData stays null until AddErrorData runs.
        /// </summary>
        public DataTransferResponse()
        {
            Warnings = new Dictionary<int, ValidationResponse>();
            Errors = new Dictionary<int, ValidationResponse>();
            InsertedRowIdCodes = new List<RowIdCodeData>();
        }

        public void AddValidationResponse(int referredId, ValidationResponse validationResponse)
        {
            if (validationResponse == null)
            {
                return;
            }

            // A response whose HasErrors is false is dropped, so this method never writes to
            // Warnings.
            if (validationResponse.HasErrors)
            {
                if (!Errors.ContainsKey(referredId))
                {
                    Errors.Add(referredId, new ValidationResponse());
                }

                Errors[referredId].Merge(validationResponse);
                HasAnyErrors = true;
            }
        }

        public void AddErrorMessage(int referredId, string message)
        {
            if (!Errors.ContainsKey(referredId))
            {
                Errors.Add(referredId, new ValidationResponse());
            }

            Errors[referredId].AddError(message);
            HasAnyErrors = true;
        }

        public void AddWarningMessage(int referredId, string message)
        {
            if (!Warnings.ContainsKey(referredId))
            {
                Warnings.Add(referredId, new ValidationResponse());
            }

            // Warnings are stored through AddError on their own entry, so adding one does not set
            // HasAnyErrors.
            Warnings[referredId].AddError(message);
        }

        public bool HasErrors(int invoiceId)
        {
            // ContainsKey is checked first, so an unknown id gives false instead of a
            // KeyNotFoundException.
            return Errors.ContainsKey(invoiceId) && Errors[invoiceId].HasErrors;
        }

        public bool HasAnyErrors { get; set; }

        public Dictionary<int, ValidationResponse> Errors { get; set; }

        public Dictionary<int, ValidationResponse> Warnings { get; set; }

        public IEnumerable<RowIdCodeData> InsertedRowIdCodes { get; set; }

        public List<ErrorData> ErrorData { get; set; }

        public void AddErrorData(ErrorData data)
        {
            if(this.ErrorData == null)
                this.ErrorData = new List<ErrorData>();
            this.ErrorData.Add(data);
        }


    }

    public class ErrorData
    {
        public static int MISSING_INVOICES = 101;

        public int ErrorId { get; set; }

        public string Data { get; set; }
    }
}
