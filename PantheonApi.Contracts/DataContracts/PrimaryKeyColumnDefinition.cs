/*
 * Describes key columns by name, SQL type, length and CLR type, and holds key values for rows.
 * PrimaryKeyDefinitionData keys column definitions by column name. ForeignKeyDefinitionData adds
 * the referenced table name, and PrimaryKeyData adds a column-to-value map that can copy its
 * column definitions from another definition. The static generator builds column definitions for
 * common SQL types and asks SqlDbTypeHelper for the matching Type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PantheonSync.Common.Helpers;
using System.Data;

namespace PantheonApi.Contracts.DataContracts
{
    [DataContract()]
    public class PrimaryKeyColumnDefinition
    {
        [DataMember()]
        public string ColumnName { get; set; }
        [DataMember()]
        public SqlDbType SqlDbType { get; set; }
        [DataMember()]
        public int Length { get; set; }
        [DataMember()]
        public Type Type { get; set; }
    }
    [DataContract()]
    public class PrimaryKeyDefinitionData
    {
        /// <summary>
        /// Every instance starts with an empty Definition dictionary, so adding columns needs no
        /// null check.
        /// </summary>
        public PrimaryKeyDefinitionData(PantheonSync.Common.Enumerations.PrimaryKeyType primaryKeyType)
        {
            PrimaryKeyType = primaryKeyType;
            Definition = new Dictionary<string, PrimaryKeyColumnDefinition>();
        }
        [DataMember()]

        public PantheonSync.Common.Enumerations.PrimaryKeyType PrimaryKeyType { get; set; }
        [DataMember()]
        public Dictionary<string, PrimaryKeyColumnDefinition> Definition { get; set; }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the column name is already present, so each
        /// column can be defined only once per instance.
        /// </summary>
        public void AddColumnDefinition(PrimaryKeyColumnDefinition columnDefinition)
        {
            Definition.Add(columnDefinition.ColumnName, columnDefinition);
        }
        /// <summary>
        /// Adds in enumeration order; a duplicate name throws partway through and leaves the
        /// columns before it already added.
        /// </summary>
        public void AddColumnDefinitions(IEnumerable<PrimaryKeyColumnDefinition> columnDefinitions)
        {
            foreach (var def in columnDefinitions)
            {
                Definition.Add(def.ColumnName, def);
            }
        }
    }

    [DataContract()]
    public class ForeignKeyDefinitionData : PrimaryKeyDefinitionData
    {
        public ForeignKeyDefinitionData(string primaryKeyTableName, PantheonSync.Common.Enumerations.PrimaryKeyType foreignKeyType) : base(foreignKeyType)
        {
            PrimaryKeyTableName = primaryKeyTableName;
        }
        [DataMember()]
        public string PrimaryKeyTableName { get; set; }
    }

    [DataContract()]
    public class PrimaryKeyData : PrimaryKeyDefinitionData
    {
        /// <summary>
        /// Starts with no values and no column definitions; SetDefinition or the Add methods fill
        /// them.
        /// </summary>
        public PrimaryKeyData(PantheonSync.Common.Enumerations.PrimaryKeyType primaryKeyType) : base(primaryKeyType)
        {
            Values = new Dictionary<string, object>();
        }
        [DataMember()]
        public Dictionary<string, object> Values { get; private set; }

        /// <summary>
        /// Inserts or overwrites: setting Id to 5 and then to 7 leaves a single entry, Id = 7.
        /// </summary>
        public void AddValue(string columnName, object columnValue)
        {
            if (Values.ContainsKey(columnName))
            {
                Values[columnName] = columnValue;
            }
            else
            {
                Values.Add(columnName, columnValue);
            }
        }

        /// <summary>
        /// Copies only the column definitions, not PrimaryKeyType; calling it twice with the same
        /// definition throws on the first repeated column name.
        /// </summary>
        public void SetDefinition(PrimaryKeyDefinitionData definition)
        {
            AddColumnDefinitions(definition.Definition.Values);
        }
        /// <summary>
        /// Values come out in the dictionary's enumeration order, not sorted by column name and not
        /// matched against Definition.
        /// </summary>
        public object[] ValuesToObjectArray()
        {
            return Values.Values.ToArray();
        }

    }

    public static class PrimaryKeyColumnDefinitionGenerator
    {
        /// <summary>
        /// Int and DateTime definitions always carry Length 0; the CLR Type comes from
        /// SqlDbTypeHelper for the fixed SqlDbType.
        /// </summary>
        public static PrimaryKeyColumnDefinition GetIntDefinition(string columnName)
        {
            return new PrimaryKeyColumnDefinition
            {
                ColumnName = columnName,
                Length = 0,
                SqlDbType = SqlDbType.Int,
                Type = SqlDbTypeHelper.SqlDbTypeToType(SqlDbType.Int)
            };
        }

        /// <summary>
        /// Length defaults to 0 when not given, for both the Char and the VarChar definitions.
        /// </summary>
        public static PrimaryKeyColumnDefinition GetCharDefinition(string columnName, int length = 0)
        {
            return new PrimaryKeyColumnDefinition
            {
                ColumnName = columnName,
                Length = length,
                SqlDbType = SqlDbType.Char,
                Type = SqlDbTypeHelper.SqlDbTypeToType(SqlDbType.Char)
            };
        }
        public static PrimaryKeyColumnDefinition GetVarcharDefinition(string columnName, int length = 0)
        {
            return new PrimaryKeyColumnDefinition
            {
                ColumnName = columnName,
                Length = length,
                SqlDbType = SqlDbType.VarChar,
                Type = SqlDbTypeHelper.SqlDbTypeToType(SqlDbType.VarChar)
            };
        }

        public static PrimaryKeyColumnDefinition GetDateTimeDefinition(string columnName)
        {
            return new PrimaryKeyColumnDefinition
            {
                ColumnName = columnName,
                Length = 0,
                SqlDbType = SqlDbType.DateTime,
                Type = SqlDbTypeHelper.SqlDbTypeToType(SqlDbType.DateTime)
            };
        }


        /// <summary>
        /// General form of the helpers above: any SqlDbType with an optional length, defaulting to
        /// 0.
        /// </summary>
        public static PrimaryKeyColumnDefinition GetDefinition(string columnName, SqlDbType sqlDbType, int length = 0)
        {
            return new PrimaryKeyColumnDefinition
            {
                ColumnName = columnName,
                Length = length,
                SqlDbType = sqlDbType,
                Type = SqlDbTypeHelper.SqlDbTypeToType(sqlDbType)
            };
        }

    }
}
