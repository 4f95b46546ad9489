using System.Runtime.CompilerServices;

namespace Restaurant.Attributes
{
    public static class Constants
    {
        /// <summary>The message that asks for the open bottom sheet to close.</summary>
        public const string CloseBottomSheet = "CloseBottomSheet";
    }

    /// <summary>
    /// Messages between the app's parts: each subscriber's callbacks by message, kept only while the
    /// subscriber lives.
    /// </summary>
    public static class NotificationCenter
    {
        private static readonly ConditionalWeakTable<object, List<(string Message, Action<object> Callback)>> subscriptions = new();

        public static void Subscribe<T>(object subscriber, string message, Action<T> callback)
        {
            subscriptions.GetOrCreateValue(subscriber).Add((message, sender => callback((T)sender)));
        }

        /// <summary>Drops every subscription of the subscriber.</summary>
        public static void Unsubscribe(object subscriber)
        {
            subscriptions.Remove(subscriber);
        }
    }

    /// <summary>
    /// The bottom sheets: popups shown with popUpOptions, which Back cancels.
    /// </summary>
    public static class BT_Settings
    {
        private static CancellationTokenSource bottomSheets = new();

        public static CancellationToken popUpOptions => bottomSheets.Token;

        /// <summary>Cancels the bottom sheets shown so far; later ones are shown with new options.</summary>
        public static void Back()
        {
            bottomSheets.Cancel();
            bottomSheets = new CancellationTokenSource();
        }
    }
}
