using System;

namespace Infusion.CommonUtilities.Exceptions
{
    /// <summary>A rule of the program refused what was asked; the message says why.</summary>
    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }

    /// <summary>The server refused the user's credentials or rights.</summary>
    [Serializable]
    public class SecurityException : Exception
    {
        public SecurityException(string message) : base(message) { }
    }

    /// <summary>The company database is older than the server and must be upgraded before logging in.</summary>
    [Serializable]
    public class DatabaseUpgradeException : Exception
    {
        public DatabaseUpgradeException(string message) : base(message) { }
    }
}
