using SelsaRio.Core;
using SelsaRio.Models.Card;
using WinRestBooking.Unified;

namespace SelsaRio.Services.ConektaService
{
    /// <summary>The card and the movements of the signed-in client, through the loyalty manager.</summary>
    public static class AltCardService
    {
        /// <summary>
        /// The card kept with the session when it is still the signed-in client's (the manager holds
        /// the session the token names); otherwise null.
        /// </summary>
        public static Task<CardData> BuscarDadosCartaoUsuarioExistente(string conektaCustomerId, string token)
            => Task.FromResult(conektaCustomerId == ApplicationManager.Instance.LoyaltyManager.Client?.CodCartao ? new CardData { Id = conektaCustomerId } : null);

        /// <summary>The signed-in client's card, or null.</summary>
        public static Task<CardData> BuscarDadosDoCartaoUsuario()
            => Task.FromResult(ApplicationManager.Instance.LoyaltyManager.Client is { } client ? new CardData { Id = client.CodCartao } : null);

        /// <summary>The card's movements of the last two years, newest first.</summary>
        public static Task<IEnumerable<TransactionHistory>> BuscarTodasTransacoes(string customerId)
            => Task.FromResult<IEnumerable<TransactionHistory>>(ApplicationManager.Instance.LoyaltyManager.GetTransactions(customerId, DateTime.Now.AddYears(-2))
                .Select(query => new TransactionHistory
                {
                    Store_Name = query.LOJA,
                    Date = query.DATAHORA,
                    Value = UnifiedUtils.GetCurrencyString(query.Valor_pago, "pt-PT", false),
                    Desconto = UnifiedUtils.GetCurrencyString(query.Desconto, "pt-PT", false),
                }).ToList());
    }
}
