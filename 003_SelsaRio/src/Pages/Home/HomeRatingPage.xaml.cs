/*
 * Lists the customer's recent unrated loyalty transactions and lets them rate each one through a
 * popup. Each load reads the rating question of survey 13 and the transactions on a background
 * thread. It keeps the transactions from the last five days that have no positive rating and binds
 * them to the collection on the UI thread. A rating above zero is sent as a survey answer tied to
 * both the transaction and the question, and then the list is reloaded. The loading overlay goes
 * on before each load, popup or navigation, and goes off when the load or popup finishes.
 */
#region

using SelsaRio.Classes;
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using SelsaRio.Resources.Localization;
using CommunityToolkit.Maui.Views;
using static SelsaRio.MauiProgram;
using Microsoft.Maui.Graphics;

#endregion

namespace SelsaRio.Pages.Home;

public partial class HomeRatingPage : ContentPage
{
    /// <summary>
    /// The rating-type question of this survey supplies the question id sent with every answer.
    /// </summary>
    private const int SurveyID = 13;
    List<ReviewModel> ReviewModels { get; set; }
    /// <summary>
    /// Set by each load. It stays null if the survey has no rating question, and saving then ends
    /// in the error popup.
    /// </summary>
    private RestaurantApp.Pergunta ReviewData { get; set; }

    private async Task LoadDataAsync()
    {
        List<RestaurantApp.LoyaltyTransaction> transactions = null;

        await Task.Delay(500);

        // Both calls run off the UI thread, and their results are used only after this await.
        await Task.Run(() =>
        {
            ReviewData = ApplicationManager.Instance.LoyaltyManager.GetSurveyQuestions(SurveyID)?.FirstOrDefault(query => query.Tipo == RestaurantApp.Pergunta.TipoPergunta.Classificacao);

            transactions = 
                ApplicationManager.Instance.LoyaltyManager?.GetTransactionsWithItemsDetails(null, new DateTime(2018, 1, 1));
        });

        // A new list on each load, so rebinding ItemsSource replaces the old rows.
        ReviewModels = new List<ReviewModel>();

        // A null transactions list (no loyalty manager or no answer) lists nothing.
        foreach (var transaction in transactions ?? new List<RestaurantApp.LoyaltyTransaction>())
        {
            // Keeps visits from the last five days that are not yet rated. For example, at noon
            // one dated noon four days ago with rating 0 is listed, but one from six days ago is
            // not.
            if (transaction.DATAHORA >= DateTime.Now.AddDays(-5) && transaction?.Classificacao <= 0)
            {
                ReviewModels.Add(new ReviewModel(transaction));
            }
        }

        ApplyData();

        // Ends both the pull-to-refresh spinner and the overlay, whichever of them started the
        // load.
        Dispatcher.Dispatch(() =>
        {
            RefreshViewControl.IsRefreshing = false;
            TurnOffLoadingOverlay();
        });
    }

    private void ApplyData()
    {
        // After the awaits this may run off the UI thread, so the binding is moved to the UI
        // thread when needed.
        if (Dispatcher.IsDispatchRequired)
        {
            Dispatcher.Dispatch(() =>
            {
                ReviewCollection.ItemsSource = ReviewModels;
            });
        }
        else
        {
            ReviewCollection.ItemsSource = ReviewModels;
        }
    }

    private void EnableLoadingOverlay()
    {
        Loading_Border.IsVisible = true;
        Loading.IsRunning = true;
    }

    private void TurnOffLoadingOverlay()
    {
        Loading_Border.IsVisible = false;
        Loading.IsRunning = false;
    }

    private async Task SaveReviewAsync(PopupEventArgs e)
    {
        try
        {
            // Sends one answer per rating, with an empty free-text field.
            var answers = new List<RestaurantApp.Resposta>()
            {
                new RestaurantApp.Resposta()
                {
                    COD_TRANSACAO = e.Transaction_id,
                    IDPergunta = ReviewData.Id,
                    Classificacao = e.Classification,
                    RespostaLivre = ""
                }
            };

            await Task.Run(() =>
            {
                ApplicationManager.Instance.LoyaltyManager.SendSurveyResponse(answers);
            });
        }
        catch (Exception error)
        {
            // The rating was not saved: the customer is told, and the reload lists the visit again.
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Communication_Error_message, AppResources.General_Ok));
        }
    }

    /// <summary>
    /// A classification of zero or less skips saving and only removes the overlay that was shown
    /// when the popup opened.
    /// </summary>
    private async void OnPopupButtonClicked(object sender, PopupEventArgs e)
    {
        // Load
        if (e.Classification > 0)
        {
            Dispatcher.Dispatch(EnableLoadingOverlay);

            // The reload waits until sending finishes, so the list is rebuilt after the answer has
            // gone out.
            await SaveReviewAsync(e);
            await LoadDataAsync();
        }

        Dispatcher.Dispatch(TurnOffLoadingOverlay);
    }

    private async void BackArrow_Clicked(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(EnableLoadingOverlay);

        // Disabled while navigating so that repeated taps do not start a second navigation.
        Back_Arrow.IsEnabled = false;
        await Core.Utils.NavigateToPage("HighlightsPage");
        Back_Arrow.IsEnabled = true;
    }

    private async void Notifications_Menu_Button_Clicked(object sender, EventArgs e)
    {
        Dispatcher.Dispatch(EnableLoadingOverlay);

        Notifications_Menu_Button.IsEnabled = false;
        await Core.Utils.NavigateToPage("HomeNotificationsPage", null, false, true);
        Notifications_Menu_Button.IsEnabled = true;
    }

    private async void ReviewButtonClicked_Event(object sender, EventArgs e)
    {
        if (sender is Button button)
        {
            if (button.BindingContext is ReviewModel model)
            {
                // Only rateable rows open the popup; for other rows nothing happens and no overlay
                // is shown.
                if (model.CanRate)
                {
                    Dispatcher.Dispatch(EnableLoadingOverlay);
                    var popup = new ReviewPopUp(model.Transaction.COD_TRANSACCAO);
                    // This handler saves the rating and reloads once the customer picks one.
                    popup.PopupButtonClicked += OnPopupButtonClicked;
                    await this.ShowPopupAsync(popup);
                }
            }
        }
    }

    private async void RefreshViewControlRefreshingEvent(object sender, EventArgs e)
    {
        await LoadDataAsync();
    }

    /// <summary>
    /// Each time the page appears, the list is reloaded behind the overlay.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        Dispatcher.Dispatch(EnableLoadingOverlay);

        await LoadDataAsync();
    }

    public HomeRatingPage()
    {
        InitializeComponent();
    }
}
