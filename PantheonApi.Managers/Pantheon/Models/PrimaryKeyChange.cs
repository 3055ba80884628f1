/*
 * Holds primary-key change data for one table in plain settable dictionaries keyed by integer
 * identity. There are identity maps between source and destination for changes and for deletes, in
 * both directions, and old, new and deleted key values for both the local and the central side.
 */
using PantheonApi.Contracts.DataContracts;
using System.Collections.Generic;

namespace PantheonApi.Managers.Pantheon.Models
{
   public class PrimaryKeyChange
   {
      /// <summary>
      /// No dictionary is created here, so each one stays null until it is assigned.
      /// </summary>
      public Dictionary<int, int> SourceToDestinationChangeIdentityMap { get; set; }
      public Dictionary<int, int> SourceToDestinationDeleteIdentityMap { get; set; }
      public Dictionary<int, int> DestinationToSourceChangeIdentityMap { get; set; }
      public Dictionary<int, int> DestinationToSourceDeleteIdentityMap { get; set; }

      public Dictionary<int, PrimaryKeyData> LocalOldPrimaryKeyValues { get; set; }
      public Dictionary<int, PrimaryKeyData> LocalNewPrimaryKeyValues { get; set; }
      public Dictionary<int, PrimaryKeyData> LocalDeletedPrimaryKeyValues { get; set; }
      public Dictionary<int, PrimaryKeyData> CentralOldPrimaryKeyValues { get; set; }
      public Dictionary<int, PrimaryKeyData> CentralNewPrimaryKeyValues { get; set; }
      public Dictionary<int, PrimaryKeyData> CentralDeletedPrimaryKeyValues { get; set; }
   }
}
