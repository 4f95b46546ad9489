/*
 * Tests of the loyalty card pages on a simulated phone signed in as client 912345678. Each test
 * checks the screen against the in-process server. Between taps, some tests change that server's
 * account directly (a purchase, a new password, cleared movements) to see that a refresh follows
 * the change. The Phone collection keeps xUnit from running these tests alongside the other tests
 * in that collection.
 */
using RestaurantServer;
using SelsaRio.Pages.Card;
using SelsaRio.Pages.Coupons;

namespace SelsaRio.Tests;

[Collection("Phone")]
public class CardTests
{
    /// <summary>
    /// Expression-bodied, so each use looks the account up again on whatever Server.Current is at
    /// that moment.
    /// </summary>
    static Server.Account Client => Server.Current.FindAccount("912345678");

    [Fact]
    public void CardShowsNumberQrBalanceAndSavingsAndRefreshReloadsThem()
    {
        using var phone = ProfileTests.SignedIn("CardMainPage");
        // Earned 6,62 − used 1,50 + voucher 5,00; saved 1,50.
        Assert.Contains("[QR 912345678 29x29]", phone.WaitFor("Nº 912345678"));
        Assert.Contains("button \"10,12\"", phone.Screen);
        Assert.Contains("  1,50\n", phone.Screen);

        // Pays 10,00 and spends 2,00 of balance: earns 0,50.
        Server.Current.RecordPurchase(Client, "Selsa Rio Gaia", 10m, 2m);
        phone.Tap("Refresh_Button");
        // 8,62 is 10,12 − 2,00 + 0,50. The savings line grows by the 2,00 of balance spent, from
        // 1,50 to 3,50.
        Assert.Contains("button \"8,62\"", phone.Screen);
        Assert.Contains("  3,50\n", phone.Screen);

        // The password changed elsewhere ends this session: the server gives no balance or savings.
        Client.Password = "Outra2026";
        phone.Tap("Refresh_Button");
        Assert.Contains("button \"0,00\"", phone.Screen);
        Assert.DoesNotContain("  3,50\n", phone.Screen);
    }

    [Fact]
    public void VoucherCreditsItsValueOnceAndOtherCodesAreRefused()
    {
        using var phone = ProfileTests.SignedIn("CardMainPage");
        // Types the code unless it is null, then submits the entry. It returns the screen as it
        // was right after the submit, before the tap on "1".
        string Redeem(string code)
        {
            if (code != null)
                phone.Type("VoucherCode_Entry", code);
            phone.Enter("VoucherCode_Entry");
            var message = phone.Screen;
            phone.Tap("1");
            return message;
        }

        // With null nothing is typed, so the entry is submitted as it stands and refused.
        Assert.Contains("Não foi possível adicionar o vale", Redeem(null));
        // The spaces around the code do not stop it being accepted.
        Assert.Contains("O vale foi adicionado", Redeem(" VERAO10 "));
        phone.Tap("Refresh_Button");
        // 10,12 + 10,00 = 20,12.
        Assert.Contains("button \"20,12\"", phone.Screen);
        Assert.Contains("Não foi possível adicionar o vale", Redeem("VERAO10"));
        // The refused second use leaves the server's balance at 20,12.
        Assert.Equal(20.12m, Server.Balance(Client));
    }

    [Fact]
    public void MovementsShowStoreDateValueAndDiscountOrNoTransactions()
    {
        using var phone = ProfileTests.SignedIn("CardMainPage");
        phone.Tap("Transactions_Button");
        var screen = phone.WaitFor("Selsa Rio Gaia");
        // The Saldanha movement's block: store, 1,50, 18,50, then its date twelve days back in the
        // current culture's short date format.
        var saldanha = $"- Selsa Rio Saldanha\n    1,50\n    18,50\n    {DateTime.Today.AddDays(-12):d}";
        Assert.Contains(saldanha, screen);
        Assert.True(screen.IndexOf("Selsa Rio Gaia") < screen.IndexOf(saldanha));

        // Emptying the account's movements on the server is enough for a refresh to show the
        // no-records text.
        Client.Movements.Clear();
        phone.Tap("Refresh_Button");
        Assert.Contains("Não existem registos para mostrar.", phone.Screen);
        Assert.DoesNotContain("Selsa Rio", phone.Screen);
    }

    [Fact]
    public void BalancePageShowsTheBalanceInTheCard()
    {
        using var phone = ProfileTests.SignedIn("CardMainPage");
        phone.Tap("Balance_Button");
        var screen = phone.WaitFor("Saldo em cartão");
        Assert.Contains("button \"10,12\"", screen);
        Assert.Contains("Consulte aqui o saldo disponível no seu cartão.", screen);
    }

    [Fact]
    public void TabsAndBottomBarMoveBetweenTheCardPages()
    {
        using var phone = ProfileTests.SignedIn("CardMainPage");
        phone.Tap("Balance_Button");
        Assert.IsType<CardBalancePage>(phone.CurrentPage);
        phone.Tap("Transactions_Button");
        Assert.IsType<CardTransactionsPage>(phone.CurrentPage);
        phone.Tap("MyCard_Button");
        Assert.IsType<CardMainPage>(phone.CurrentPage);
        phone.Tap("Transactions_Button");
        phone.Tap("3");
        Assert.IsType<CardBalancePage>(phone.CurrentPage);
        phone.Tap("MyCard_Button");
        phone.Tap("MenuButton_Coupons");
        Assert.IsType<CouponsMainPage>(phone.CurrentPage);
        phone.Tap("MenuButton_Card");
        phone.Tap("Transactions_Button");
        phone.Tap("MenuButton_Coupons");
        Assert.IsType<CouponsMainPage>(phone.CurrentPage);
    }
}
