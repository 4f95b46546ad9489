/*
 * Drives a signed-in phone on the coupons page and checks each challenge's text, points and
 * progress bar. It then records a purchase directly on the server and pulls to refresh, so the
 * page has to reload the client's progress. It also checks the challenge details page and its
 * image, and checks ChallengeModel's progress ratio on its own.
 */
using RestaurantApp;
using RestaurantServer;
using SelsaRio.Classes;
using SelsaRio.Core;
using SelsaRio.Pages.Coupons;

namespace SelsaRio.Tests;

[Collection("Phone")]
public class CouponTests
{
    [Fact]
    public void ChallengesShowTheProgressOfTheClientsActivityAndRefreshReloadsIt()
    {
        using var phone = ProfileTests.SignedIn("CouponsMainPage");
        var screen = phone.WaitFor("Cliente habitual");
        Assert.Contains("\"Cliente habitual | Oferta: | 50 pts | Progresso | 5 | /10\"\n    progress 50%", screen);
        // 132 of 200 gives 0.66, which the bar shows as 66%.
        Assert.Contains("\"Gastar 200 € | Oferta: | 100 pts | Progresso | 132 | /200\"\n    progress 66%", screen);
        Assert.Contains("\"Fã do Colombo | Oferta: | 20 pts | Progresso | 2 | /2\"\n    progress 100%", screen);

        // An 80 € purchase at the Colombo store moves the visits from 5 to 6, the spend from 132
        // to 212 and the Colombo visits from 2 to 3. A bar whose current value has passed its
        // target stays at 100%.
        Server.Current.RecordPurchase(Server.Current.FindAccount("912345678"), "Selsa Rio Colombo", 80m, 0m);
        phone.Refresh("RefreshViewControl");
        Assert.Contains("Progresso | 6 | /10\"", phone.Screen);
        Assert.Contains("Progresso | 212 | /200\"\n    progress 100%", phone.Screen);
        Assert.Contains("Progresso | 3 | /2\"\n    progress 100%", phone.Screen);
    }

    [Fact]
    public void TappingAChallengeShowsItsDetailsAndBackReturns()
    {
        using var phone = ProfileTests.SignedIn("CouponsMainPage");
        phone.WaitFor("Gastar 200 €");
        // The wait for the spending description confirms that element 3 is the spending challenge.
        phone.Tap("3");
        var screen = phone.WaitFor("Acumule 200 € em compras");
        Assert.Contains("Gastar 200 €\n  Oferta:\n  100 pts\n  progress 66%\n  Progresso\n  132\n  /200", screen);
        var image = ((CouponDetailsPage)phone.CurrentPage!).FindByName<CustomImage>("custom_Image");
        Assert.Equal("https://media.selsario.pt/challenges/gastar-200.png?size=reduced", ((UriImageSource)image.Source).Uri.ToString());

        phone.Tap("Back_Arrow");
        Assert.IsType<CouponsMainPage>(phone.CurrentPage);
    }

    /// <summary>
    /// 5 of 10 gives 0.5, 3 of 2 stays at 1.0, and a zero target yields 0.0.
    /// </summary>
    [Theory]
    [InlineData(5, 10, 0.5)]
    [InlineData(3, 2, 1.0)]
    [InlineData(0, 0, 0.0)]
    public void ProgressIsCurrentOverTargetAndStaysFull(int current, int target, double progress)
        => Assert.Equal(progress, new ChallengeModel(new LoyaltyChallenge { Current = current, Target = target }).ChallengeProgress);
}
