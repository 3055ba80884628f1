/*
 * Collects error messages for one record identified by a Pantheon id, a Pantheon code and an RC
 * id; AddError stores a message and marks the record failed.
 */
using System.Collections.Generic;

namespace PantheonApi.Managers.RC
{
    public class ValidationResultData
    {
        public ValidationResultData(int pantheonId, string pantheonCode, int rcId)
        {
            PantheonId = pantheonId;
            PantheonCode = pantheonCode;
            RcId = rcId;

            _errorMessages = new List<string>();
        }
        
        public int PantheonId { get; set; }
        public string PantheonCode { get; set; }
        public int RcId { get; set; }

        private List<string> _errorMessages { get; set; }

        public List<string> ErrorMessages { get { return _errorMessages; } }

        /// <summary>
        /// Only AddError sets this, so it stays false until the first message is added.
        /// </summary>
        public bool HasError { get; private set; }

        public void AddError(string message)
        {
            HasError = true;
            ErrorMessages.Add(message);
        }
    }
}
