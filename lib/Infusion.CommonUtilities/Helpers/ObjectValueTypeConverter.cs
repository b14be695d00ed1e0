using System;
using System.Globalization;

namespace Infusion.CommonUtilities.Helpers
{
    /// <summary>Turns values into the text that settings keep.</summary>
    public static class ObjectValueTypeConverter
    {
        public static string ConvertToString(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The value of the type that the text of a setting holds (an enum by its name or number).</summary>
        public static object GetObjectFromString(string value, Type type)
        {
            if (type.IsEnum)
                return Enum.Parse(type, value, true);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
