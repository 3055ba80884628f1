// Stand-in for Dapper.Contrib.Extensions (not served here): only the [Table] and [Write] attributes that the
// DbModels carry. Nothing in the program calls Dapper.Contrib's methods, so nothing reads them.
using System;

namespace Dapper.Contrib.Extensions
{
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class TableAttribute : Attribute
    {
        public TableAttribute(string tableName) { Name = tableName; }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class WriteAttribute : Attribute
    {
        public WriteAttribute(bool write) { Write = write; }

        public bool Write { get; }
    }
}
