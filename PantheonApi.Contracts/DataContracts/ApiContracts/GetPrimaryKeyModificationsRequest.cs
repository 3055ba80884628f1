/*
 * Request naming one table and a From–To DateTime window.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class GetPrimaryKeyModificationsRequest
    {
        public string TableName { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }
}
