using Dapper;
using PantheonApi.Contracts;
using PantheonSync.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PantheonApi.Data.Repositories.Queries
{
    /// <summary>
    /// Helper para cosntruir consultas
    /// </summary>
    public static class QueryHelper
    {
        /// <summary>
        /// Genera la clausula de paginación 
        /// </summary>
        /// <param name="skip">Saltar filas</param>
        /// <param name="take">Limite de filasa a mostrar</param>
        /// <param name="orderByColumnName">Nombre de la columna por la que ordenar</param>
        /// <returns>Clausula parceada para añadir al final de un SELECT</returns>
        public static string GenerateSkipTakeClause(bool skip, bool take, string orderByColumnName = "[adTimeChg]")
        {
            var skipTakeClause = new StringBuilder();
            if (skip)
            {
                skipTakeClause.Append(" ORDER BY ").Append(orderByColumnName).Append(" ASC ");
                skipTakeClause.Append(" OFFSET (@skip) ROWS ");
                if (take)
                {
                    skipTakeClause.Append(" FETCH NEXT (@take) ROWS ONLY ");
                }
            }
            return skipTakeClause.ToString();
        }

        /// <summary>
        /// Genera la clausula de paginación 
        /// </summary>
        /// <param name="takeHasValue">Indica si se limita el número de filas</param>
        /// <returns>Clausula parceada para añadir al final de un SELECT</returns>
        public static string GenerateSkipTakeClauseSimple(bool takeHasValue)
        {
            return $" OFFSET (@skip) ROWS {(takeHasValue ? "FETCH NEXT (@take) ROWS ONLY " : "")}";
        }

        /// <summary>
        /// INSERT into tableName of the model's columns (its string and value properties), leaving out the identity anQId and skippedColumns.
        /// </summary>
        public static string GenerateInsertQuery<T>(string tableName, params string[] skippedColumns)
        {
            var columns = typeof(T).GetProperties()
                .Where(p => (p.PropertyType == typeof(string) || p.PropertyType.IsValueType) && p.Name != "anQId" && !skippedColumns.Contains(p.Name))
                .Select(p => p.Name).ToList();
            return $"INSERT INTO [dbo].[{tableName}]([{string.Join("], [", columns)}]) VALUES (@{string.Join(", @", columns)})";
        }

        /// <summary>
        /// Metodo que dado los parametros básicos genera la consulta y los parametros de la pagina
        /// </summary>
        /// <param name="tableName">Nombre de la tabla donde buscar</param>
        /// <param name="selectColumns">Columnas del SELECT</param>
        /// <param name="betweenDates">Filtrar por rango de fechas (@from, @to)</param>
        /// <param name="skip">Saltar filas</param>
        /// <param name="take">Limite de filas a mostrar</param>
        /// <param name="orderByColumnName">Nombre de la columna por la que ordenar, por defecto [adTimeChg]</param>
        /// <param name="orderDirection">Dirección por la que ordenar, actualmente siempre se ordena ASC</param>
        private static string _generateQuery(string tableName, string selectColumns,
            bool betweenDates, bool skip, bool take, string orderByColumnName = "[adTimeChg]",
            string orderDirection = "ASC")
        {
            var sqlCommand = new StringBuilder();

            sqlCommand.Append(" SELECT ").Append(selectColumns).Append(" FROM ").Append(tableName);
            if (betweenDates)
            {
                sqlCommand.AppendFormat(" WHERE [adTimeChg] BETWEEN @from AND @to ");
            }
            if (skip)
            {
                sqlCommand.Append(" ORDER BY ").Append(orderByColumnName).Append(" ASC ");
                sqlCommand.Append(" OFFSET (@skip) ROWS ");
                if (take)
                {
                    sqlCommand.Append(" FETCH NEXT (@take) ROWS ONLY ");
                }
            }
            return sqlCommand.ToString();
        }

        public static CommandDefinition GenerateSearchItemTypesCommandDefinition(
            DateTime? from = null, DateTime? to = null, int? skip = null, int? take = null)
        {
            var query = _generateQuery("[dbo].[tHE_SetItemType]", "[acSetOfItem], [acType], [acName], [adTimeChg], [anQId]", from.HasValue && to.HasValue, skip.HasValue, (skip.HasValue && take.HasValue));
            var parameters = new
            {
                from = from,
                to = to,
                skip = skip,
                take = take
            };

            return new CommandDefinition(commandText: query, parameters: parameters, flags: CommandFlags.Buffered);
        }

        public static CommandDefinition GenerateSearchItemPartsCommandDefinition(IEnumerable<string> acIdents)
        {
            var query = " SELECT [acIdent], [acIdentChild], SUM([anQty]) AS [anQty], [acUM] FROM [dbo].[tHE_SetProdSt] WHERE [acIdent] IN @acIdents GROUP BY [acIdent], [acIdentChild], [acUM]; ";
            var parameters = new
            {
                acIdents = acIdents
            };

            return new CommandDefinition(commandText: query, parameters: parameters, flags: CommandFlags.Buffered);
        }

        public static CommandDefinition GenerateSearchStockCommandDefinition(
            DateTime? from = null, DateTime? to = null, int? skip = null, int? take = null)
        {
            var query = _generateQuery("[dbo].[tHE_Stock]", "[acWarehouse], [anStock], [acIdent], [adTimeChg]", from.HasValue && to.HasValue, skip.HasValue, (skip.HasValue && take.HasValue), "[anQId]", "ASC");
            var parameters = new
            {
                from = from,
                to = to,
                skip = skip,
                take = take
            };

            return new CommandDefinition(commandText: query, parameters: parameters, flags: CommandFlags.Buffered);
        }

        internal static CommandDefinition GenerateSearchSynchronizationConceptStatuses(int? skip, int? take)
        {
            var query = _generateQuery("[dbo].[tRA_SyncConceptStatus]", "[id],[site_id],[concept],[last_successful_transfer_time],[is_initialized]", false, skip.HasValue, (skip.HasValue && take.HasValue));
            var parameters = new
            {
                skip,
                take
            };
            return new CommandDefinition(commandText: query, parameters: parameters, flags: CommandFlags.Buffered);
        }
    }
}
