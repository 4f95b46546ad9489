/*
 * Shows a popup whose title and description text bind to its own properties, and closes it with
 * true from the yes button or false from the no button, so the caller gets the user's choice as
 * the popup's result.
 */
using CommunityToolkit.Maui.Views;

namespace SelsaRio.Pages.PopUps;

public partial class LocationPermissionPopUp : Popup
{
    public LocationPermissionPopUp(string title, string description)
    {
        InitializeComponent();
        // The XAML binds to this instance, and each setter raises a change notification, so later
        // assignments also update the view.
        BindingContext = this;
        PopUp_Title = title;
        PopUp_Description = description;
    }

    private string _PopUp_Title;

    public string PopUp_Title
    {
        get => _PopUp_Title;
        set
        {
            _PopUp_Title = value;
            OnPropertyChanged(nameof(PopUp_Title));
        }
    }

    private string _PopUp_Description;

    public string PopUp_Description
    {
        get => _PopUp_Description;
        set
        {
            _PopUp_Description = value;
            OnPropertyChanged(nameof(PopUp_Description));
        }
    }

    private async void ButtonYesPopUp_Clicked(object sender, EventArgs e)
    {
        // The value passed to Close becomes the popup's result for the caller.
        Close(true);
    }

    private async void ButtonNoPopUp_Clicked(object sender, EventArgs e)
    {
        Close(false);
    }

}
