/*
 * Names one dependency between two tables as a source and destination pair.
 */
namespace PantheonApi.Contracts.DataContracts
{
    public class DependencyLinkData
    {
        public string SourceTableName { get; set; }
        public string DestinationTableName { get; set; }
    }
}
