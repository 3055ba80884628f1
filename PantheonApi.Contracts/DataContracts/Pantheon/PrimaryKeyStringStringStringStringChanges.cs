/*
 * Key change record for four string key parts. Each part has Old, New and column-name fields, so a
 * change to part 2 reads from OldStringKey2 to NewStringKey2 under StringColumnName2.
 */
using System;

namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    public class PrimaryKeyStringStringStringStringChanges
    {
		public Int32 Id { get; set; }
		public Int32 anQId { get; set; }
		public String TableName { get; set; }
		public String OldStringKey1 { get; set; }
		public String NewStringKey1 { get; set; }
		public String StringColumnName1 { get; set; }
		public String OldStringKey2 { get; set; }
		public String NewStringKey2 { get; set; }
		public String StringColumnName2 { get; set; }
		public String OldStringKey3 { get; set; }
		public String NewStringKey3 { get; set; }
		public String StringColumnName3 { get; set; }
		public String OldStringKey4 { get; set; }
		public String NewStringKey4 { get; set; }
		public String StringColumnName4 { get; set; }
		/// <summary>
		/// Created is kept as a string, not a DateTime.
		/// </summary>
		public String Created { get; set; }

    }
}
