using CommunityToolkit.Maui.Views;
using Restaurant.Attributes;
using Restaurant.Stores;
using SelsaRio.Classes;
using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using SelsaRio.Resources.Localization;
using WinRestBooking.Unified;

namespace SelsaRio.Pages.Order;

public partial class OrderFollowPage
{
    /// <summary>
    /// Traces every error; those marked Throw are shown to the client, one after the other.
    /// </summary>
    private async Task ExceptionHandling(List<MenssageException> messages)
    {
        foreach (var message in messages)
        {
            System.Diagnostics.Trace.TraceError(message.Title + ": " + message.Exception);
            if (message.Throw)
                await this.ShowPopupAsync(new AlertPopUp(message.Title, message.Exception.Message, AppResources.General_Ok));
        }
    }

    private void SetLoadingBarVisible(bool visible)
    {
        Loading_Border.IsVisible = visible;
        Loading.IsRunning = visible;
    }

    private void CloseLoadingPopup(bool close)
    {
        if (close)
            SetLoadingBarVisible(false);
    }

    /// <summary>
    /// The overlay covers the page while the tapped menu cell's page opens; the cell takes no
    /// second tap.
    /// </summary>
    private void Loading_Visibility(object sender)
    {
        if (sender is VisualElement element)
            element.IsEnabled = false;
        SetLoadingBarVisible(true);
    }

    /// <summary>
    /// Opens the menu tab's page; once it is open, this page is left without the overlay and with
    /// its menu usable, for when it is shown again.
    /// </summary>
    private async void Raise_Tapped(DestinationPages destination)
    {
        await Utils.NavigateToPage(destination switch
        {
            DestinationPages.HomePage => "HighlightsPage",
            DestinationPages.MenuPage => "OrdersMapPage",
            DestinationPages.CardPage => "CardMainPage",
            DestinationPages.ChallengePage => "CouponsMainPage",
            _ => "ProfileMainPage",
        });

        SetLoadingBarVisible(false);
        foreach (var menuButton in new[] { MenuButton_Home, MenuButton_Order, MenuButton_Card, MenuButton_Coupons, MenuButton_Profile })
            menuButton.IsEnabled = true;
    }

    /// <summary>
    /// The rules of the order history: each function is handed out to be run on the page.
    /// </summary>
    private class OrdersHistoryPageRules
    {
        public enum eFunctions
        {
            GetOrdersHistory,
        }

        public DynamicHelper GetDynamicFunction(eFunctions function, object page) => function switch
        {
            eFunctions.GetOrdersHistory => new DynamicHelper { MethodToExecute = () => GetOrdersHistory((OrderFollowPage)page) },
            _ => throw new ArgumentOutOfRangeException(nameof(function)),
        };

        /// <summary>
        /// Loads the client's orders into OrderStore.TransactionItems, which raises its events when
        /// they changed, and shows them on the page with the header, or the no-transactions text.
        /// </summary>
        private static async Task GetOrdersHistory(OrderFollowPage page)
        {
            page.SetLoadingBarVisible(true);

            var orders = await Task.Run(() => ApplicationManager.Instance.LoyaltyManager.GetClientOrders());
            OrderStore.TransactionItems.Load(orders.DistinctBy(order => order.Number).ToDictionary(order => order.Number,
                order => new TransactionMovementDataTemplate(UnifiedUtils.GetCurrencyString(order.Total, "pt-PT"), order.Date.ToString("dd/MM/yyyy"), order.StoreName)));

            page.TransactionItems_CollectionView.ItemsSource = OrderStore.TransactionItems.Items;
            page.TransactionsHeader.IsVisible = OrderStore.TransactionItems.Count > 0;
            page.NoTransactions_Label.IsVisible = OrderStore.TransactionItems.Count == 0;

            page.SetLoadingBarVisible(false);
        }
    }
}
