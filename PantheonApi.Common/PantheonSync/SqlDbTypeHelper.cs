using System;
using System.Data;

namespace PantheonSync.Common.Helpers
{
    public static class SqlDbTypeHelper
    {
        public static Type SqlDbTypeToType(SqlDbType sqlDbType)
        {
            switch (sqlDbType)
            {
                case SqlDbType.Int: return typeof(int);
                case SqlDbType.SmallInt: return typeof(short);
                case SqlDbType.BigInt: return typeof(long);
                case SqlDbType.Bit: return typeof(bool);
                case SqlDbType.Decimal:
                case SqlDbType.Money: return typeof(decimal);
                case SqlDbType.Float: return typeof(double);
                case SqlDbType.Date:
                case SqlDbType.DateTime:
                case SqlDbType.DateTime2:
                case SqlDbType.SmallDateTime: return typeof(DateTime);
                case SqlDbType.UniqueIdentifier: return typeof(Guid);
                case SqlDbType.VarBinary:
                case SqlDbType.Binary:
                case SqlDbType.Image: return typeof(byte[]);
                default: return typeof(string);
            }
        }
    }
}
