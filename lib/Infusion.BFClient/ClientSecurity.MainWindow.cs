/*
 * Session and database-lock calls of ClientSecurity; each passes its argument to the same-named
 * Channel member, and only IsLockedDatabase returns a value.
 */
using Infusion.DataObjects.Transient;

namespace Infusion.BFClient
{
    public partial class ClientSecurity
    {
        public void CheckSessionValid()
        {
            Channel.CheckSessionValid();
        }

        public void Logout(DOUserSession session)
        {
            Channel.Logout(session);
        }

        /// <summary>
        /// Nothing here undoes the lock, so calling UnlockDatabase afterwards is left to the
        /// caller.
        /// </summary>
        public void LockDatabase(DODatabase database)
        {
            Channel.LockDatabase(database);
        }

        public void UnlockDatabase(DODatabase database)
        {
            Channel.UnlockDatabase(database);
        }

        public bool IsLockedDatabase(DODatabase database)
        {
            return Channel.IsLockedDatabase(database);
        }
    }
}
