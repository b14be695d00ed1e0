using System;
using System.Runtime.ExceptionServices;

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
    }

    /// <summary>Raised by the server when a request breaks one of its business rules.</summary>
    [Serializable]
    public class InfusionException : Exception
    {
        public InfusionException(string message) : base(message) { }
    }

    /// <summary>Raised when what the user asked for is not allowed; the screens show its message as a warning.</summary>
    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}

namespace Infusion.CommonUtilities.Helpers
{
    public static class ExceptionHelper
    {
        /// <summary>Throws the exception on when it is of the given type, so that it reaches the handler meant for it.</summary>
        public static void CheckExceptionType(Exception ex, Type exceptionType)
        {
            if (exceptionType.IsInstanceOfType(ex))
                ExceptionDispatchInfo.Capture(ex).Throw();
        }
    }
}
