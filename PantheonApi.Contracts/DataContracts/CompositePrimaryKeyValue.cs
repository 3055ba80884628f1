/*
 * Holds a multi-column key value as an object array and rebuilds a string identifier whenever the
 * array is assigned.
 */
using System.Linq;

namespace PantheonApi.Contracts.DataContracts
{
    public class CompositePrimaryKeyValue
    {
        private object[] _value;
        private string _identifier;
        public object[] Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                // For the array { 7, "A" } the identifier becomes 7#|#A.
                _identifier = string.Join("#|#", value);
            }
        }
        public string Identifier
        {
            get
            {
                return _identifier;
            }
        }
    }
}
