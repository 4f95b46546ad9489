// Stand-in for the restaurant chain's client library: the data objects the app reads, as the
// server sends them (see Server/ for where they come from).
namespace RestaurantApp
{
    public class Cms
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string Titulo { get; set; }
        public string Texto { get; set; }
        public List<CmsImage> Images { get; set; } = new();

        public class CmsImage
        {
            public string Imagem { get; set; }
        }
    }

    public class LoyaltyClient
    {
        public string CodCartao { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string Telemovel { get; set; }
        public string Contribuinte { get; set; }
        public DateTime? Dn { get; set; }
        public bool ACEITA_POLITICA_MARKETING { get; set; }
        public bool ACEITA_EMAIL_MARKETING { get; set; }
        public bool ACEITA_SMS_MARKETING { get; set; }
        public bool ACEITA_TELEFONE_MARKETING { get; set; }
        public bool ACEITA_POSTAL_MARKETING { get; set; }
        public bool APLICAR_RGPD { get; set; }
    }

    public class LoyaltyTransaction
    {
        public long COD_TRANSACCAO { get; set; }
        public string LOJA { get; set; }
        public DateTime DATAHORA { get; set; }
        public decimal Valor_pago { get; set; }
        public decimal Desconto { get; set; }
        public int? Classificacao { get; set; }
    }

    public class CardStatistic
    {
        public decimal Discount { get; set; }
    }

    public class LoyaltyChallenge
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public int Points { get; set; }
        public int Current { get; set; }
        public int Target { get; set; }
    }

    public class Pergunta
    {
        public enum TipoPergunta
        {
            Classificacao,
        }

        public int Id { get; set; }
        public TipoPergunta Tipo { get; set; }
    }

    public class Resposta
    {
        public long COD_TRANSACAO { get; set; }
        public int IDPergunta { get; set; }
        public int Classificacao { get; set; }
        public string RespostaLivre { get; set; }
    }
}

namespace RestaurantApp.GoogleMapPlaceAPI
{
    public class Location
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }
}

namespace RestaurantApp.Loyalty
{
    public enum ActiveVoucherResult
    {
        IsValid,
        IsNotValid,
    }

    public enum ChangePasswordResult
    {
        Success,
        GeneralError,
    }
}

namespace RestaurantApp.Model.UserLogin
{
    public enum UserRegisterResult
    {
        Success,
        UnknownError,
    }

    public class UserLoginRegister
    {
        public string Username { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string TaxID { get; set; }
        public string LoyaltyCard { get; set; }
        public string Password { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime? Birthdate { get; set; }
    }
}

namespace RestaurantApp.Model
{
    public class CmsBooking
    {
        public string Text { get; set; }
    }

}
