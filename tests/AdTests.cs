// Ad start, banner rotation, interstitial, close, resume, auto- and total-production ads, CA reward
// wall.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

public class AdTests
{
    /// <summary>
    /// Every start-interstitial weight is zero, so the tests that use this begin with no start
    /// interstitial open.
    /// </summary>
    private static readonly (string, object)[] NoStartAd = Play.Rates("inter_rate_jp_start", 0, 0, 0, 0);

    [Fact]
    public void StartInterstitialFromAMoAdMakesAdManagerInited()
    {
        // Only the second weight is set, which the test expects to show the AMoAd interstitial and
        // still finish AdManager's init without a Close tap, unlike the AdMob case further down.
        using var game = new Play(Play.Rates("inter_rate_jp_start", 0, 1, 0, 0));
        game.Run(0.5f);
        Assert.True(AD_AMoAdManager.ins.isInterstitialShown);
        Assert.True(AdManager.ins.isInited);
    }

    [Theory]
    [InlineData("admode_inter")]
    [InlineData("is_start_interstitial")]
    public void StartInterstitialIsSkippedBySwitchButInitStillEnds(string key)
    {
        // The spread copies the rate pairs and appends the switch set to 0: AdMob has the whole
        // weight, yet no interstitial may show and init must still finish.
        using var game = new Play([.. Play.Rates("inter_rate_jp_start", 1, 0, 0, 0), (key, 0)]);
        game.Run(0.5f);
        Assert.False(AD_AdMob.ins.isInterstitialShown);
        Assert.True(AdManager.ins.isInited);
    }

    [Fact]
    public void BannerRotatesToTheWeightedNetworkEverySwitchingPeriod()
    {
        // All banner weight goes to the third network, which the test expects to be AMoAd's web
        // view banner, with a two-second switching period.
        using var game = new Play([.. Play.Rates("banner_rate_jp", 0, 0, 1, 0), ("admode_inter", 0), ("banner_ad_switching_seconds", 2)]);
        game.Run(1.5f);
        Assert.True(AD_AMoAdManager.ins.isWebviewBannerShown);
        Assert.False(AD_AdMob.ins.isBannerShown || AD_AMoAdManager.ins.isBannerShown);
        // Clearing the flag by hand lets the next checks see only a fresh show: none in the
        // following two seconds, one within the second after that.
        AD_AMoAdManager.ins.isWebviewBannerShown = false;
        game.Run(2f);
        Assert.False(AD_AMoAdManager.ins.isWebviewBannerShown);
        game.Run(1f);
        Assert.True(AD_AMoAdManager.ins.isWebviewBannerShown);
    }

    [Fact]
    public void NoBannerWhenAllWeightsAreZero()
    {
        using var game = new Play([.. Play.Rates("banner_rate_jp", 0, 0, 0, 0), ("admode_inter", 0)]);
        game.Run(1.5f);
        Assert.False(AD_AdMob.ins.isBannerShown || AD_AMoAdManager.ins.isBannerShown || AD_AMoAdManager.ins.isWebviewBannerShown);
    }

    [Fact]
    public void InterstitialShowsTheWeightedNetworkAndTheCooldownFiresThePendingCallback()
    {
        // The fourth total-production weight is expected to pick Chartboost; the first call shows
        // it and keeps its callback pending.
        using var game = new Play([.. NoStartAd, .. Play.Rates("inter_rate_jp_total_prod", 0, 0, 0, 1)]);
        game.Run(1.5f);
        bool fired = false;
        AdManager.ins.ShowInterstitial("total_prod_inter", () => fired = true);
        Assert.True(AD_Chartboost.instance.isInterstitialShown);
        Assert.False(fired);
        // A second call made right away is expected to fire the first call's pending callback.
        AdManager.ins.ShowInterstitial("total_prod_inter");
        Assert.True(fired);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(0)]
    public void InterstitialCallbackFiresAtOnceForAMoAdOrWithoutWeights(int amoad)
    {
        // With AMoAd's weight the callback fires at once and its interstitial shows; with no
        // weight at all the callback still fires at once and nothing shows.
        using var game = new Play([.. NoStartAd, .. Play.Rates("inter_rate_jp_pause", 0, amoad, 0, 0)]);
        game.Run(1.5f);
        bool fired = false;
        AdManager.ins.ShowInterstitial("pause_inter", () => fired = true);
        Assert.True(fired);
        Assert.Equal(amoad == 1, AD_AMoAdManager.ins.isInterstitialShown);
    }

    [Fact]
    public void CloseHidesTheInterstitialAndFiresThePendingCallback()
    {
        using var game = new Play(Play.Rates("inter_rate_jp_start", 1, 0, 0, 0));
        game.Run(0.5f);
        Assert.True(AD_AdMob.ins.isInterstitialShown);
        Assert.False(AdManager.ins.isInited);
        // The tap on AdManager's Close is expected to hide the held AdMob start interstitial and
        // only then end init.
        Scene.Tap("AdManager", "Close");
        Assert.False(AD_AdMob.ins.isInterstitialShown);
        Assert.True(AdManager.ins.isInited);
    }

