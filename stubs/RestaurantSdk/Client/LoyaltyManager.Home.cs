// Stand-in for the restaurant chain's client library: the client's visits and their rating.
using RestaurantServer;

namespace RestaurantApp.Loyalty
{
    public partial class LoyaltyManager
    {
        public IEnumerable<Pergunta> GetSurveyQuestions(int surveyId) => throw new NotImplementedException();

        public List<LoyaltyTransaction> GetTransactionsWithItemsDetails(string cardCode, DateTime from) => throw new NotImplementedException();

        public void SendSurveyResponse(List<Resposta> answers) => throw new NotImplementedException();
    }
}
