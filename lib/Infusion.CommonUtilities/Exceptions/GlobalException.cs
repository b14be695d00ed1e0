using System;

namespace Infusion.CommonUtilities.Exceptions
{
    /// <summary>An exception that no screen handles itself: it goes on to the program's global handler.</summary>
    [Serializable]
    public class GlobalException : Exception
    {
        public GlobalException(string message) : base(message) { }

        public GlobalException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>Raised when a record is locked by another user.</summary>
    [Serializable]
    public class RecordLockException : Exception
    {
        public RecordLockException(string message) : base(message) { }

        /// <summary>The user who holds the lock, and since when.</summary>
        public int UserID { get; set; }
        public DateTime OwnerSince { get; set; }
    }

    /// <summary>Raised by the server when a request breaks one of its business rules.</summary>
    [Serializable]
    public class InfusionException : Exception
    {
        public InfusionException(string message) : base(message) { }
    }
}
