namespace Infusion.BFProxy
{
    public partial interface IBFCommon
    {
        /// <summary>Whether a control link of the company's settings names the account.</summary>
        bool IsControlAccount(int accountID);
    }
}
