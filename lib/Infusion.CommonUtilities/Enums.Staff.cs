namespace Infusion.CommonUtilities
{
    /// <summary>The title of a person.</summary>
    public enum PartyTitle
    {
        None,
        Mr,
        Mrs,
        Miss,
        Ms,
        Dr
    }

    /// <summary>The kind of a phone number, which decides its input mask.</summary>
    public enum PhoneType
    {
        Home,
        Mobile,
        BusinessLand,
        Fax
    }

    /// <summary>The kind of a report: which list of reports it is shown in.</summary>
    public enum ReportType
    {
        StaffGeneral
    }
}
