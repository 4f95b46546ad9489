/*
 * Wraps content-management entries for display and loads them by parent id. Both the raw entries
 * and their wrappers are cached in static lists that each load overwrites.
 */
using SelsaRio.Core;
using RestaurantApp;
using System.Net;
using WinRestBooking;

namespace SelsaRio.Classes
{
    public class HighlightDataTemplate
    {
		public const string ImageScaleFit = "c_fit";
		/// <summary>
		/// Evaluates to "c_fit::HEIGHT".
		/// </summary>
		public const string ImageScaleFitHeight = ImageScaleFit + "::HEIGHT";
		public const string ImageScaleFill = "c_fill";

		public Cms CMS { get; private set; }

		public static List<HighlightDataTemplate> HighlightList { get; set; }

		/// <summary>
		/// Uses the last image, while ImagePath uses the first. With a single image both are the
		/// same, and a null image list gives null.
		/// </summary>
		public string DetailedImagePath => CMS.Images?.LastOrDefault()?.Imagem;

		public string ImagePath => CMS.Images?.FirstOrDefault()?.Imagem;

		public ImageSource MainHighlightImage => AndroidMediaManager.GetImageSource(CMS?.Images?.FirstOrDefault()?.Imagem, AndroidMediaManager.ImageSize.Reduced);

		public ImageSource ListHighlightImage =>  AndroidMediaManager.GetImageSource(CMS?.Images?.FirstOrDefault()?.Imagem, AndroidMediaManager.ImageSize.Reduced);

		public static List<Cms> CmsList { get; set; }

		public static int HomePageParent = 201;
		public static int PromotionsPageParent = 85;

		public string HighlightName => CMS.Titulo;

        public string HighlightDescription => WebUtility.HtmlDecode(CMS.Texto);

        public static async Task<List<HighlightDataTemplate>> GetHighlightList(int ParentId, bool refresh = false)
        {
			// Yields first so the caller gets a pending task before the synchronous fetch runs.
			await Task.Yield();

			WinRestBookingManager appManager = ApplicationManager.Instance;

			CmsList = appManager.LoyaltyManager.GetCMS(ParentId, refresh);
			// A null fetch result leaves both lists null, and null is returned.
			HighlightList = CmsList?.Select(q => new HighlightDataTemplate(q)).ToList();

			return HighlightList;
		}

        public HighlightDataTemplate(Cms cms) => CMS = cms;
    }
}
