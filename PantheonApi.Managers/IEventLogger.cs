/*
 * Declares a single logging call that takes a level, a table name and a message.
 */
using System.Data.SqlClient;

namespace PantheonApi.Managers
{
    public interface IEventLogger
    {
        void AddLog(string LogLevel, string table, string message);
    }
}
