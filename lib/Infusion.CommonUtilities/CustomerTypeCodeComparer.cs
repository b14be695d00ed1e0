using System.Collections.Generic;

namespace Infusion.CommonUtilities
{
    /// <summary>
    /// Orders lookups by their Code, ordinally, so that entries such as "** All **" come first. The lookups live in
    /// Infusion.DataObjects, which builds on this assembly, so the Code is read by name.
    /// </summary>
    public class CustomerTypeCodeComparer : IComparer<object>
    {
        public int Compare(object x, object y)
        {
            return string.CompareOrdinal(Code(x), Code(y));
        }

        private static string Code(object lookup)
        {
            return lookup == null ? null : (string)lookup.GetType().GetProperty("Code").GetValue(lookup, null);
        }
    }
}
