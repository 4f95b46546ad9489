namespace SelsaRio.Models.Card
{
    /// <summary>The client's loyalty card as the movements page reads it.</summary>
    public class CardData
    {
        public string Id { get; set; }
    }

    /// <summary>One movement of the card.</summary>
    public class TransactionHistory
    {
        public string Store_Name { get; set; }
        public DateTime Date { get; set; }
        public string Value { get; set; }
        public string Desconto { get; set; }
    }
}
