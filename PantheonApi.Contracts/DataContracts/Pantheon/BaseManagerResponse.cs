/*
 * Gathers error messages grouped by key; HasError becomes true with the first added error, and
 * nothing shown resets it.
 */
namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    using System.Collections.Generic;

    /// <summary>
    /// Result of base data transfer 
    /// </summary>
    public class BaseManagerResponse
    {
        public BaseManagerResponse()
        {
            this.Errors = new Dictionary<string, List<string>>();
        }

        public Dictionary<string, List<string>> Errors { get; private set; }

        public bool HasError { get; private set; }

        /// <summary>
        /// A repeated key appends to the list it already has, so two calls with the same key give
        /// one entry holding two messages.
        /// </summary>
        public void AddError(string key, string errorMessage)
        {
            this.HasError = true;
            if (!this.Errors.ContainsKey(key))
            {
                this.Errors.Add(key, new List<string>());
            }

            this.Errors[key].Add(errorMessage);
        }
    }
}
