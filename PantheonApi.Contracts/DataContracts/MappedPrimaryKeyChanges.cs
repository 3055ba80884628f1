/*
 * Holds integer identity maps and primary-key snapshots for both sync directions, local-to-central
 * and central-to-local. The constructor creates all ten dictionaries empty, so callers can add
 * entries straight away; a setter can still replace one, including with null.
 */
using System.Collections.Generic;

namespace PantheonApi.Contracts.DataContracts
{
    public class MappedPrimaryKeyChanges
    {
        public MappedPrimaryKeyChanges()
        {            
            LocalToCentralChangeIdentityMap = new Dictionary<int, int>();
            LocalToCentralDeleteIdentityMap = new Dictionary<int, int>();
            LocalOldPrimaryKeyValues = new Dictionary<int, PrimaryKeyData>();
            LocalNewPrimaryKeyValues = new Dictionary<int, PrimaryKeyData>();
            LocalDeletedPrimaryKeyValues = new Dictionary<int, PrimaryKeyData>();
            CentralToLocalChangeIdentityMap = new Dictionary<int, int>();
            CentralToLocalDeleteIdentityMap = new Dictionary<int, int>();
            CentralOldPrimaryKeyValues = new Dictionary<int, PrimaryKeyData>();
            CentralNewPrimaryKeyValues = new Dictionary<int, PrimaryKeyData>();
            CentralDeletedPrimaryKeyValues = new Dictionary<int, PrimaryKeyData>();

        }
        /// <summary>
        /// Integer-to-integer maps for changed rows and for deleted rows, one pair for each
        /// direction.
        /// </summary>
        public Dictionary<int, int> LocalToCentralChangeIdentityMap { get; set; }
        public Dictionary<int, int> LocalToCentralDeleteIdentityMap { get; set; }

        public Dictionary<int, int> CentralToLocalChangeIdentityMap { get; set; }
        public Dictionary<int, int> CentralToLocalDeleteIdentityMap { get; set; }

        /// <summary>
        /// Old, new and deleted key snapshots, each a PrimaryKeyData holding column values and
        /// definitions under an integer key.
        /// </summary>
        public Dictionary<int, PrimaryKeyData> LocalOldPrimaryKeyValues { get; set; }
        public Dictionary<int, PrimaryKeyData> LocalNewPrimaryKeyValues { get; set; }
        public Dictionary<int, PrimaryKeyData> LocalDeletedPrimaryKeyValues { get; set; }

        /// <summary>
        /// Central counterparts of the three local snapshot dictionaries.
        /// </summary>
        public Dictionary<int, PrimaryKeyData> CentralOldPrimaryKeyValues { get; set; }
        public Dictionary<int, PrimaryKeyData> CentralNewPrimaryKeyValues { get; set; }
        public Dictionary<int, PrimaryKeyData> CentralDeletedPrimaryKeyValues { get; set; }
    }
}