    [Fact]
    public void ResumeAsksForThePauseInterstitial()
    {
        using var game = new Play([.. NoStartAd, .. Play.Rates("inter_rate_jp_pause", 0, 0, 1, 0)]);
        game.Run(1.5f);
        // Engine.Pause sends OnApplicationPause to each active behaviour; the pause interstitial
        // must come on resume (false), not on pause.
        Engine.Pause(true);
        Assert.False(AD_AMoAdManager.ins.isWebviewInterstitialShown);
        Engine.Pause(false);
        Assert.True(AD_AMoAdManager.ins.isWebviewInterstitialShown);
    }

    [Fact]
    public void AutoProdInterShowsOnTheKthCallAndTheCountSurvivesARestart()
    {
        // Level 60 lies in the 50-100 band, whose count is 3: two calls before Restart and the
        // third after it, so the show proves the count outlived the restart.
        using var game = new Play([.. NoStartAd, .. Play.Rates("inter_rate_jp_autoprod", 1, 0, 0, 0),
            ("autoprod_interstitial_range", "1-49|50-100"), ("autoprod_interstitial_cnt", "10|3")]);
        game.Run(1.5f);
        AdManager.ins.ShowAutoProdInter(60);
        AdManager.ins.ShowAutoProdInter(60);
        Assert.False(AD_AdMob.ins.isInterstitialShown);
        game.Restart();
        game.Run(1.5f);
        AdManager.ins.ShowAutoProdInter(60);
        Assert.True(AD_AdMob.ins.isInterstitialShown);
    }

    [Fact]
    public void AutoProdCountsOnlyInsideABandAndEachBandApart()
    {
        // Counts of 2 per band: 200 is in no band and not counted, 10 counts once in 1-49, the
        // first 60 once in 50-100, so only the second 60 brings a band to 2 and shows.
        using var game = new Play([.. NoStartAd, .. Play.Rates("inter_rate_jp_autoprod", 1, 0, 0, 0),
            ("autoprod_interstitial_range", "1-49|50-100"), ("autoprod_interstitial_cnt", "2|2")]);
        game.Run(1.5f);
        AdManager.ins.ShowAutoProdInter(200);
        AdManager.ins.ShowAutoProdInter(200);
        AdManager.ins.ShowAutoProdInter(10);
        AdManager.ins.ShowAutoProdInter(60);
        Assert.False(AD_AdMob.ins.isInterstitialShown);
        AdManager.ins.ShowAutoProdInter(60);
        Assert.True(AD_AdMob.ins.isInterstitialShown);
    }

    [Fact]
    public void TotalProdInterShowsEachTargetOnceAcrossRestarts()
    {
        // Targets 1000 and 100000: 999 reaches none, 1500 passes 1000 and shows, and after Restart
        // 1500 again shows nothing because 1000 was used and 100000 is not reached.
        using var game = new Play([.. NoStartAd, .. Play.Rates("inter_rate_jp_total_prod", 1, 0, 0, 0),
            ("total_prod_interstitial_timing", "1000|100000")]);
        game.Run(1.5f);
        AdManager.ins.ShowTotalProdInter(999);
        Assert.False(AD_AdMob.ins.isInterstitialShown);
        AdManager.ins.ShowTotalProdInter(1500);
        Assert.True(AD_AdMob.ins.isInterstitialShown);
        // The value expected is the target that was passed, 1000, not the total of 1500.
        Assert.Equal(1000, AdManager.ins.GetTotalProdAfterShowInter());
        game.Restart();
        game.Run(1.5f);
        AdManager.ins.ShowTotalProdInter(1500);
        Assert.False(AD_AdMob.ins.isInterstitialShown);
        Assert.Equal(1000, AdManager.ins.GetTotalProdAfterShowInter());
    }

    [Fact]
    public void CARewardWallOpensItsPageAndReportsTheChipOnCloseAndOnPause()
    {
        using var game = new Play(("wall_order", "ca"), ("careward_mediaid", "77"), ("careward_api_key", "key"));
        game.Run(0.5f);
        Scene.Tap("FreeView", "Wall", "Bt_Wall_1");
        string id = SystemInfo.deviceUniqueIdentifier;
        // The expected crypt is the lowercase hex SHA-1 of the UTF-8 bytes of the device
        // identifier followed by the API key.
        string crypt = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(id + "key"))).ToLowerInvariant();
        Assert.Equal("http://car.mobadme.jp/spg/spnew/YOUR_CAREWARD_MID/77/index.php?user_id=" + id + "&crypt=" + crypt,
            GameObject.Find("WebViewObject").GetComponent<WebViewObject>().url);
        GameObject back = game.Ui<Transform>("Obj_BackApp").gameObject;
        Assert.True(back.activeSelf);
        // Closing must destroy the web view object, hide Obj_BackApp and report exactly one chip
        // made of car, 0 and the device identifier.
        Scene.Tap("CARewardManager", "OnClose");
        Assert.Null(GameObject.Find("WebViewObject"));
        Assert.False(back.activeSelf);
        Assert.Equal(new[] { "car", "0", id }, Assert.Single(game.server.chips));
        Scene.Tap("FreeView", "Wall", "Bt_Wall_1");
        // Reopening the wall and then pausing the app is expected to close it the same way and
        // report a second chip.
        Engine.Pause(true);
        Assert.Null(GameObject.Find("WebViewObject"));
        Assert.Equal(2, game.server.chips.Count);
    }
}
