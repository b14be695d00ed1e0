using System;

namespace Infusion.CommonUtilities
{
    public static class GlobalConstants
    {
        /// <summary>The earliest date the database keeps: a date field holding it is empty.</summary>
        public static readonly DateTime MinimumDate = new DateTime(1900, 1, 1);

        /// <summary>The latest date the database keeps.</summary>
        public static readonly DateTime MaximumDate = new DateTime(9999, 12, 31);
    }
}
