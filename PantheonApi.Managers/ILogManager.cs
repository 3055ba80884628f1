/*
 * Logging contract; logException takes a message string, not an Exception.
 */
using System;

namespace PantheonApi.Managers
{
    public interface ILogManager
    {
        void logMessage(string message);
        void logException(String message);
    }
}
