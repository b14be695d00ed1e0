using System;

namespace Infusion.CommonUtilities.Exceptions
{
    /// <summary>Raised when what the user entered is not valid; its message tells the user what to mend.</summary>
    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}
