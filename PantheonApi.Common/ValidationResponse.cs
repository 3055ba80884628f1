/*
 * Collects validation error messages. AddError and Merge set HasErrors to true once any error
 * arrives, and Merge copies another response's messages only when that response reports errors.
 */
using System.Collections.Generic;

namespace PantheonApi.Common
{
	public class ValidationResponse
	{
		public List<string> ErrorMessages; 

		public ValidationResponse()
		{
			ErrorMessages = new List<string>();
		}

		public bool HasErrors { get; set; }

        public void AddError(string message)
        {
            this.ErrorMessages.Add(message);
            this.HasErrors = true;
        }

        public void Merge(ValidationResponse validationResponse)
        {
            if (validationResponse.HasErrors)
            {
                this.HasErrors = true;
                this.ErrorMessages.AddRange(validationResponse.ErrorMessages);
            }
        }
	}
}
