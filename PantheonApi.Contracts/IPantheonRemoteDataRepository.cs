/*
 * Declares the read side of a remote data source for table synchronization: two calls return a
 * TablesSyncConfiguration, one returns TableFilters, and the rest fetch typed Changes or Deletes
 * records for a named table between two DateTime values. There are fourteen record types, and each
 * appears twice, once with a Changes result and once with a Deletes result. Every member returns a
 * Task and must be awaited, and the interface fixes no order between the calls.
 */
using PantheonApi.Contracts.DataContracts.Pantheon;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PantheonApi.Contracts
{

	/// <summary>
	/// Extends IPantheonDataRepository, so an implementing class must also implement every member
	/// of that interface, and a value typed as this interface can be passed wherever the base
	/// interface is expected.
	/// </summary>
	public interface IPantheonRemoteDataRepository : IPantheonDataRepository
	{
		Task<TablesSyncConfiguration> GetTablesConfigurationAsync();

		/// <summary>
		/// Unlike GetTablesConfigurationAsync, this call takes a device id and then a schedule id,
		/// both plain ints, so the compiler cannot catch the two arguments being passed in the
		/// wrong order.
		/// </summary>
		Task<TablesSyncConfiguration> GetSegmentTablesConfiguration(int deviceId, int scheduleId);

		Task<TableFilters> GetTableFiltersAsync();

		/// <summary>
		/// Each Changes or Deletes method takes the table name as a plain string plus a from and to
		/// DateTime. The name is never matched against the result type at compile time, so the
		/// caller must choose the method whose record type fits that table's rows. The signatures
		/// state neither the DateTimeKind of the bounds nor whether they are inclusive.
		/// </summary>
		Task<IEnumerable<PrimaryKeyIntChanges>> GetPrimaryKeyIntChangesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyIntDeletes>> GetPrimaryKeyIntDeletesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringChanges>> GetPrimaryKeyStringChangesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringDeletes>> GetPrimaryKeyStringDeletesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringIntChanges>> GetPrimaryKeyStringIntChangesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringIntDateTimeChanges>> GetPrimaryKeyStringIntDateTimeChangesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringIntDateTimeDeletes>> GetPrimaryKeyStringIntDateTimeDeletesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringIntDeletes>> GetPrimaryKeyStringIntDeletesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringIntIntChanges>> GetPrimaryKeyStringIntIntChangesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringIntIntDeletes>> GetPrimaryKeyStringIntIntDeletesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringChanges>> GetPrimaryKeyStringStringChangesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringDateTimeChanges>> GetPrimaryKeyStringStringDateTimeChangesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringDateTimeDeletes>> GetPrimaryKeyStringStringDateTimeDeletesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringDeletes>> GetPrimaryKeyStringStringDeletesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringIntChanges>> GetPrimaryKeyStringStringIntChangesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringIntDeletes>> GetPrimaryKeyStringStringIntDeletesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringStringChanges>> GetPrimaryKeyStringStringStringChangesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringStringDateTimeChanges>> GetPrimaryKeyStringStringStringDateTimeChangesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringStringDateTimeDeletes>> GetPrimaryKeyStringStringStringDateTimeDeletesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringStringDeletes>> GetPrimaryKeyStringStringStringDeletesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringStringIntDateTimeChanges>> GetPrimaryKeyStringStringStringIntDateTimeChangesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringStringIntDateTimeDeletes>> GetPrimaryKeyStringStringStringIntDateTimeDeletesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringStringIntIntChanges>> GetPrimaryKeyStringStringStringIntIntChangesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringStringIntIntDeletes>> GetPrimaryKeyStringStringStringIntIntDeletesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringStringStringChanges>> GetPrimaryKeyStringStringStringStringChangesAsync(string tableName, DateTime from, DateTime to);

		Task<IEnumerable<PrimaryKeyStringStringStringStringDeletes>> GetPrimaryKeyStringStringStringStringDeletesAsync(string tableName, DateTime from, DateTime to);

        /// <summary>
        /// The Int5x pair takes the same parameter list as the others. Adding a new record type
        /// means declaring both a Changes and a Deletes method here and implementing both in every
        /// implementing class.
        /// </summary>
        Task<IEnumerable<PrimaryKeyInt5xChanges>> GetPrimaryKeyInt5xChangesAsync(string tableName, DateTime from, DateTime to);

        Task<IEnumerable<PrimaryKeyInt5xDeletes>> GetPrimaryKeyInt5xDeletesAsync(string tableName, DateTime from, DateTime to);
    }
}
