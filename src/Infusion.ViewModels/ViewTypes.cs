namespace Infusion.ViewModels
{
    /// <summary>The keys of the popup windows that the view models open through the UI visualizer.</summary>
    public static class ViewTypes
    {
        public const string GenericWindowView = "Common.GenericWindow";
        public const string EntityLookupSearchView = "Common.EntityLookupSearchView";
    }
}
