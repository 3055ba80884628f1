/*
 * Defines row shapes for logged primary-key changes and deletes, one class per key layout; the
 * type list in a class name gives its key parts in order, so StringIntDateTime means one string,
 * one int and one DateTime part, and Int5x means five int parts. Every class carries Id, anQId,
 * TableName and a Created string. Changes classes pair Old and New values per part, Deletes
 * classes hold one value per part, and in multi-part layouts each part has its column name. Int
 * and DateTime parts are value types, so an unset one reads 0 or DateTime.MinValue, never null.
 */
namespace PantheonApi.Contracts.DataContracts.Pantheon
{
    /// <summary>
    /// A single int key with no column name, so only TableName places it; a key renumbered from 5
    /// to 7 gives OldKey 5 and NewKey 7.
    /// </summary>
    public class PrimaryKeyIntChanges
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public int OldKey { get; set; }

        public int NewKey { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Five int key parts, each as OldIntKeyN, NewIntKeyN and ColumnNameN; parts left unset read 0
    /// with a null column name.
    /// </summary>
    public class PrimaryKeyInt5xChanges
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public int OldIntKey1 { get; set; }

        public int NewIntKey1 { get; set; }

        public string ColumnName1 { get; set; }

        public int OldIntKey2 { get; set; }

        public int NewIntKey2 { get; set; }
        public string ColumnName2 { get; set; }

        public int OldIntKey3 { get; set; }

        public int NewIntKey3 { get; set; }

        public string ColumnName3 { get; set; }

        public int OldIntKey4 { get; set; }

        public int NewIntKey4 { get; set; }

        public string ColumnName4 { get; set; }

        public int OldIntKey5 { get; set; }

        public int NewIntKey5 { get; set; }
        public string ColumnName5 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// The deleted single int key lives in PrimaryKey, not OldKey as in PrimaryKeyIntChanges, so
    /// the two types share no key property name.
    /// </summary>
    public class PrimaryKeyIntDeletes
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public int PrimaryKey { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Delete counterpart of PrimaryKeyInt5xChanges: IntKeyN holds the deleted value of the part
    /// named by ColumnNameN, for N from 1 to 5.
    /// </summary>
    public class PrimaryKeyInt5xDeletes
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public int IntKey1 { get; set; }

        public string ColumnName1 { get; set; }

        public int IntKey2 { get; set; }

        public string ColumnName2 { get; set; }

        public int IntKey3 { get; set; }

        public string ColumnName3 { get; set; }

        public int IntKey4 { get; set; }

        public string ColumnName4 { get; set; }

        public int IntKey5 { get; set; }

        public string ColumnName5 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Single string key with no column name; unlike the int layouts, an unset OldKey or NewKey is
    /// null rather than 0.
    /// </summary>
    public class PrimaryKeyStringChanges
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string OldKey { get; set; }

        public string NewKey { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// One string and one int part; the string and int parts carry separate column-name properties,
    /// StringColumnName1 and IntColumnName1, numbered within their own type.
    /// </summary>
    public class PrimaryKeyStringIntChanges
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string OldStringKey1 { get; set; }

        public string NewStringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public int OldIntKey1 { get; set; }

        public int NewIntKey1 { get; set; }

        public string IntColumnName1 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Adds a DateTime part to the string-int layout; OldDateTimeKey1 and NewDateTimeKey1 are
    /// System.DateTime, while Created stays a string.
    /// </summary>
    public class PrimaryKeyStringIntDateTimeChanges
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string OldStringKey1 { get; set; }

        public string NewStringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public int OldIntKey1 { get; set; }
        
        public int NewIntKey1 { get; set; }
        
        public string IntColumnName1 { get; set; }

        public System.DateTime OldDateTimeKey1 { get; set; }

        public System.DateTime NewDateTimeKey1 { get; set; }

        public string DateTimeColumnName1 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Deleted string, int and DateTime parts, each next to its column name, in the same order as
    /// the matching Changes layout.
    /// </summary>
    public class PrimaryKeyStringIntDateTimeDeletes
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string StringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public int IntKey1 { get; set; }

        public string IntColumnName1 { get; set; }

        public System.DateTime DateTimeKey1 { get; set; }

        public string DateTimeColumnName1 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Deleted string-int key; IntKey1 defaults to 0, so a real key of 0 looks the same as one
    /// never set.
    /// </summary>
    public class PrimaryKeyStringIntDeletes
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string StringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public int IntKey1 { get; set; }

        public string IntColumnName1 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// One string part and two int parts; int numbering restarts per type, so IntColumnName2 names
    /// the second int part, which is the third part overall.
    /// </summary>
    public class PrimaryKeyStringIntIntChanges
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string OldStringKey1 { get; set; }

        public string NewStringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public int OldIntKey1 { get; set; }

        public int NewIntKey1 { get; set; }

        public string IntColumnName1 { get; set; }

        public int OldIntKey2 { get; set; }

        public int NewIntKey2 { get; set; }

        public string IntColumnName2 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Delete counterpart of PrimaryKeyStringIntIntChanges, holding a single value for each of its
    /// three parts with their column names.
    /// </summary>
    public class PrimaryKeyStringIntIntDeletes
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string StringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public int IntKey1 { get; set; }

        public string IntColumnName1 { get; set; }

        public int IntKey2 { get; set; }

        public string IntColumnName2 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Two string parts, each with Old and New values; a part that did not change can hold the same
    /// value in both.
    /// </summary>
    public class PrimaryKeyStringStringChanges
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string OldStringKey1 { get; set; }

        public string NewStringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public string OldStringKey2 { get; set; }

        public string NewStringKey2 { get; set; }

        public string StringColumnName2 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Two string parts and one DateTime part; the DateTime pair is not nullable, so it always
    /// holds a date, DateTime.MinValue if never set.
    /// </summary>
    public class PrimaryKeyStringStringDateTimeChanges
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string OldStringKey1 { get; set; }

        public string NewStringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public string OldStringKey2 { get; set; }

        public string NewStringKey2 { get; set; }

        public string StringColumnName2 { get; set; }

        public System.DateTime OldDateTimeKey1 { get; set; }

        public System.DateTime NewDateTimeKey1 { get; set; }

        public string DateTimeColumnName1 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Deleted string, string and DateTime parts with their column names; the string keys may be
    /// null, the DateTime key may not.
    /// </summary>
    public class PrimaryKeyStringStringDateTimeDeletes
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string StringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public string StringKey2 { get; set; }

        public string StringColumnName2 { get; set; }

        public System.DateTime DateTimeKey1 { get; set; }

        public string DateTimeColumnName1 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Deleted two-part string key; StringKeyN pairs with StringColumnNameN by its number.
    /// </summary>
    public class PrimaryKeyStringStringDeletes
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string StringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public string StringKey2 { get; set; }

        public string StringColumnName2 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// String, string and int parts with Old and New pairs; IntColumnName1 names the int part,
    /// apart from the two StringColumnName properties.
    /// </summary>
    public class PrimaryKeyStringStringIntChanges
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string OldStringKey1 { get; set; }

        public string NewStringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public string OldStringKey2 { get; set; }

        public string NewStringKey2 { get; set; }

        public string StringColumnName2 { get; set; }

        public int OldIntKey1 { get; set; }

        public int NewIntKey1 { get; set; }
        public string IntColumnName1 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Deleted string, string and int key; the int part reads 0 when it is not set.
    /// </summary>
    public class PrimaryKeyStringStringIntDeletes
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string StringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public string StringKey2 { get; set; }

        public string StringColumnName2 { get; set; }

        public int IntKey1 { get; set; }

        public string IntColumnName1 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Three string parts, each with Old, New and column name, giving nine key properties beyond
    /// the shared Id, anQId, TableName and Created.
    /// </summary>
    public class PrimaryKeyStringStringStringChanges
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string OldStringKey1 { get; set; }

        public string NewStringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public string OldStringKey2 { get; set; }

        public string NewStringKey2 { get; set; }

        public string StringColumnName2 { get; set; }

        public string OldStringKey3 { get; set; }

        public string NewStringKey3 { get; set; }

        public string StringColumnName3 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Three string parts plus one DateTime part, each with Old, New and column name: twelve key
    /// properties in all.
    /// </summary>
    public class PrimaryKeyStringStringStringDateTimeChanges
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string OldStringKey1 { get; set; }

        public string NewStringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public string OldStringKey2 { get; set; }

        public string NewStringKey2 { get; set; }

        public string StringColumnName2 { get; set; }

        public string OldStringKey3 { get; set; }

        public string NewStringKey3 { get; set; }

        public string StringColumnName3 { get; set; }

        public System.DateTime OldDateTimeKey1 { get; set; }

        public System.DateTime NewDateTimeKey1 { get; set; }

        public string DateTimeColumnName1 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Deleted three-string-plus-DateTime key, each part paired with its column name.
    /// </summary>
    public class PrimaryKeyStringStringStringDateTimeDeletes
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string StringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public string StringKey2 { get; set; }

        public string StringColumnName2 { get; set; }

        public string StringKey3 { get; set; }

        public string StringColumnName3 { get; set; }

        public System.DateTime DateTimeKey1 { get; set; }

        public string DateTimeColumnName1 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Deleted three-part string key; each StringKeyN pairs with StringColumnNameN, and any of them
    /// may be null.
    /// </summary>
    public class PrimaryKeyStringStringStringDeletes
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string StringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public string StringKey2 { get; set; }

        public string StringColumnName2 { get; set; }

        public string StringKey3 { get; set; }

        public string StringColumnName3 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Five parts, three strings, one int and one DateTime, each with Old, New and column name:
    /// fifteen key properties, as many as PrimaryKeyInt5xChanges.
    /// </summary>
    public class PrimaryKeyStringStringStringIntDateTimeChanges
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string OldStringKey1 { get; set; }

        public string NewStringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public string OldStringKey2 { get; set; }

        public string NewStringKey2 { get; set; }

        public string StringColumnName2 { get; set; }

        public string OldStringKey3 { get; set; }

        public string NewStringKey3 { get; set; }

        public string StringColumnName3 { get; set; }

        public int OldIntKey1 { get; set; }

        public int NewIntKey1 { get; set; }

        public string IntColumnName1 { get; set; }

        public System.DateTime OldDateTimeKey1 { get; set; }

        public System.DateTime NewDateTimeKey1 { get; set; }

        public string DateTimeColumnName1 { get; set; }

        public string Created { get; set; }
    }

    /// <summary>
    /// Delete counterpart with the same five parts; the int part defaults to 0 and the DateTime
    /// part to DateTime.MinValue when not set.
    /// </summary>
    public class PrimaryKeyStringStringStringIntDateTimeDeletes
    {
        public int Id { get; set; }

        public int anQId { get; set; }

        public string TableName { get; set; }

        public string StringKey1 { get; set; }

        public string StringColumnName1 { get; set; }

        public string StringKey2 { get; set; }

        public string StringColumnName2 { get; set; }

        public string StringKey3 { get; set; }

        public string StringColumnName3 { get; set; }

        public int IntKey1 { get; set; }

        public string IntColumnName1 { get; set; }

        public System.DateTime DateTimeKey1 { get; set; }

        public string DateTimeColumnName1 { get; set; }
        
        public string Created { get; set; }
    }
}
