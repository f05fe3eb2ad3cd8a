// Stand-in for the sqlite-net library the app used (a customised fork the registry does not serve):
// the mapping attributes, the table mapper hook and the flag enums.
using System;
using System.Collections.Generic;

namespace SQLite
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public ColumnAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class IndexedAttribute : Attribute
    {
        public string Name { get; set; }
        public int Order { get; set; }
        public bool Unique { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute
    {
    }

    /// <summary>The column's DEFAULT in CREATE TABLE / ADD COLUMN.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DefaultAttribute : Attribute
    {
        public DefaultAttribute(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    /// <summary>Names the ITableMapper that supplies a type's schema, columns and row objects.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableMapperAttribute : Attribute
    {
        public TableMapperAttribute(Type mapperType)
        {
            MapperType = mapperType;
        }

        public Type MapperType { get; }
    }

    public interface ITableMapper
    {
        object CreateInstance(Type t);
        List<TableMapping.Column> GetColumns(Type t, CreateFlags createFlags = CreateFlags.None);
        Type GetSchema(Type t);
    }

    [Flags]
    public enum CreateFlags
    {
        None = 0
    }

    /// <summary>The sqlite3_open_v2 flags.</summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 0x1,
        ReadWrite = 0x2,
        Create = 0x4,
        FullMutex = 0x10000,
        SharedCache = 0x20000
    }
}
