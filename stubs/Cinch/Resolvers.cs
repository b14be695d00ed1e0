// Stand-in for the Cinch MVVM library (not served by any registry), written from this project's callers.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Cinch
{
    /// <summary>Names the window type that a popup key opens.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class PopupNameToViewLookupKeyMetadataAttribute : Attribute
    {
        public PopupNameToViewLookupKeyMetadataAttribute(string popupName, Type viewLookupKey)
        {
            PopupName = popupName;
            ViewLookupKey = viewLookupKey;
        }

        public string PopupName { get; private set; }
        public Type ViewLookupKey { get; private set; }
    }

    /// <summary>Names the view type that a workspace key shows.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ViewnameToViewLookupKeyMetadataAttribute : Attribute
    {
        public ViewnameToViewLookupKeyMetadataAttribute(string viewName, Type viewLookupKey)
        {
            ViewName = viewName;
            ViewLookupKey = viewLookupKey;
        }

        public string ViewName { get; private set; }
        public Type ViewLookupKey { get; private set; }
    }

    /// <summary>Finds the views that the given assemblies name by key.</summary>
    public static class ViewResolver
    {
        private static readonly Dictionary<string, Type> _views = new Dictionary<string, Type>();

        public static IDictionary<string, Type> Views
        {
            get { return _views; }
        }

        public static void ResolveViewLookups(IEnumerable<Assembly> assembliesToExamine)
        {
            foreach (Assembly assembly in assembliesToExamine)
                foreach (Type type in assembly.GetTypes())
                    foreach (ViewnameToViewLookupKeyMetadataAttribute attribute in type.GetCustomAttributes(typeof(ViewnameToViewLookupKeyMetadataAttribute), true))
                        _views[attribute.ViewName] = attribute.ViewLookupKey;
        }
    }
}
