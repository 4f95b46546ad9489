// Stand-in for the restaurant chain's client library: the client's inbox.
using RestaurantApp.Model;
using RestaurantServer;

namespace RestaurantApp
{
    public partial class Manager
    {
        public List<InboxMessage> GetInboxMessages(bool refresh) => Server.Current.GetInboxMessages(SessionToken);
    }
}

namespace RestaurantApp.Model
{
    public class InboxMessage
    {
        public long MessageID { get; set; }
        public string MessageText { get; set; }
        public DateTime CreationDate { get; set; }
        public string LinkPathIcon { get; set; }

        /// <summary>Takes the message out of the signed-in client's inbox on the server.</summary>
        public void ArchiveMessage(Manager manager)
        {
            Server.Current.ArchiveInboxMessage(manager.SessionToken, MessageID);
        }
    }
}
