// Stand-in for the sqlite-net library the app used (a customised fork the registry does not serve):
// how a type maps onto a table, honouring the type's [TableMapper].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SQLite
{
    public class TableMapping
    {
        private static readonly Action<PropertyInfo, object, object> ReflectionSetter = (p, obj, val) => p.SetValue(obj, val);
        private static readonly Func<PropertyInfo, object, object> ReflectionGetter = (p, obj) => p.GetValue(obj);

        private readonly ITableMapper _mapper;

        public TableMapping(Type type, CreateFlags createFlags = CreateFlags.None)
        {
            MappedType = type;
            var mapperAttribute = type.GetCustomAttribute<TableMapperAttribute>(true);
            if (mapperAttribute != null)
            {
                _mapper = (ITableMapper)Activator.CreateInstance(mapperAttribute.MapperType);
            }

            var schema = _mapper?.GetSchema(type) ?? type;
            TableName = schema.GetCustomAttribute<TableAttribute>(true)?.Name ?? schema.Name;
            var columns = _mapper?.GetColumns(type, createFlags)
                ?? schema.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<IgnoreAttribute>(true) == null)
                    .Select(p => new Column(p, ReflectionSetter, ReflectionGetter, createFlags));
            Columns = columns.ToArray();
            PK = Columns.FirstOrDefault(c => c.IsPK);
        }

        public Type MappedType { get; }
        public string TableName { get; }
        public Column[] Columns { get; }
        public Column PK { get; }

        public Column FindColumnWithPropertyName(string propertyName)
        {
            return Columns.FirstOrDefault(c => c.PropertyName == propertyName);
        }

        public Column FindColumn(string columnName)
        {
            return Columns.FirstOrDefault(c => string.Equals(c.Name, columnName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A new row object: the mapper's, else the type's parameterless constructor.</summary>
        public object CreateInstance()
        {
            return _mapper != null ? _mapper.CreateInstance(MappedType) : Activator.CreateInstance(MappedType, true);
        }

        public class Column
        {
            private readonly PropertyInfo _property;
            private readonly Action<PropertyInfo, object, object> _setter;
            private readonly Func<PropertyInfo, object, object> _getter;

            /// <summary>
            /// A column described by the attributes of <paramref name="property"/> (a schema property), whose
            /// values are read and written through the given delegates.
            /// </summary>
            public Column(PropertyInfo property, Action<PropertyInfo, object, object> setter, Func<PropertyInfo, object, object> getter, CreateFlags createFlags)
            {
                _property = property ?? throw new ArgumentNullException(nameof(property));
                _setter = setter ?? throw new ArgumentNullException(nameof(setter));
                _getter = getter ?? throw new ArgumentNullException(nameof(getter));
                Name = property.GetCustomAttribute<ColumnAttribute>(true)?.Name ?? property.Name;
                PropertyName = property.Name;
                ColumnType = property.PropertyType;
                // The Column constructor never reads createFlags, so only attributes make a key or
                // an auto-increment, and only [Indexed] makes an index; in sqlite-net ImplicitPK,
                // AutoIncPK and ImplicitIndex also act on a property named Id or ending in Id.
                IsPK = property.GetCustomAttribute<PrimaryKeyAttribute>(true) != null;
                IsAutoInc = property.GetCustomAttribute<AutoIncrementAttribute>(true) != null;
                Indices = property.GetCustomAttributes<IndexedAttribute>(true).ToArray();
                DefaultValue = property.GetCustomAttribute<DefaultAttribute>(true)?.Value;
            }

            public string Name { get; }
            public string PropertyName { get; }
            public Type ColumnType { get; }
            public bool IsPK { get; }
            public bool IsAutoInc { get; }
            public IndexedAttribute[] Indices { get; }
            public object DefaultValue { get; }

            public object GetValue(object obj)
            {
                return _getter(_property, obj);
            }

            public void SetValue(object obj, object value)
            {
                _setter(_property, obj, value);
            }
        }
    }
}
