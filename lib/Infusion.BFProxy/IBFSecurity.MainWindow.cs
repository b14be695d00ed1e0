namespace Infusion.BFProxy
{
    public partial interface IBFSecurity
    {
        /// <summary>Refuses (SecurityException) when no user is logged in through the server.</summary>
        void CheckSessionValid();
    }
}
