/*
 * Response listing databases as Id and Name pairs, with an IsOk flag and a Message string beside
 * the list.
 */
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    public class DatabasesResponse
    {
        public IEnumerable<Database> Databases { get; set; }
        public string Message { get; set; }
        public bool IsOk { get; set; }
    }

    public class Database
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
