// Noah connect, banner and callbacks, offer wall, pause.
using System.Linq;
using NoahUnity;
using UnityEngine;
using Xunit;

public class NoahTests
{
    /// <summary>
    /// Builds a callback argument in the shape the manager's Noah callbacks receive: the enum's
    /// integer value under the key "result", as in {"result":N}.
    /// </summary>
    private static string Result(Noah.ResultState state)
    {
        return "{\"result\":" + (int)state + "}";
    }

    /// <summary>
    /// Counts how often one call name appears in the Noah stub's call log, which Play clears as
    /// each test starts, so only this game's calls are counted.
    /// </summary>
    private static int Count(string call)
    {
        return Noah.Instance.calls.Count(c => c == call);
    }

    [Fact]
    public void NoahConnectsSetsTheGuidAndShowsTheBanner()
    {
        // With both banner binds set to 1, the banner should be shown and given the top-to-down
        // effect; three steps of 0.1 s are enough to connect.
        using var game = new Play(("banner_rate_jp_noah", 1), ("is_noah_banner_top_to_down", 1));
        game.Run(0.3f);
        Assert.True(AD_NoahManager.isConnected);
        // Order is asserted: debug mode and Connect come before SetGUID, and the banner effect is
        // set before ShowBannerView.
        Assert.Equal(new[] { "SetDebugMode", "Connect", "SetGUID", "SetBannerEffect:EffectDown", "ShowBannerView" }, Noah.Instance.calls);
        Assert.True(Noah.Instance.isBannerShown);
    }

    [Fact]
    public void NoahConnectFailureIsRetriedThreeTimesThenFails()
    {
        // A null bind value drops noah_appkey from bind.json, so every connect fails.
        using var game = new Play(("noah_appkey", null));
        game.Run(0.3f);
        // Four Connect calls are the first attempt plus three retries; SetGUID never follows a
        // failed connect.
        Assert.Equal(4, Count("Connect"));
        Assert.Equal(0, Count("SetGUID"));
        Assert.False(AD_NoahManager.isConnected);
    }

    [Fact]
    public void NoahBannerResultsMoveTheRetrySlotAndCloseStopsBanners()
    {
        using var game = new Play(("banner_rate_jp_noah", 0));
        game.Run(0.3f);
        AD_NoahManager noah = AD_NoahManager.instance;
        noah.ShowBanner();
        // A Failure result puts the banner back in the retry slot, so one explicit show plus the
        // retry makes two ShowBannerView calls.
        noah.OnBannerView(Result(Noah.ResultState.Failure));
        Assert.Equal(2, Count("ShowBannerView"));
        // After a Close result, a later ShowBanner adds no ShowBannerView, so the count stays at
        // two.
        noah.OnBannerView(Result(Noah.ResultState.Close));
        noah.ShowBanner();
        Assert.Equal(2, Count("ShowBannerView"));
        noah.HideBanner();
        Assert.Equal("CloseBanner", Noah.Instance.calls.Last());
    }

    [Fact]
    public void NoahOfferWallOpensOnceConnectedAndItsCloseHidesTheInterstitial()
    {
        // Rates gives admob weight 1 and the other three networks 0 for the start interstitial,
        // and noah is the only wall.
        using var game = new Play([.. Play.Rates("inter_rate_jp_start", 1, 0, 0, 0), ("wall_order", "noah")]);
        game.Run(0.5f);
        Assert.True(AD_NoahManager.instance.IsOpenWallCheck());
        Assert.True(AD_AdMob.ins.isInterstitialShown);
        // Noah is the only entry in wall_order, so the first wall slot opens its offer wall.
        Scene.Tap("FreeView", "Wall", "Bt_Wall_1");
        Assert.Equal(1, Count("Offer"));
        // The disappear callback takes an empty string here and still hides the AdMob
        // interstitial.
        AD_NoahManager.instance.NoahOfferViewControllerDidDisappear(string.Empty);
        Assert.False(AD_AdMob.ins.isInterstitialShown);
    }

    [Fact]
    public void NoahSuspendsResumesReconnectsAndClosesOnDestroy()
    {
        using var game = new Play(("banner_rate_jp_noah", 0));
        game.Run(0.3f);
        // Clears the startup calls so the log holds only what pausing and resuming do.
        Noah.Instance.calls.Clear();
        Engine.Pause(true);
        Engine.Pause(false);
        game.Run(0.1f);
        // Pausing records Suspend, resuming records Resume, and one 0.1 s step then reconnects
        // through the same debug, connect and GUID sequence.
        Assert.Equal(new[] { "Suspend", "Resume", "SetDebugMode", "Connect", "SetGUID" }, Noah.Instance.calls);
        new GameObject("Noah2").AddComponent<AD_NoahManager>();
        // Adding a second manager component produces no Close call.
        Assert.Equal(0, Count("Close"));
        Object.Destroy(AD_NoahManager.instance.gameObject);
        // Destroying the instance's GameObject ends with Suspend followed by Close.
        Assert.Equal(new[] { "Suspend", "Close" }, Noah.Instance.calls.TakeLast(2));
    }
}
