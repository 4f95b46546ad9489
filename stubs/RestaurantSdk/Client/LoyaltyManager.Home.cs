// Stand-in for the restaurant chain's client library: the client's visits and their rating.
using RestaurantServer;

namespace RestaurantApp.Loyalty
{
    public partial class LoyaltyManager
    {
        public IEnumerable<Pergunta> GetSurveyQuestions(int surveyId) => Server.Current.GetSurveyQuestions(surveyId);

        /// <summary>The visits on the card (null: the signed-in client's) since the date, with their ratings.</summary>
        public List<LoyaltyTransaction> GetTransactionsWithItemsDetails(string cardCode, DateTime from) => Server.Current.GetVisits(manager.SessionToken, cardCode, from);

        public void SendSurveyResponse(List<Resposta> answers) => Server.Current.SaveSurveyAnswers(manager.SessionToken, answers);
    }
}
