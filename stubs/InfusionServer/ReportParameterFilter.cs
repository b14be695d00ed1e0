// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    /// <summary>
    /// Whether an entity falls under a label report's parameters. A parameter whose Code names a property of the entity
    /// selects on it: its Value (DBNull: no value), or its range from and to (as dates, or numbers where the field is one or
    /// the field and bound are all digits); the other parameters (quantity, layout...) select nothing. Entities are put in a
    /// field's order the same way, a text of digits before other texts.
    /// </summary>
    internal static class ReportParameterFilter
    {
        public static bool Selects(object entity, IEnumerable<DOReportParameter> parameters)
        {
            foreach (DOReportParameter parameter in parameters ?? Enumerable.Empty<DOReportParameter>())
            {
                var property = parameter.Code == null ? null : entity.GetType().GetProperty(parameter.Code);
                if (property == null)
                    continue;
                string value = Text(property.GetValue(entity, null));
                string wanted = Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(wanted) && value != wanted)
                    return false;
                if (parameter.Value is DBNull && property.GetValue(entity, null) != null)
                    return false;
                object field = property.GetValue(entity, null);
                if (!string.IsNullOrEmpty(parameter.RangeValueFrom) && Compare(field, value, parameter.RangeValueFrom) < 0)
                    return false;
                if (!string.IsNullOrEmpty(parameter.RangeValueTo) && Compare(field, value, parameter.RangeValueTo) > 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The entities in the order of the property's values, compared as a range bound is; of a text property the numbers
        /// before the other texts, no value as an empty text.
        /// </summary>
        public static IEnumerable<object> InOrderOf(IEnumerable<object> entities, PropertyInfo property)
        {
            return entities.OrderBy(entity => property.GetValue(entity, null), Comparer<object>.Create((field, other) =>
                property.PropertyType == typeof(string) && IsNumber(Text(field)) != IsNumber(Text(other)) ? (IsNumber(Text(field)) ? -1 : 1) : Compare(field, Text(field), Text(other))));
        }

        /// <summary>A text is a number only when it is all digits.</summary>
        private static bool IsNumber(string text)
        {
            return text.Length > 0 && text.All(c => c >= '0' && c <= '9');
        }

        private static string Text(object field)
        {
            return Convert.ToString(field, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// A field (and its text) against a bound given as text: as dates where the field is one, as numbers where the field is
        /// one or a text and the bound are all digits (the longer without its leading zeros the greater; equal numbers then by
        /// their text), else as text.
        /// </summary>
        private static int Compare(object field, string value, string bound)
        {
            DateTime date;
            if (field is DateTime && DateTime.TryParse(bound, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return ((DateTime)field).CompareTo(date);
            decimal number, boundNumber;
            if (!(field is string) && decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out number)
                && decimal.TryParse(bound, NumberStyles.Any, CultureInfo.InvariantCulture, out boundNumber))
                return number.CompareTo(boundNumber);
            string digits = value.TrimStart('0'), boundDigits = bound.TrimStart('0');
            int byNumber = !IsNumber(value) || !IsNumber(bound) ? 0
                : digits.Length != boundDigits.Length ? digits.Length.CompareTo(boundDigits.Length) : string.CompareOrdinal(digits, boundDigits);
            return byNumber != 0 ? byNumber : string.CompareOrdinal(value, bound);
        }
    }
}
