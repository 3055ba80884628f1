/*
 * Turns a connectivity status into three values: whether the database exists, whether the user
 * data is valid, and a message.
 */
namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    using PantheonSync.Common.Enumerations;

    public class CentralDatabaseConfigurationData
    {
        public bool DatabaseExists { get; set; }

        public bool UserValid { get; set; }

        public string Message { get; set; }

        public CentralDatabaseConfigurationData(PantheonDatabaseConnectivityError status)
        {
            bool dbExists = false;
            bool userValid = false;
            // These defaults apply to every status not matched below, which reports the server as
            // unavailable with both flags false.
            string message = "Server unavailable";
            switch (status)
            {
                // A user data error means the server answered, so the database is marked as
                // existing while the user stays invalid.
                case PantheonDatabaseConnectivityError.UserValidDataError:
                    dbExists = true;
                    message = "Invalid user data";
                    break;
                case PantheonDatabaseConnectivityError.Success:
                    dbExists = true;
                    userValid = true;
                    message = "Connection success";
                    break;
                default:
                    break;
            }

            this.DatabaseExists = dbExists;
            this.UserValid = userValid;
            this.Message = message;
        }
    }
}
