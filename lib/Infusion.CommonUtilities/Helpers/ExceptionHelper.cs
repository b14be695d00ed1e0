using System;
using System.Runtime.ExceptionServices;

namespace Infusion.CommonUtilities.Helpers
{
    public static class ExceptionHelper
    {
        /// <summary>Throws the exception on when it is of the given type, so that it reaches the handler meant for it.</summary>
        public static void CheckExceptionType(this Exception ex, Type exceptionType)
        {
            if (exceptionType.IsInstanceOfType(ex))
                ExceptionDispatchInfo.Capture(ex).Throw();
        }
    }
}
