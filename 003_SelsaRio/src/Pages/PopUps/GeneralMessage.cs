using SelsaRio.Pages.PopUps;
using SelsaRio.Resources.Localization;

namespace SelsaRio.Pages
{
    /// <summary>
    /// A message to the client with a title and an OK button.
    /// </summary>
    public class GeneralMessage : AlertPopUp
    {
        public GeneralMessage(string title, string message)
            : base(title, message, AppResources.General_Ok)
        {
        }
    }
}
