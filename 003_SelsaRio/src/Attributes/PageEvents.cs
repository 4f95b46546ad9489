namespace Restaurant.Attributes
{
    /// <summary>The pages the bottom menu opens.</summary>
    public enum DestinationPages
    {
        HomePage,
        MenuPage,
        CardPage,
        ProfilePage,
        ChallengePage,
    }

    /// <summary>
    /// What happened to the client that a page shows once: the final message of the order placed
    /// (pedido realizado), or null when there is none.
    /// </summary>
    public static class EventViewModel
    {
        public static string GetFinalMessageFromPedidoRealizado { get; set; }
    }

    /// <summary>The home page's events.</summary>
    public static class HomePage
    {
        /// <summary>Raised when a popup over the home page closes.</summary>
        public static event EventHandler PopupCloseEventSub;
    }

    /// <summary>An error to report: Throw shows it to the client, otherwise it is only traced.</summary>
    public class MenssageException
    {
        public Exception Exception { get; set; }
        public bool Throw { get; set; }
        public string Title { get; set; }
    }

    /// <summary>A function handed out by a page's rules, to be run by the page.</summary>
    public class DynamicHelper
    {
        public Func<Task> MethodToExecute { get; init; }
    }
}
