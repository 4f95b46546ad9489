/*
 * Shows a popup with a title, image, description and a closing button, and acts as its own binding
 * source. The constructor loads the XAML, binds the popup to itself, then fills the four
 * properties. Each property setter raises a change notification, so bound views refresh whenever a
 * value is assigned.
 */
using SelsaRio.Core;
using CommunityToolkit.Maui.Views;

namespace SelsaRio.Pages.PopUps;

public partial class MenuInfoPopUp : Popup
{
    private string _PopUp_Title;
    private string _PopUp_Description;
    private string _PopUp_ButtonText;
    /// <summary>
    /// Backing field for ImagePath.
    /// </summary>
    public string _ImagePath;

    public string PopUp_Title
    {
        get => _PopUp_Title;
        set
        {
            _PopUp_Title = value;
            OnPropertyChanged(nameof(PopUp_Title));
        }
    }

    public string PopUp_Description
    {
        get => _PopUp_Description;
        set
        {
            _PopUp_Description = value;
            OnPropertyChanged(nameof(PopUp_Description));
        }
    }

    public string PopUp_ButtonText
    {
        get => _PopUp_ButtonText;
        set
        {
            _PopUp_ButtonText = value;
            OnPropertyChanged(nameof(PopUp_ButtonText));
        }
    }

    public string ImagePath
    {
        get => _ImagePath;
        set
        {
            _ImagePath = value;
            OnPropertyChanged(nameof(ImagePath));
        }
    }

    private void ButtonClosePopup_Clicked(object sender, EventArgs e)
    {
        // Dismisses the popup when its button is clicked.
        Close();
    }

    public MenuInfoPopUp(string title, string imagePath, string description, string buttonText)
	{
		InitializeComponent();
        // Set before the properties are filled, so their change notifications reach the bound
        // views.
        BindingContext = this;
        PopUp_Title = title;
        PopUp_Description = description;
        PopUp_ButtonText = buttonText;
        ImagePath = imagePath;
	}
}
