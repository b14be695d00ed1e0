using System;

namespace Infusion.CommonUtilities.Exceptions
{
    /// <summary>Raised by the server when what it is asked to do breaks one of its rules; the message says which.</summary>
    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}
