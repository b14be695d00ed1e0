using System;

namespace Infusion.CommonUtilities.Exceptions
{
    /// <summary>Raised when the server refuses a change that a business rule forbids; its message tells the user why.</summary>
    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}
