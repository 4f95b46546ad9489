// The server's texts (CMS): pages by id, lists by parent id, and brand texts by brand and section.
using RestaurantApp;
using RestaurantApp.Model;

namespace RestaurantServer
{
    public partial class Server
    {
        readonly List<CmsText> cmsTexts = Load<List<CmsText>>("cms.json");

        public Cms GetCms(int id) => cmsTexts.FirstOrDefault(query => query.Id == id)?.ToCms();

        /// <summary>The published texts under the parent, in their order.</summary>
        public List<Cms> GetCmsChildren(int parentId)
            => cmsTexts.Where(query => query.ParentId == parentId).OrderBy(query => query.Order).Select(query => query.ToCms()).ToList();

        public List<CmsBooking> GetBrandTexts(int brandId, string section)
            => cmsTexts.Where(query => query.BrandId == brandId && query.Section == section).OrderBy(query => query.Order)
                .Select(query => new CmsBooking { Text = query.Text }).ToList();

        class CmsText
        {
            public int Id { get; set; }
            public int ParentId { get; set; }
            public int Order { get; set; }
            public int BrandId { get; set; }
            public string Section { get; set; }
            public string Title { get; set; }
            public string Text { get; set; }
            public List<string> Images { get; set; } = new();

            public Cms ToCms() => new()
            {
                Id = Id,
                ParentId = ParentId,
                Titulo = Title,
                Texto = Text,
                Images = Images.Select(query => new Cms.CmsImage { Imagem = query }).ToList(),
            };
        }
    }
}
