namespace TORVOVO.Core.Application
{
    /// <summary>
    /// When the user asked not to see the activation wizard again; stored by name in the user
    /// settings.
    /// </summary>
    public enum ActivationHideOption
    {
        Undefined,
        None,
        Always,
        NeverStart,
        IfMoreThen7daysLeft,
        IfMoreThen1dayLeft
    }
}
