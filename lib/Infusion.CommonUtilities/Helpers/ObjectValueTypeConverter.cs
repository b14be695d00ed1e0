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
    }
}
