/*
 * Holds the program's English texts keyed by id and returns the text for an id from whichever
 * dictionary the caller passes in.
 */
using System.Collections.Generic;

namespace Infusion.CommonUtilities.Globalisation
{
    /// <summary>The program's texts by id, one dictionary per language.</summary>
    public static class GlobalisationHelper
    {
        /// <summary>The English texts.</summary>
        public static readonly IDictionary<string, string> EnglishDictionary = new Dictionary<string, string>
        {
            { "LocalText.AddTaxGroup", "Add Tax Group" },
            { "LocalText.EditTaxGroup", "Edit Tax Group" },
            { "LocalText.AddTaxRate", "Add Tax Rate" },
            { "LocalText.EditTaxRate", "Edit Tax Rate" },
            { "LocalText.AddTaxRegion", "Add Tax Region" },
            { "LocalText.EditTaxRegion", "Edit Tax Region" }
        };

        /// <summary>
        /// The caller picks the language by passing its dictionary, for example EnglishDictionary
        /// with "LocalText.AddTaxRate" gives "Add Tax Rate".
        /// </summary>
        public static string GetResourceStringById(IDictionary<string, string> dictionary, string id)
        {
            // The indexer has no fallback, so an id missing from the dictionary throws
            // KeyNotFoundException.
            return dictionary[id];
        }
    }
}
