/*
 * Modal popup that shows a caller-supplied title, description and button label, bound from its own
 * properties, and closes when the button is clicked.
 */
namespace SelsaRio.Pages.PopUps;

public partial class AlertPopUp : global::CommunityToolkit.Maui.Views.Popup
{
	private string _PopUp_Title;

	private string _PopUp_Description;

	private string _PopUp_ButtonText;

	public string PopUp_Title
	{
		get
		{
			return _PopUp_Title;
		}
		set
		{
			_PopUp_Title = value;
			OnPropertyChanged("PopUp_Title");
		}
	}

	public string PopUp_Description
	{
		get
		{
			return _PopUp_Description;
		}
		set
		{
			_PopUp_Description = value;
			OnPropertyChanged("PopUp_Description");
		}
	}

	public string PopUp_ButtonText
	{
		get
		{
			return _PopUp_ButtonText;
		}
		set
		{
			_PopUp_ButtonText = value;
			OnPropertyChanged("PopUp_ButtonText");
		}
	}

	private void ButtonClosePopup_Clicked(object sender, EventArgs e)
	{
		// Closes without passing a result.
		Close();
	}

	public AlertPopUp(string title, string description, string buttonText)
	{
		InitializeComponent();
		// The popup is its own binding context, so the XAML reads these properties and the
		// setters' change notifications update the views.
		BindingContext = this;
		PopUp_Title = title;
		PopUp_Description = description;
		PopUp_ButtonText = buttonText;
	}
}
