/*
 * Base class that stores, at construction, everything a primary-key change loader works from: a
 * change-tracking repository, a remote data repository, the table name, a from/to time window and
 * the key definition. The fields are protected and writable, so derived loaders read them
 * directly. No validation or null checks happen here.
 */
using System;
using System.Linq;
using PantheonSync.Common.Enumerations;
using PantheonApi.Contracts;
using PantheonApi.Contracts.DataContracts;
using PantheonApi.Data.Repositories.PantheonRepositories.Interfaces;

namespace PantheonApi.Managers.Helpers
{    
    public class PrimaryKeyChangeLoaderBase
    {
        protected IPantheonChangeTrackingRepository _localPkChangesRepository;
        protected IPantheonRemoteDataRepository _centralDataRepository;
        protected string _tableName;
        /// <summary>
        /// _from and _to are stored exactly as passed; nothing here checks that _from comes before
        /// _to.
        /// </summary>
        protected DateTimeOffset _from;
        protected DateTimeOffset _to;
        protected PrimaryKeyDefinitionData _primaryKeyDefinition;

        public PrimaryKeyChangeLoaderBase(IPantheonChangeTrackingRepository localPkChangesRepository,
            IPantheonRemoteDataRepository centralDataRepository, string tableName, DateTimeOffset from,
            DateTimeOffset to, PrimaryKeyDefinitionData primaryKeyDefinition)
        {
            this._localPkChangesRepository = localPkChangesRepository;
            this._centralDataRepository = centralDataRepository;
            this._tableName = tableName;
            this._from = from;
            this._to = to;
            this._primaryKeyDefinition = primaryKeyDefinition;
        }

    }
}
