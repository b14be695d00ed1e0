// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.CommonUtilities.Exceptions;
using System.Linq;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFSecurity
    {
        public void CheckSessionValid()
        {
            if (_server.CurrentSession == null)
                throw new SecurityException("Your session is no longer valid. Please log in again.");
        }

        public void Logout(DOUserSession session)
        {
            if (session != null)
                KeepPreferences(session);
            if (_server.CurrentSession != null && session != null && _server.CurrentSession.SessionID == session.SessionID)
                _server.CurrentSession = null;
        }

        public void LockDatabase(DODatabase database)
        {
            Stored(database).IsLocked = true;
        }

        public void UnlockDatabase(DODatabase database)
        {
            Stored(database).IsLocked = false;
        }

        public bool IsLockedDatabase(DODatabase database)
        {
            return Stored(database).IsLocked;
        }

        private DODatabase Stored(DODatabase database)
        {
            return _server.Store.Table<DODatabase>().First(d => d.DatabaseKey == database.DatabaseKey);
        }
    }
}
