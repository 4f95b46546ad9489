using Restaurant.Attributes;

namespace SelsaRio.Model
{
    /// <summary>
    /// A page of the app by its type name, as the sender of the messages of NotificationCenter.
    /// </summary>
    public class Page
    {
        public Page(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>The page no longer takes the messages it subscribed to.</summary>
        public void UnAssignedEventViewModel(object page)
        {
            NotificationCenter.Unsubscribe(page);
        }
    }
}
