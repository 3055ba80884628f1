/*
 * Record of one deleted row keyed by a single string, with its table name and a Created string.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class PrimaryKeyStringDeletes
    {
		public Int32 Id { get; set; }
		public Int32 anQId { get; set; }
		public String TableName { get; set; }
		public String PrimaryKey { get; set; }
		public String Created { get; set; }
    }
}
