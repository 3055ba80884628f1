/*
 * Deletion record for a key of three string parts and two integer parts: each part has one value
 * and a column name, with no old and new split, plus the table name, anQId and a Created string.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class PrimaryKeyStringStringStringIntIntDeletes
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
		public Int32 IntKey1 { get; set; }
		public String IntColumnName1 { get; set; }
		public Int32 IntKey2 { get; set; }
		public String IntColumnName2 { get; set; }
		public String Created { get; set; }
    }
}
