using RestaurantApp.Model;
using WinRestBooking;

namespace SelsaRio.Core;

public class ApplicationManager
{
    private static WinRestBookingManager instance;

    /// <summary>
    /// The connection to the restaurant's server, made on first use; reading it throws while the
    /// server cannot be reached, and the next read tries again.
    /// </summary>
    public static WinRestBookingManager Instance => instance ??= new WinRestBookingManager();

    /// <summary>The store the current order is for, set when its order type is chosen.</summary>
    public static StoreObject Store { get; set; }

    /// <summary>True while orders through the app are suspended.</summary>
    public static bool Application_Disable_Request { get; set; }
}
