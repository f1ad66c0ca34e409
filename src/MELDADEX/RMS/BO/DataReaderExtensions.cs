/*
 * Maps each row of a data reader onto a new object by matching column names to property names,
 * converting each non-null value to the property's type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace MELDADEX.RMS.BO {
    public static class DataReaderExtensions {
        /// <summary>
        /// Reads every remaining row into a new T, setting each writable public property whose name
        /// matches a column (ignoring case). NULL columns and columns without a property are skipped.
        /// </summary>
        public static List<T> Map<T>(this IDataReader reader) where T : new() {
            // The lookup is built once per call, before the first row is read, and ignores case,
            // so a column QTY fills a property Qty.
            Dictionary<string, PropertyInfo> properties = typeof(T).GetProperties()
                .Where(p => p.CanWrite)
                .ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            List<T> list = new List<T>();
            while (reader.Read()) {
                T item = new T();
                for (int i = 0; i < reader.FieldCount; i++) {
                    PropertyInfo property;
                    if (reader.IsDBNull(i) || !properties.TryGetValue(reader.GetName(i), out property)) continue;
                    object value = reader.GetValue(i);
                    // A Nullable<int> property converts to int, so a non-null value sets it just
                    // as it would set a plain int.
                    Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    // Enums take the stored number through Enum.ToObject. A string column can fill
                    // a Guid property. Other mismatches, such as an int column into a decimal
                    // property, go through Convert.ChangeType with the invariant culture.
                    if (type.IsEnum)
                        value = Enum.ToObject(type, value);
                    else if (type == typeof(Guid) && value is string)
                        value = new Guid((string)value);
                    else if (!type.IsInstanceOfType(value))
                        value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    property.SetValue(item, value, null);
                }
                list.Add(item);
            }
            return list;
        }
    }
}
