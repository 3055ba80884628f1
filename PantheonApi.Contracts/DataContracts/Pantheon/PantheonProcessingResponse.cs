/*
 * Returns rows affected, an error flag and error messages; Errors is null until assigned.
 */
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class PantheonProcessingResponse
    {
        public int NumberOfRowsAffected { get; set; }

        public bool HasError { get; set; }

        public List<string> Errors { get; set; }
    }
}
