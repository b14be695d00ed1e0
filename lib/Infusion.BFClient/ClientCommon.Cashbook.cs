/*
 * Asks Channel whether the account with the given ID is a control account and returns its bool
 * unchanged.
 */
namespace Infusion.BFClient
{
    public partial class ClientCommon
    {
        public bool IsControlAccount(int accountID)
        {
            return Channel.IsControlAccount(accountID);
        }
    }
}
