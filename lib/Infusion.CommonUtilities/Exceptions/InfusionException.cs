using System;

namespace Infusion.CommonUtilities.Exceptions
{
    /// <summary>A failure of an Infusion operation that the screen reports to the user.</summary>
    [Serializable]
    public class InfusionException : Exception
    {
        public InfusionException(string message) : base(message) { }
    }
}
