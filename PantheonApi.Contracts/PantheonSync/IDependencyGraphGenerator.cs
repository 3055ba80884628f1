using System.Collections.Generic;
using System.Threading.Tasks;
using PantheonApi.Contracts.DataContracts;

namespace PantheonSync.DependencyGraphGenerator
{
    // The tables' dependency graph for a database version and schema hash: each table's select query.
    public interface IDependencyGraphGenerator
    {
        Task<DependencyGraph> Generate(string databaseVersion, string schemaHash);
    }

    public class DependencyGraph
    {
        public Dictionary<string, SelectQueryData> SelectQueriesData { get; set; }
    }
}
