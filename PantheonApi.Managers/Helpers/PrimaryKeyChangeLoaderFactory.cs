/*
 * Chooses the concrete primary-key change loader for a table from the PrimaryKeyType in its key
 * definition. The static method passes all six arguments unchanged to the chosen loader's
 * constructor, so the factory keeps no state and every loader gets the same repositories, table
 * name and time window. Callers only see the returned IPrimaryKeyChangeLoader.
 */
using System;
using System.Linq;
using PantheonSync.Common.Enumerations;
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;

namespace PantheonApi.Managers.Helpers
{
    /// <summary>
    /// The class has no access modifier, so it is internal and only code in this assembly can reach
    /// the factory.
    /// </summary>
    class PrimaryKeyChangeLoaderFactory
    {
        /// <summary>
        /// primaryKeyDefinition must not be null: its PrimaryKeyType is read before anything else,
        /// so a null argument fails with a NullReferenceException rather than the "Unknown
        /// PrimaryKeyType" exception below.
        /// </summary>
        public static IPrimaryKeyChangeLoader GetLoader(IPantheonChangeTrackingRepository localPkChangesRepository,
            IPantheonRemoteDataRepository centralDataRepository, string tableName, DateTimeOffset from, DateTimeOffset to,
            PrimaryKeyDefinitionData primaryKeyDefinition)
        {
            // Matching is exact on the enum value with no fallback, so a key type without its own
            // case is not served by the loader for a shorter or similar key shape.
            switch (primaryKeyDefinition.PrimaryKeyType)
            {
                case PrimaryKeyType.Char:
                    return new PrimaryKeyChangeLoaderChar(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);
                case PrimaryKeyType.Int:
                    return new PrimaryKeyChangeLoaderInt(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);

                case PrimaryKeyType.CharChar:
                    return new PrimaryKeyChangeLoaderCharChar(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);
                case PrimaryKeyType.CharInt:
                    return new PrimaryKeyChangeLoaderCharInt(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);

                

                case PrimaryKeyType.CharCharChar:
                    return new PrimaryKeyChangeLoaderCharCharChar(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);
                case PrimaryKeyType.CharCharDateTime:
                    return new PrimaryKeyChangeLoaderCharCharDateTime(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);
                case PrimaryKeyType.CharCharInt:
                    return new PrimaryKeyChangeLoaderCharCharInt(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);

                case PrimaryKeyType.CharIntInt:
                    return new PrimaryKeyChangeLoaderCharIntInt(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);

                case PrimaryKeyType.CharIntDateTime:
                    return new PrimaryKeyChangeLoaderCharIntDateTime(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);

                case PrimaryKeyType.CharCharCharChar:
                    return new PrimaryKeyChangeLoaderCharCharCharChar(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);
                case PrimaryKeyType.CharCharCharDateTime:
                    return new PrimaryKeyChangeLoaderCharCharCharDateTime(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);

                case PrimaryKeyType.CharCharCharIntDateTime:
                    return new PrimaryKeyChangeLoaderCharCharCharIntDateTime(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);
                case PrimaryKeyType.CharCharCharIntInt:
                    return new PrimaryKeyChangeLoaderCharCharCharIntInt(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);

                // The five-int key maps to a loader whose name does not follow the spelled-out
                // naming of the other cases, so search for Int5x when tracing it.
                case PrimaryKeyType.IntIntIntIntInt:
                    return new PrimaryKeyChangeLoaderInt5x(localPkChangesRepository, centralDataRepository, tableName, from, to, primaryKeyDefinition);
                // Any key type with no case above ends here, including values added to the enum
                // later. The plain Exception carries no table name, so the failing table must be
                // found from the caller.
                default:
                    throw new Exception("Unknown PrimaryKeyType");
            }
        }
    }
}
