namespace Infusion.CommonUtilities
{
    /// <summary>The part of the program that an event or exception is logged under.</summary>
    public enum EventCategory
    {
        Unknown,
        UI,
        UserInterface,
        InformationalOnly,
        Handled
    }

    /// <summary>The module a screen belongs to.</summary>
    public enum InfusionModules
    {
        None,
        Common,
        Main
    }

    /// <summary>The kind of a toast notification.</summary>
    public enum NotificationType
    {
        News,
        Important,
        Update
    }

    /// <summary>A move through a list of entities.</summary>
    public enum EntityNavigation
    {
        First,
        Previous,
        Next,
        Last
    }
}
