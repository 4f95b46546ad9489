using SelsaRio.Core;
using SelsaRio.Pages.PopUps;
using CommunityToolkit.Maui.Views;
using RestaurantApp.Cart;
using RestaurantApp.Model;
using System;
using System.Linq;
using SelsaRio.Resources.Localization;

namespace SelsaRio.Pages.Order;

public partial class SibsCardPaymentPage : ContentPage
{
    public string SibsPayment_Url { get; set; }
    private DateTime OrderDateTime;

    public SibsCardPaymentPage()
    {
        InitializeComponent();
    }

    private async void LoadWebViewSIBS()
    {
        PaymentMethodStore sibsPayMethod = SelsaRio.Core.ApplicationManager.Store.PaymentMethods?.FirstOrDefault(query => query.MethodType == PaymentMethodStore.PayMethodType.SIBS_CARD);

        if (SelsaRio.Core.ApplicationManager.Instance.CurrentCart == null || sibsPayMethod == null)
            return;

        // One timestamp is shared by the payment URL and by the order placed later, keeping both
        // tied to the same order.
        OrderDateTime = DateTime.Now;


        // An invalid cart stops the load, as a missing cart or method does above: thrown inside
        // this async void method, the exception would end the app.
        if (SelsaRio.Core.ApplicationManager.Instance.CurrentCart.Validate(throwException: false) != ValidationResult.Valid)
            return;


        await Task.Run(() =>
        {
            SibsPayment_Url = SelsaRio.Core.ApplicationManager.Instance.CurrentCart.GetSibsURL(sibsPayMethod, OrderDateTime);
        });


        SibsPayment_WebView.Source = SibsPayment_Url;

        // Without a payment address the customer is told and taken back, as after a failed payment.
        if (string.IsNullOrWhiteSpace(SibsPayment_Url))
        {
            Loading.IsRunning = false;
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Payment_Error_Message, AppResources.General_Ok));
            Utils.NavigateToPage("..", null, false, isFullPage: false);
            return;
        }

        SibsPayment_WebView.IsVisible = true;

        Loading.IsRunning = false;

        // The handler is attached only after a URL exists, so an empty URL never triggers payment;
        // removing it first keeps one subscription when the page loads again.
        SibsPayment_WebView.Navigated -= WebViewSIBSNavigatedEvent;
        SibsPayment_WebView.Navigated += WebViewSIBSNavigatedEvent;
    }

    private async void PayWithSIBS()
    {
        ValidationResult result = default;

        await Task.Run(() =>
        {
            result = SelsaRio.Core.ApplicationManager.Instance.CurrentCart.OrderAndPaySibs( OrderDateTime);
        });

        if (result == ValidationResult.PROCESS_OK)
        {
            this.ShowPopup(new PaymentSuccessfulPopUp());
        }
        else
        {
            this.ShowPopup(new AlertPopUp(AppResources.General_ErrorTitle, AppResources.Payment_Error_Message, AppResources.General_Ok));
            // On failure the page goes back one level after the error popup is shown.
            Utils.NavigateToPage("..", null, false, isFullPage: false);
        }
    }

    private void ContentPage_Loaded(object sender, EventArgs e)
    {
        Loading.IsRunning = true;
        LoadWebViewSIBS();
    }

    private void WebViewSIBSNavigatedEvent(object sender, WebNavigatedEventArgs e)
    {
        // Any navigation whose URL contains this marker, in any letter case, counts as confirmed
        // payment and places the order.
        if (e.Url.ToUpperInvariant().Contains("CONFIRMSIBS"))
        {
            // The order is placed once: later confirmations find no handler.
            SibsPayment_WebView.Navigated -= WebViewSIBSNavigatedEvent;
            PayWithSIBS();
        }
    }

    private async void BackArrow_Clicked(object sender, EventArgs e)
    {
        var navigationStack = Shell.Current.Navigation.NavigationStack.ToArray();
        // The current page sits on top of the stack and the page below it is removed too, so the
        // order summary is reached without leaving either payment step behind; this needs at least
        // two pages on the stack.
        Shell.Current.Navigation.RemovePage(navigationStack[navigationStack.Count() - 1]);
        Shell.Current.Navigation.RemovePage(navigationStack[navigationStack.Count() - 2]);

        Utils.NavigateToPage("OrderSummaryPage", null, false, isFullPage: false);
    }
}
