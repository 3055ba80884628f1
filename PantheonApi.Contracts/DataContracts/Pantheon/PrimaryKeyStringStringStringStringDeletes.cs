/*
 * Deletion record for a key of four string parts: each part keeps a single value beside its column
 * name, with an Id, anQId, table name and Created text.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class PrimaryKeyStringStringStringStringDeletes
    {
		public Int32 Id { get; set; }
		public Int32 anQId { get; set; }
		public String TableName { get; set; }
		public String StringKey1 { get; set; }
		public String StringColumnName1 { get; set; }
		public String StringKey2 { get; set; }
		public String StringColumnName2 { get; set; }
		public String StringKey3 { get; set; }
		public String StringColumnName3 { get; set; }
		public String StringKey4 { get; set; }
		public String StringColumnName4 { get; set; }
		public String Created { get; set; }
    }
}
