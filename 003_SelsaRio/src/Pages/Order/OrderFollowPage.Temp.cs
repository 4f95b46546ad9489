// TEMPORARY until OrderFollowPage's own files compile.
namespace SelsaRio.Pages.Order;
public partial class OrderFollowPage : ContentPage { }
