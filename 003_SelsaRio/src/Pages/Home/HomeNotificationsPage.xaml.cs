/*
 * Shows the inbox notifications as a list. Messages are fetched on a background task, each is
 * wrapped in a NotificationMessageModel, and the list is bound to MessagesCollection. A loading
 * overlay is shown before every load and hidden when it finishes. Deleting a message archives it
 * and then reloads the list. Tapping a notification may open another page, chosen by the message's
 * LinkPathIcon.
 */
using SelsaRio.Classes;
using SelsaRio.Core;
using RestaurantApp.Model;
using System.Windows.Input;

namespace SelsaRio.Pages.Home;

public partial class HomeNotificationsPage : ContentPage
{
    List<NotificationMessageModel> MessageModels { get; set; }
	public ICommand DeleteCommand { get; }
    private void EnableLoadingOverlay()
    {
        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;

        DisableControls();
    }

    private void TurnOffLoadingOverlay()
    {
        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;

        EnableControls();
    }

    private void DisableControls()
    {
    }

    private void EnableControls()
    {
    }

    private async Task LoadData()
    {
        List<InboxMessage> messages = null;
        
        // The fetch runs on a thread-pool thread so the UI stays responsive while it waits.
        await Task.Run(() => 
        {
            messages = ApplicationManager.Instance.GetInboxMessages(true);
        });

        // If GetInboxMessages returns null, this stays null, and ApplyData then binds an empty
        // list instead.
        MessageModels = messages?.Select(query => new NotificationMessageModel(query)).ToList();

        ApplyData();

        // The spinner is stopped here too because the same load serves pull-to-refresh; without it
        // the RefreshView would keep spinning.
        Dispatcher.Dispatch(() =>
        {
            RefreshViewControl.IsRefreshing = false;
            TurnOffLoadingOverlay();
        });
    }

    private void ApplyData()
    {
        // This lets ApplyData be called from any thread while ItemsSource is still only set on the
        // UI thread.
        if (Dispatcher.IsDispatchRequired)
        {
            Dispatcher.Dispatch(() => MessagesCollection.ItemsSource = MessageModels ?? new List<NotificationMessageModel>());
        }
        else
        {
            MessagesCollection.ItemsSource = MessageModels ?? new List<NotificationMessageModel>();
        }
    }

    private async void BackArrow_Clicked(object sender, EventArgs e)
	{
        EnableLoadingOverlay();


        // Disabling the button while navigation is awaited blocks repeated taps from starting
        // several navigations.
        Back_Arrow.IsEnabled = false;

		await Core.Utils.NavigateToPage("HighlightsPage", null, false, false);

        Back_Arrow.IsEnabled = true;
	}

	private async void Rating_Menu_Button_Clicked(object sender, EventArgs e)
	{
        EnableLoadingOverlay();
        
        Rating_Menu_Button.IsEnabled = false;

		await Core.Utils.NavigateToPage("HomeRatingPage", null, false, true);

        Rating_Menu_Button.IsEnabled = true;
    }

    private async void OnDelete(NotificationMessageModel item)
    {
        Dispatcher.Dispatch(EnableLoadingOverlay);

        // Archiving completes before the reload, so LoadData rebinds the list from a fresh fetch.
        item.NotificationMessage.ArchiveMessage(ApplicationManager.Instance);

        await LoadData();
    }

    protected override async void OnAppearing()
	{
        base.OnAppearing();

        Dispatcher.Dispatch(EnableLoadingOverlay);

        await LoadData();
    }

    private async void RefreshViewControlRefreshingEvent(object sender, EventArgs e)
	{
		await LoadData();
	}

    private async void NotificationClicked_Event(object sender, EventArgs e)
	{
        if(sender is Button button && button.BindingContext is NotificationMessageModel message)
        {
            // Only these two codes lead anywhere; any other value does nothing and shows no
            // overlay.
            if (message.NotificationMessage.LinkPathIcon == "AVAL")
            {

                Dispatcher.Dispatch(EnableLoadingOverlay);
                
                await Core.Utils.NavigateToPage("HomeRatingPage", null, false, true);
            }
            else if (message.NotificationMessage.LinkPathIcon == "DSF")
            {
                Dispatcher.Dispatch(EnableLoadingOverlay);

                await Core.Utils.NavigateToPage("CouponsMainPage", null, false, false);
            }
        }
	}

    public HomeNotificationsPage()
	{
		InitializeComponent();
		DeleteCommand = new Command<NotificationMessageModel>(OnDelete);
		// The page is its own binding context so the XAML can bind to DeleteCommand.
		BindingContext = this;
    }
}
