using System.Runtime.Serialization;

namespace Infusion.DataObjects.Reporting
{
    /// <summary>A report that the user marked as a favourite, as the ribbon lists it.</summary>
    [DataContract]
    public class DOReportFavouriteContext
    {
        /// <summary>
        /// The report the user marked as a favourite, as the ribbon shows it.
        /// </summary>
        [DataMember] public DOReport Report { get; set; }
    }
}
