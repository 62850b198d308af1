// The skin store: browsing, buying with the currency checks, equipping, the preview and expiry.
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

public class LobbyStoreTests : LobbyTest
{
    /// <summary>
    /// Enters the lobby, opens the store and waits up to 10 for the four skins on sale, which it
    /// returns.
    /// </summary>
    StoreSkinItem[] OpenStore()
    {
        EnterLobby();
        GoTo("StorePage");
        Until(() => All<StoreSkinItem>().Length == 4, 10);
        return All<StoreSkinItem>();
    }

    /// <summary>
    /// Finds a row by the name it shows, taken from the skin table for that id; Single requires
    /// each name to appear only once.
    /// </summary>
    static StoreSkinItem Item(int skinID)
    {
        return All<StoreSkinItem>().Single(i => i.m_SkinName.text == LocalResources.SkinTable.Get(skinID).Name);
    }

    [Fact]
    public void StoreListsTheSkinsOnSaleByPriority()
    {
        var items = OpenStore();
        Assert.Equal(new[] { "Neon", "Candy", "Ocean", "Tiger" }, items.Select(i => i.m_SkinName.text));
        // The first row, Neon, costs 300.
        Assert.Equal("300", items[0].m_CostNum.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.True(items.All(i => i.m_BuyState.activeSelf));
        // The coin label shows the starting gold of 1000.
        Assert.Equal("1000", Find<StoreUI>().m_CoinText.text);
    }

    [Fact]
    public void BuyingASkinAsksThenPaysAndOwnsIt()
    {
        OpenStore();
        Item(2).OnBuyClicked();
        Assert.Equal("BuySkinConfirm", Popup);
        Run("tap BuySkinConfirmUI.OnConfirmedClicked");
        WaitTip(string.Format(Localization.TipsBuySkinSucceed, "Tiger"));
        Assert.Null(Popup);
        // Tiger, skin 2, costs 500, so 1000 becomes 500 on the server, then on the coin label and
        // the owned state once the list refreshes.
        Assert.Equal(500, Me.Gold);
        Until(() => Item(2).m_OwnedState.activeSelf && Find<StoreUI>().m_CoinText.text == "500");
    }

    [Fact]
    public void EachCurrencyIsCheckedBeforeBuying()
    {
        // With every starting balance at zero, each buy is refused in the client. The tips show
        // that skins 2, 3 and 4 are priced in coins, diamonds and coupons, in that order.
        Server.Settings.StartGold = 0;
        Server.Settings.StartDiamonds = 0;
        Server.Settings.StartCoupons = 0;
        OpenStore();
        Item(2).OnBuyClicked();
        Item(3).OnBuyClicked();
        Item(4).OnBuyClicked();
        Assert.Equal(new[] { Localization.Coin, Localization.Diamond, Localization.Coupon }.Select(c => string.Format(Localization.TipsNoEnoughMoney, c)), Tips);
        Assert.Null(Popup);
        Idle();
        // After Idle, msg id 30005 must never have reached the server, since no purchase request
        // was sent.
        Assert.DoesNotContain(30005, Calls);
    }

    [Fact]
    public void EquippingAnOwnedSkinMakesItTheOneInUse()
    {
        OpenStore();
        // Each row is picked by the skin name it shows, as a finger picks it.
        foreach (var skin in new[] { 5, 3 })
        {
            string name = LocalResources.SkinTable.Get(skin).Name;
            Assert.Equal("ok", Run("tap " + name + ":StoreSkinItem.OnBuyClicked"));
            Run("tap BuySkinConfirmUI.OnConfirmedClicked");
            // Skin 5 is bought and put in use first, then skin 3, so the second pass also shows
            // the skin in use moving from one to another.
            Until(() => Item(skin).m_OwnedState.activeSelf);
            Assert.Equal("ok", Run("tap " + name + ":StoreSkinItem.OnUseClicked"));
            Until(() => Item(skin).m_UsingState.activeSelf && Item(skin).m_IsHighlight);
            Assert.Equal(skin, Me.Skin);
            Assert.Equal(skin, LocalPlayerDatabase.PlayerInfo.currentSkin.skinID);
        }
    }

    [Fact]
    public void ASkinTakenOffSaleLeavesTheListWithItsPreview()
    {
        // Keeps the preview texture of the fourth row, which shows Tiger (skin 4).
        var preview = OpenStore()[3].m_Preview.texture;
        lock (Server.Store) Server.Store.SkinsOnSale.RemoveAll(s => s.skinID == 4);
        // A day-over stamp in the past is what makes the store reload its list, now without skin
        // 4.
        LocalPlayerDatabase.PlayerInfo.serverOverDayTimeStamp = UtcTimeStamp.Now - 10;
        Until(() => All<StoreSkinItem>().Length == 3);
        HostApp.Step();
        // Unity's == reports a destroyed object as null, so this checks that the removed row's
        // preview texture was destroyed.
        Assert.True(preview == null);
    }

    [Fact]
    public void TheHighlightedSkinIsRenderedIntoItsPreview()
    {
        OpenStore();
        Item(3).OnHighlight();
        HostApp.Step();
        // The preview camera renders into the highlighted row's texture, and the preview body
        // wears that row's skin.
        Assert.Same(Item(3).m_Preview.texture, SkinPreview.Inst.m_Camera.targetTexture);
        Assert.Equal(3, SkinPreview.Inst.m_SlitherPreview.GetComponent<SlitherBody>().m_SkinID);
    }

    [Fact]
    public void AnExpiredSkinInUseFallsBackToAnOwnedOne()
    {
        // Skin 5 expires 5 seconds after purchase, so the label shows one digit of seconds left.
        Server.Store.SkinsOnSale.Single(s => s.skinID == 5).expiredTime = 5;
        OpenStore();
        Item(5).OnBuyClicked();
        Run("tap BuySkinConfirmUI.OnConfirmedClicked");
        Until(() => Item(5).m_OwnedState.activeSelf);
        Assert.Matches(@"^\ds left$", Item(5).m_ExpiredTime.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Item(5).OnUseClicked();
        Until(() => Me.Skin == 5);
        WaitBox();
        Assert.Equal(string.Format(Localization.MsgBoxSkinExpired, "Neon"), Box);
        // After the expiry box naming Neon, both the server and the client fall back to skin 1.
        Until(() => Me.Skin == 1 && LocalPlayerDatabase.PlayerInfo.currentSkin.skinID == 1);
    }
}
