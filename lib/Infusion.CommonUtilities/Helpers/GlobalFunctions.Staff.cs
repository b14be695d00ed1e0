namespace Infusion.CommonUtilities.Helpers
{
    public static partial class GlobalFunctions
    {
        /// <summary>
        /// The input mask of a phone number of the kind in the country (0 a digit, 9 an optional digit);
        /// empty, so any entry goes, for a country without a known format.
        /// </summary>
        public static string GetPhoneMask(string countryName, PhoneType phoneType)
        {
            switch (countryName)
            {
                case "New Zealand":
                    return phoneType == PhoneType.Mobile ? "(000) 000-0099" : "(00) 000-0000";
                case "Australia":
                    return phoneType == PhoneType.Mobile ? "0000 000 000" : "(00) 0000 0000";
                default:
                    return string.Empty;
            }
        }
    }
}
