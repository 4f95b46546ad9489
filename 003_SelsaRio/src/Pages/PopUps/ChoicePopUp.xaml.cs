/*
 * Shows a title and description and reports the user's choice: the yes button closes with true and
 * the no button with false. The constructor binds the popup to itself, so the XAML reads the two
 * text properties.
 */
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics;

namespace SelsaRio.Pages.PopUps;

public partial class ChoicePopUp : Popup
{
    public string PopUp_Title
    {
        get => _PopUp_Title;
        set
        {
            _PopUp_Title = value;
            // The notification lets bound XAML show a title set after the popup is built.
            OnPropertyChanged(nameof(PopUp_Title));
        }
    }
    private string _PopUp_Title;

    public string PopUp_Description
    {
        get => _PopUp_Description;
        set
        {
            _PopUp_Description = value;
            OnPropertyChanged(nameof(PopUp_Description));
        }
    }
    private string _PopUp_Description;

    private async void ButtonYesPopUp_Clicked(object sender, EventArgs e)
    {
        // Esto supuestamente sirve para "Simular" que las opciones de SI y NO son un objeto Boolean
        Close(true);
    }

    private async void ButtonNoPopUp_Clicked(object sender, EventArgs e)
    {
        // The caller receives false as the popup's result.
        Close(false);
    }

    public ChoicePopUp(string title, string description)
	{
		InitializeComponent();

        // Tapping outside cannot close the popup without a choice.
        CanBeDismissedByTappingOutsideOfPopup = false;
        // Assigned before the texts, so their change notifications reach the bindings.
        BindingContext = this;

        // Datos
        PopUp_Title = title;
        PopUp_Description = description;
	}
}
