using System.Net;
using SelsaRio.Core;

namespace SelsaRio.Models
{
    /// <summary>
    /// Server texts (CMS) with the legal content of the app, by id.
    /// </summary>
    public enum GeneralLegalContentTypeEnum
    {
        UserTerms = 199,
    }

    public class LegalContentTemplate
    {
        public int Id { get; set; }

        /// <summary>The text as HTML.</summary>
        public string Content { get; set; }

        /// <summary>The legal text with this CMS id, or null when the server has none.</summary>
        public static async Task<LegalContentTemplate> GetLegalContentModelAsync(int id)
        {
            var cms = await Task.Run(() => ApplicationManager.Instance.LoyaltyManager.GetCMSByID(id));
            return cms == null ? null : new LegalContentTemplate { Id = id, Content = WebUtility.HtmlDecode(cms.Texto) };
        }
    }
}
