using SelsaRio.Models.Card;

namespace SelsaRio.Services.ConektaService
{
    /// <summary>The card and the movements of the signed-in client, through the loyalty manager.</summary>
    public static class AltCardService
    {
        public static Task<CardData> BuscarDadosCartaoUsuarioExistente(string conektaCustomerId, string token)
            => throw new NotImplementedException();

        public static Task<CardData> BuscarDadosDoCartaoUsuario()
            => throw new NotImplementedException();

        public static Task<IEnumerable<TransactionHistory>> BuscarTodasTransacoes(string customerId)
            => throw new NotImplementedException();
    }
}
