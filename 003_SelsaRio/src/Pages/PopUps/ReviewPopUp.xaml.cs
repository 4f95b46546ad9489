/*
 * A star-rating popup for one transaction. Tapping a star sets Counter from that button's command
 * parameter, and Counter's setter raises change notifications for all five star images and the Yes
 * button so their bindings refresh. Yes reports the chosen Counter and No reports 0, each with the
 * transaction id, through PopupButtonClicked, and then the popup closes.
 */
using SelsaRio.Classes;
using System.ComponentModel;

namespace SelsaRio.Pages.PopUps;

public partial class ReviewPopUp : CommunityToolkit.Maui.Views.Popup, INotifyPropertyChanged
{
    private int counter;

    public event EventHandler<PopupEventArgs> PopupButtonClicked;

    public long Transaction_id { get; set; }

    public int Counter
    {
        get => counter;
        set
        {
            // Skipping equal values avoids raising seven notifications when the same star is
            // tapped again.
            if (counter != value)
            {
                counter = value;
                OnPropertyChanged(nameof(Counter));
                OnPropertyChanged(nameof(Star1ImageSource));
                OnPropertyChanged(nameof(Star2ImageSource));
                OnPropertyChanged(nameof(Star3ImageSource));
                OnPropertyChanged(nameof(Star4ImageSource));
                OnPropertyChanged(nameof(Star5ImageSource));
                OnPropertyChanged(nameof(ButtonYesIsEnabled));
            }
        }
    }

    /// <summary>
    /// Yes stays disabled until a star is chosen, so a rating of 0 can only come from No.
    /// </summary>
    public bool ButtonYesIsEnabled => Counter > 0;

    /// <summary>
    /// For example, with Counter at 3, stars one to three show "review_star" and stars four and
    /// five show "ratingstar_black".
    /// </summary>
    public string Star1ImageSource => Counter < 1 ? "ratingstar_black" : "review_star";
    public string Star2ImageSource => Counter < 2 ? "ratingstar_black" : "review_star";
    public string Star3ImageSource => Counter < 3 ? "ratingstar_black" : "review_star";
    public string Star4ImageSource => Counter < 4 ? "ratingstar_black" : "review_star";
    public string Star5ImageSource => Counter < 5 ? "ratingstar_black" : "review_star";

    private void OnImageButtonClicked(object sender, EventArgs e)
    {
        // A missing or non-numeric parameter leaves Counter unchanged.
        if (sender is ImageButton button && int.TryParse(button.CommandParameter as string, out int count))
        {
            Counter = count;
        }
    }

    private void ButtonReviewNo_Clicked(object sender, EventArgs e)
    {
        if( sender is Button button)
        {
            button.IsEnabled = false;
        }
        PopupButtonClicked?.Invoke(this, new(0, Transaction_id));
        Close();
    }

    private void ButtonReviewYes_Clicked(object sender, EventArgs e)
    {
        if (sender is Button button)
        {
            button.IsEnabled = false;
        }
        PopupButtonClicked?.Invoke(this, new(Counter, Transaction_id));
        Close();
    }

    public ReviewPopUp(long transaction_id)
    {
        Transaction_id = transaction_id;
        InitializeComponent();
        // Only the two buttons close it, so the page always hears back and clears its overlay.
        CanBeDismissedByTappingOutsideOfPopup = false;
        // The XAML bindings resolve against this popup's own properties.
        this.BindingContext = this;
    }
}
