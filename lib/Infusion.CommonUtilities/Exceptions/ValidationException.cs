using System;

namespace Infusion.CommonUtilities.Exceptions
{
    /// <summary>Raised by the server when a request breaks a business rule; its message is for the user.</summary>
    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}
