/*
 * Groups what is needed to merge one table between two sides. It holds the rows to insert or
 * update from each side, the integer identities of deleted rows, a source-to-destination identity
 * map, change maps in both directions, and old and new key values for each side.
 */
using PantheonApi.Contracts.DataContracts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

namespace PantheonApi.Managers.Pantheon.Models
{
	public class TransferDataMerge
	{
		public string TableName { get; set; }
		public string DataCompareColumnName { get; set; }
		public PrimaryKeyDefinitionData PrimaryKeyDefinition { get; set; }

		// Change period
		public DateTime From { get; set; }
		public DateTime To { get; set; }

		// Entries to be inserted/updated
		public DataTable SourceTable { get; set; }
		public DataTable DestinationTable { get; set; }

		// Deletes
		public IEnumerable<int> SourceDeletedAnQIds { get; set; }
		public IEnumerable<int> DestinationDeletedAnQIds { get; set; }

		// Mapping
		public Dictionary<int, int> SourceToDestinationIdentityMap { get; set; }
		
		// Change mapping
		public Dictionary<int, int> SourceToDestinationChangeIdentityMap { get; set; }
		public Dictionary<int, int> DestinationToSourceChangeIdentityMap { get; set; }

		public Dictionary<int, PrimaryKeyData> SourceOldPrimaryKeyValues { get; set; }
		public Dictionary<int, PrimaryKeyData> SourceNewPrimaryKeyValues { get; set; }
		public Dictionary<int, PrimaryKeyData> DestinationOldPrimaryKeyValues { get; set; }
		public Dictionary<int, PrimaryKeyData> DestinationNewPrimaryKeyValues { get; set; }
	}
}
