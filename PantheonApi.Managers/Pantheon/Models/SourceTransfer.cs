/*
 * Describes one directional transfer of a table. It says which columns to copy, how rows are
 * compared and ordered, which repository is read and which is written, the primary-key change and
 * key-value sets, the change window, the batch size and whether integrity triggers are disabled.
 * SynchronizationManagerService builds a base instance and derives one instance per direction from
 * it.
 */
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using System;
using System.Collections.Generic;

namespace PantheonApi.Managers.Pantheon.Models
{
	public class SourceTransfer
	{
		public string TableName { get; set; }
		public string ColumnNames { get; set; }
		public string DataCompareColumnName { get; set; }
		public string OrderColumnName { get; set; }
		public PrimaryKeyDefinitionData PrimaryKeyDefinition { get; set; }

		// Repositories
		public IPantheonDataRepository SourceRepository { get; set; }
		public IPantheonDataRepository DestinationRepository { get; set; }

		// Primary key changes
		public Dictionary<string, string> SourcePkChanges { get; set; }
		public Dictionary<string, string> DestinationPkChanges { get; set; }

		// Primary key values
		public Dictionary<string, PrimaryKeyData> SourcePrimaryKeys { get; set; }
		public Dictionary<string, PrimaryKeyData> SourcePrimaryKeyDeletes { get; set; }
		public Dictionary<string, PrimaryKeyData> DestinationPrimaryKeys { get; set; }
		public Dictionary<string, PrimaryKeyData> DestinationPrimaryKeyDeletes { get; set; }

		// Change period
		public DateTimeOffset From { get; set; }
		public DateTimeOffset To { get; set; }

		/// <summary>
		/// Stays zero unless it is set; GenerateSourceTransfer always sets it to 1000.
		/// </summary>
		public int BatchSize { get; set; }
		public bool DisableIntegrityTriggers { get; set; }
	}
}
