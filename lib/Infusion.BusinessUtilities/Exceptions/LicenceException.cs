using System;

namespace Infusion.BusinessUtilities.Exceptions
{
    /// <summary>The licensing check refused: the message says why.</summary>
    [Serializable]
    public class LicenceException : Exception
    {
        public LicenceException(string message) : base(message) { }
    }

    /// <summary>No licence has been bought for the company.</summary>
    [Serializable]
    public class LicenceNotFoundException : LicenceException
    {
        public LicenceNotFoundException(string message) : base(message) { }
    }

    /// <summary>The company's licence has expired.</summary>
    [Serializable]
    public class LicenceExpiryException : LicenceException
    {
        public LicenceExpiryException(string message) : base(message) { }
    }

    /// <summary>The licensing server could not complete a registration.</summary>
    [Serializable]
    public class LicenceServerException : LicenceException
    {
        public LicenceServerException(string message) : base(message) { }
    }
}
