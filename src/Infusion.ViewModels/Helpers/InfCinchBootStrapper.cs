using System;
using System.Collections.Generic;
using System.Reflection;
using Cinch;

namespace Infusion.ViewModels.Helpers
{
    /// <summary>
    /// Helper bootstrapper class which performs the required procedures to Initialize / Bootstrap a Cinch MVVM application
    /// </summary>
    public static class InfCinchBootStrapper
    {
        /// <summary>
        /// Any failure during view or popup lookup resolution is rethrown as
        /// InvalidOperationException, with the original exception kept as the inner exception.
        /// </summary>
        public static void Initialise(IEnumerable<Assembly> assembliesToExamine)
        {
            try
            {
                //call the setup routines for conducting view<->viewmodel resolution
                ViewResolver.ResolveViewLookups(assembliesToExamine);
                PopupResolver.ResolvePopupLookups(assembliesToExamine);
            }

            catch (Exception ex)
            {
                throw new InvalidOperationException("Bootstrapper.Initialise() failed", ex);
            }
        }
    }
}
