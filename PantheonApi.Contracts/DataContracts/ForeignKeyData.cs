    /*
     * Carries one row of foreign-key metadata: the constraint and the referencing table and
     * column, then the referenced primary-key constraint, table and column, each named by catalog,
     * schema and object name.
     */
    using System.ComponentModel.DataAnnotations;

    namespace PantheonApi.Contracts.DataContracts
    {
        public class ForeignKeyData
        {
            public string ForeignKeyConstraintCatalog { get; set; }
            public string ForeignKeyConstraintSchema { get; set; }
            public string ForeignKeyConstraintName { get; set; }

            public string ForeignKeyTableCatalog { get; set; }
            public string ForeignKeyTableSchema { get; set; }
            public string ForeignKeyTableName { get; set; }
            public string ForeignKeyColumnName { get; set; }

            public string PrimaryKeyConstraintCatalog { get; set; }
            public string PrimaryKeyConstraintSchema { get; set; }
            public string PrimaryKeyConstraintName { get; set; }

            public string PrimaryKeyTableCatalog { get; set; }
            public string PrimaryKeyTableSchema { get; set; }
            public string PrimaryKeyTableName { get; set; }
            public string PrimaryKeyColumnName { get; set; }

            /// <summary>
            /// Held as a string, so any ordering on it compares text unless the caller converts it
            /// first.
            /// </summary>
            public string OrdinalPosition { get; set; }
        }
    }
