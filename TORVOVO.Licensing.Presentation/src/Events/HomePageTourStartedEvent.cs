namespace TORVOVO.Licensing.Presentation.Events
{
    /// <summary>Where the user started the home page tour from.</summary>
    public enum HomePageTourSource
    {
        WelcomeDialog,
        HelpMenu
    }

    /// <summary>Published when the user asks for the home page tour; the shell runs it.</summary>
    public class HomePageTourStartedEvent
    {
        public HomePageTourStartedEvent(HomePageTourSource source)
        {
            Source = source;
        }

        public HomePageTourSource Source { get; }
    }
}
