// Stand-in for the restaurant chain's client library: the client's inbox.
using RestaurantApp.Model;

namespace RestaurantApp
{
    public partial class Manager
    {
        public List<InboxMessage> GetInboxMessages(bool refresh) => throw new NotImplementedException();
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

        public void ArchiveMessage(Manager manager)
        {
            throw new NotImplementedException();
        }
    }
}
