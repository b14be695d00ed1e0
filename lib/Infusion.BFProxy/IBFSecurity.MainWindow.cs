using Infusion.DataObjects.Transient;

namespace Infusion.BFProxy
{
    public partial interface IBFSecurity
    {
        /// <summary>Refuses (SecurityException) when no user is logged in through the server.</summary>
        void CheckSessionValid();

        /// <summary>Ends the user's session.</summary>
        void Logout(DOUserSession session);

        /// <summary>Locks the company database.</summary>
        void LockDatabase(DODatabase database);

        /// <summary>Unlocks the company database.</summary>
        void UnlockDatabase(DODatabase database);

        bool IsLockedDatabase(DODatabase database);
    }
}
