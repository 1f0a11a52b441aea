/*
 * Maps DataTable rows onto new T objects by matching column names to properties. ToList resolves
 * each column's property once, into an array indexed like the columns. For every row it then fills
 * the mapped properties through ConvertValue, which turns DBNull into defaults and coerces
 * database values to the property type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace KGIS.Framework.Utils.Utility
{
    /// <summary>
    /// DataTable 转实体列表
    /// </summary>
    public static class TBToList
    {
        /// <summary>
        /// 每行一个 T：列按名称（不分大小写）填到同名的公共可写属性，值转换为属性类型，DBNull 为默认值；
        /// 没有同名属性的列忽略。
        /// </summary>
        public static List<T> ToList<T>(this DataTable table) where T : new()
        {
            List<T> list = new List<T>();
            // A null table gives an empty list, never null.
            if (table == null)
                return list;
            // Reflection runs once per column rather than once per cell; a null slot marks a
            // column to skip.
            PropertyInfo[] columnProps = new PropertyInfo[table.Columns.Count];
            for (int i = 0; i < table.Columns.Count; i++)
            {
                PropertyInfo prop = typeof(T).GetProperty(table.Columns[i].ColumnName,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                // Read-only properties and indexers are left unmapped, so SetValue is only called
                // on settable, non-indexed properties.
                if (prop != null && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                    columnProps[i] = prop;
            }
            foreach (DataRow row in table.Rows)
            {
                T item = new T();
                for (int i = 0; i < columnProps.Length; i++)
                {
                    PropertyInfo prop = columnProps[i];
                    if (prop == null)
                        continue;
                    prop.SetValue(item, ConvertValue(row[i], prop.PropertyType), null);
                }
                list.Add(item);
            }
            return list;
        }

        private static object ConvertValue(object value, Type type)
        {
            // For an int? property the target is int, so a long 5 from SQLite becomes int 5 and is
            // then stored into the int? property.
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value == DBNull.Value)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value))
                return value;
            if (target.IsEnum)
                return System.Enum.Parse(target, value.ToString(), true);
            // The invariant culture keeps a text such as "1.5" meaning one and a half under any
            // regional settings. A value that cannot convert throws out of ToList.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
