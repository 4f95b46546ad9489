// The server's side of the home tab: each client's inbox messages, the surveys, and the rating of a
// visit (a movement of the client's card) given in answer to a survey question.
using RestaurantApp;
using RestaurantApp.Model;

namespace RestaurantServer
{
    public partial class Server
    {
        readonly List<InboxText> inbox = LoadInbox();
        readonly List<Survey> surveys = Load<List<Survey>>("survey.json");

        /// <summary>The data's inbox messages, with their dates counted back from today.</summary>
        static List<InboxText> LoadInbox()
        {
            var messages = Load<List<InboxText>>("inbox.json");
            messages.ForEach(query => query.Date = DateTime.Today.AddDays(-query.DaysAgo) + query.Time);
            return messages;
        }

        Account SignedIn(string token) => SessionAccount(token) ?? throw new InvalidOperationException("No client is signed in.");

        /// <summary>The signed-in client's messages, newest first.</summary>
        public List<InboxMessage> GetInboxMessages(string token)
        {
            var card = SignedIn(token).Card.CodCartao;
            return inbox.Where(query => query.Card == card).OrderByDescending(query => query.Date)
                .Select(query => new InboxMessage { MessageID = query.Id, MessageText = query.Text, CreationDate = query.Date, LinkPathIcon = query.LinkPathIcon })
                .ToList();
        }

        /// <summary>Takes the message out of the signed-in client's inbox; false when it is not there.</summary>
        public bool ArchiveInboxMessage(string token, long messageId)
        {
            var card = SignedIn(token).Card.CodCartao;
            return inbox.RemoveAll(query => query.Card == card && query.Id == messageId) > 0;
        }

        public List<Pergunta> GetSurveyQuestions(int surveyId)
            => surveys.FirstOrDefault(query => query.Id == surveyId)?.Questions
                .Select(query => new Pergunta { Id = query.Id, Tipo = query.Type }).ToList() ?? new List<Pergunta>();

        /// <summary>
        /// The visits on the signed-in client's card (its movements) since the date, newest first,
        /// with the client's rating of each (0 while not rated); cardCode null means the client's own
        /// card.
        /// </summary>
        public List<LoyaltyTransaction> GetVisits(string token, string cardCode, DateTime from)
        {
            var account = SignedIn(token);
            if (cardCode != null && cardCode != account.Card.CodCartao)
                return new List<LoyaltyTransaction>();
            return account.Movements.Where(query => query.Date >= from).OrderByDescending(query => query.Date)
                .Select(query => new LoyaltyTransaction { COD_TRANSACCAO = query.Id, LOJA = query.Store, DATAHORA = query.Date, Valor_pago = query.Paid, Classificacao = query.Rating ?? 0 })
                .ToList();
        }

        /// <summary>
        /// Records the answers of the signed-in client: a rating question's answer (1 to 5) becomes
        /// the rating of the visit it names. An unknown question or visit is refused.
        /// </summary>
        public void SaveSurveyAnswers(string token, List<Resposta> answers)
        {
            var account = SignedIn(token);
            foreach (var answer in answers)
            {
                var question = surveys.SelectMany(query => query.Questions).Single(query => query.Id == answer.IDPergunta);
                var visit = account.Movements.Single(query => query.Id == answer.COD_TRANSACAO);
                if (question.Type == Pergunta.TipoPergunta.Classificacao && answer.Classificacao is >= 1 and <= 5)
                    visit.Rating = answer.Classificacao;
            }
        }

        class InboxText
        {
            public long Id { get; set; }

            /// <summary>The card of the client the message is for.</summary>
            public string Card { get; set; }

            public int DaysAgo { get; set; }
            public TimeSpan Time { get; set; }
            public DateTime Date { get; set; }
            public string Text { get; set; }

            /// <summary>Where the message leads in the app: "AVAL" rating, "DSF" challenges, or none.</summary>
            public string LinkPathIcon { get; set; }
        }

        class Survey
        {
            public int Id { get; set; }
            public List<SurveyQuestion> Questions { get; set; } = new();
        }

        class SurveyQuestion
        {
            public int Id { get; set; }
            public Pergunta.TipoPergunta Type { get; set; }
        }
    }
}
