/*
 * Carries the inputs for transferring one table without mapping. It holds the table name, the
 * compare column, the key definition, source and destination rows as DataTables, primary-key
 * change pairs, current and deleted key values keyed by string, and the change window.
 */
using PantheonApi.Contracts.DataContracts;
using System;
using System.Collections.Generic;
using System.Data;

namespace PantheonApi.Managers.Pantheon.Models
{
	public class RegularData
	{
		public string TableName { get; set; }
		public string DateCompareColumnName { get; set; }
		public PrimaryKeyDefinitionData PrimaryKeyDefinition { get; set; }

		public DataTable SourceTable { get; set; }
		public DataTable DestinationTable { get; set; }

		// Primary key changes
		public Dictionary<string, string> SourcePkChanges { get; set; }
		public Dictionary<string, string> DestinationPkChanges { get; set; }

		// Primary key values
		public Dictionary<string, PrimaryKeyData> SourcePrimaryKeys { get; set; }
		public Dictionary<string, PrimaryKeyData> DestinationPrimaryKeys { get; set; }

		// Primary key deletes
		public Dictionary<string, PrimaryKeyData> SourcePrimaryKeyDeletes { get; set; }
		public Dictionary<string, PrimaryKeyData> DestinationPrimaryKeyDeletes { get; set; }

		// Change period
		public DateTime From { get; set; }
		public DateTime To { get; set; }
	}
}
