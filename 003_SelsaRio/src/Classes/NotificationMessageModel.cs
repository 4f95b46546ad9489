/*
 * Wraps one inbox message for display, giving its text (empty when absent) and its creation date
 * with the full month name.
 */
using RestaurantApp.Model;


namespace SelsaRio.Classes
{
    public class NotificationMessageModel
    {
        public InboxMessage NotificationMessage { get; private set; }
        public string Message { get { return this.NotificationMessage?.MessageText ?? ""; } }
        public string Date { get { return this.NotificationMessage?.CreationDate.ToString("dd MMMM yyyy"); } }

        public NotificationMessageModel(InboxMessage message)
        {
            NotificationMessage = message;
        }
    }
}
