/*
 * Serializable description of one key column: its name, its System.Data SqlDbType, an integer
 * length and a type name string.
 */
using System.Data;
using System.Runtime.Serialization;

namespace PantheonApi.Contracts.DataContracts.ApiContracts
{
    [DataContract]
    public class PrimaryKeyColumnDefinitionContract
    {
        [DataMember]
        public string ColumnName { get; set; }

        [DataMember]
        public SqlDbType SqlDbType { get; set; }

        [DataMember]
        public int Length { get; set; }   
        
        [DataMember]
        public string TypeName { get; set; }
    }
}
