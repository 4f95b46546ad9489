/*
 * A popup that lets the user enter or confirm a tax number, then reports the result to whoever
 * subscribes to PopupButtonClicked and closes itself. Whether the confirm button is enabled is
 * recomputed each time TaxNumber changes. Cancelling reports an empty string, and confirming
 * reports the trimmed number.
 */
using SelsaRio.Classes;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SelsaRio.Pages.PopUps;

public partial class OrderTaxNumber : Popup, INotifyPropertyChanged
{
    public event EventHandler<PopupEventArgs>? PopupButtonClicked;

    string taxNumber;
    public string TaxNumber
    {
        get => taxNumber;
        set
        {
            if (taxNumber != value)
            {
                taxNumber = value;
                OnPropertyChanged(nameof(TaxNumber));
                // ButtonConfirmIsEnabled has no setter, so its change is raised here to make
                // bindings read it again.
                OnPropertyChanged(nameof(ButtonConfirmIsEnabled));
            }
        }
    }

    public bool ButtonConfirmIsEnabled
    {
        // Trimmed lengths up to 9 pass, so "  12345  " is enabled, and so is a value made only of
        // spaces.
        get => !string.IsNullOrEmpty(TaxNumber) && TaxNumber.Trim().Length <= 9;
    }

    private void ButtonNo_Clicked(object sender, EventArgs e)
    {
        if (sender is Button button)
        {
            // Disabling the tapped button blocks further taps before the popup closes.
            button.IsEnabled = false;
        }

        PopupButtonClicked?.Invoke(this, new PopupEventArgs(String.Empty));
        Close();
    }

    private void ButtonConfirm_Clicked(object sender, EventArgs e)
    {
        if (sender is Button button)
        {
            button.IsEnabled = false;
        }

        PopupButtonClicked?.Invoke(this, new PopupEventArgs(taxNumber.Trim()));
        Close();
    }

    public OrderTaxNumber(string tax_number)
    {
        // The value is set before BindingContext is assigned, so the bindings pick it up as their
        // initial value.
        TaxNumber = tax_number;

        InitializeComponent();
        BindingContext = this;
    }
}
