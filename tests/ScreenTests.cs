// Free walls, purchase, battle, party, share and stage select screens.
using System;
using System.Linq;
using SylaRiaFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests
{
    /// <summary>
    /// Reads whether each of the four wall slots Bt_Wall_1 to Bt_Wall_4 is active, in slot order.
    /// </summary>
    private static bool[] Walls(Play game)
    {
        return Enumerable.Range(1, 4).Select(n => game.Ui<Button>("Bt_Wall_" + n).gameObject.activeSelf).ToArray();
    }

    [Fact]
    public void FreeViewShowsASlotPerWallAndEachOpensItsWall()
    {
        // Three walls separated by "|" fill the first three slots in that order and leave the
        // fourth hidden; slot 1 is tapjoy and slot 3 is chartboost.
        using var game = new Play(("wall_order", "tapjoy|noah|chartboost"));
        game.Run(0.3f);
        Assert.Equal(App.GetLang("free_popup_detail"), game.Ui<Text>("FreeView/Text_Title").text);
        Assert.Equal(new[] { true, true, true, false }, Walls(game));
        Scene.Tap("FreeView", "Wall", "Bt_Wall_1");
        Assert.Equal(1, TapjoyLib.instance.offersShown);
        Scene.Tap("FreeView", "Wall", "Bt_Wall_3");
        Assert.True(AD_Chartboost.instance.isRewardVideoShown);
    }

    [Fact]
    public void FreeViewDropsNoahWhileTheOfferWallIsClosedAndShowsNoEmptySlot()
    {
        // Without noah_appkey the Noah connect fails, so with noah as the only wall no slot is
        // shown at all.
        using var game = new Play(("noah_appkey", null), ("wall_order", "noah"));
        game.Run(0.3f);
        Assert.Equal(new[] { false, false, false, false }, Walls(game));
    }

    [Fact]
    public void IABViewLabelsItsButtonsAndBillingAnswersUnpaid()
    {
        // "A|B" labels the first two item buttons and hides the third.
        using var game = new Play(("iab_button_name", "A|B"));
        game.Run(0.1f);
        Assert.Equal("A", game.Ui<Text>("Bt_Item_1/Text").text);
        Assert.Equal("B", game.Ui<Text>("Bt_Item_2/Text").text);
        Assert.False(game.Ui<Button>("Bt_Item_3").gameObject.activeSelf);
        Scene.Tap("IABView", "Wall", "Bt_Item_2");
        // Tapping Bt_Item_2 asks billing for item 1, and the billing stub never pays, so the coin
        // count stays 0.
        Assert.Equal(new[] { 1 }, InAppBillingManager.instance.asked);
        Assert.Equal(0, App.prod);
    }

    [Fact]
    public void MainViewShowsTheBattleAndAnimatesTheEnemy()
    {
        // App's static fields are set directly; Play's constructor restores them from the new-game
        // snapshot for the next test.
        using var game = new Play();
        App.loopcnt = 1;
        App.stageMax = 2;
        App.stage = 4;
        App.prod = 123456789;
        App.prodSpeed = 15;
        App.boostTimer = 5;
        App.prodBoostSpeed = 2;
        App.EnemyMAXHP = 200;
        App.enemyHP = 50;
        App.enemyEvo = 1;
        App.friendHP = 12.34f;
        game.Run(0.2f);
        Scene.Tap("MainView", "OnUpdateEnemy");
        game.Run(0.1f);
        // The texts use the platform newline, so the expected strings are built with
        // Environment.NewLine.
        string nl = Environment.NewLine;
        Assert.Equal("Stage 2", game.Ui<Text>("Text_Stage").text);
        Assert.Equal("4/3F", game.Ui<Text>("Text_Floor").text);
        // 123456789 coins split into Japanese units: 1億 is 100,000,000 and 2345万 is 23,450,000;
        // the remaining 6789 is not shown.
        Assert.Equal("コイン:" + nl + "1億2345万枚", game.Ui<Text>("Text_Coin").text);
        Assert.Equal("TAP:" + nl + "1", game.Ui<Text>("Text_TapDamage").text);
        // With boostTimer 5 and prodBoostSpeed 2 the DPS label shows the 2x boost; the value 15 is
        // prodSpeed.
        Assert.Equal("DPS: 2倍中" + nl + "15", game.Ui<Text>("Text_Dps").text);
        // The gauge is enemyHP over EnemyMAXHP: 50 / 200 = 0.25.
        Assert.Equal(0.25f, game.Ui<Image>("Img_Gage").fillAmount);
        Assert.Equal("50/200", game.Ui<Text>("Text_HP").text);
        // friendHP 12.34 is shown with one decimal place as 12.3.
        Assert.Equal("12.3 Sec", game.Ui<Text>("Text_Timer").text);
        // On stage 2 the background comes from the local file stage/Stage02.png.
        Assert.Equal("stage/Stage02.png", game.Ui<Image>("Bt_Bg").sprite.name);
        Image enemy = game.Ui<Image>("Img_Enemy");
        Assert.Equal("2chara1_1_1", enemy.sprite.name);
        // Setting isTouchClock moves the middle number of the enemy sprite name from 1 to 2 on the
        // next step.
        App.isTouchClock = true;
        game.Run(0.1f);
        Assert.Equal("2chara1_2_1", enemy.sprite.name);
        // Setting isClearAnim moves that number on to 3.
        App.isClearAnim = true;
        game.Run(0.1f);
        Assert.Equal("2chara1_3_1", enemy.sprite.name);
    }

    [Fact]
    public void MainViewOnTheFirstStageUsesTheResourceBackgroundAndHidesFloorAndTimer()
    {
        // With the default stage the background is the resource sprite Stage01, the floor text is
        // empty, the gauge is full and Root_5 is hidden.
        using var game = new Play();
        App.stageMax = 3;
        game.Run(0.1f);
        Scene.Tap("MainView", "OnUpdateEnemy");
        game.Run(0.1f);
        Assert.Equal("Stage01", game.Ui<Image>("Bt_Bg").sprite.name);
        Assert.Equal(string.Empty, game.Ui<Text>("Text_Floor").text);
        Assert.Equal(1f, game.Ui<Image>("Img_Gage").fillAmount);
        Assert.False(game.Ui<Transform>("Root_5").gameObject.activeSelf);
    }

    [Fact]
    public void PartyViewBuysACharacterOnlyWithEnoughCoins()
    {
        // Buying the first character to level 1 reaches review_checkpoint "1-1", which opens
        // review_url.
        using var game = new Play(("review_checkpoint", "1-1"), ("review_url", "http://localhost/review"));
        App.prod = 100;
        game.Run(0.3f);
        // Level 0 costs 50 coins; after one purchase 100 - 50 leaves 50, the next level costs 54
        // and gives 10 DPS.
        Assert.Equal("50枚", game.Ui<Text>("AutoProd_1/Text_Cost").text);
        Assert.Equal("弓使い lv.0", game.Ui<Text>("AutoProd_1/Text_Title").text);
        // The second character's buy button is disabled at 100 coins, and tapping it anyway
        // changes neither its level nor the coins.
        Assert.False(game.Ui<Button>("AutoProd_2/Bt_Buy").interactable);
        Scene.Tap("PartyView", "OnBuy", "AutoProd_1/Bt_Buy");
        game.Run(0.1f);
        Assert.Equal(1, App.charaNum[1]);
        Assert.Equal(50, App.prod);
        Assert.Equal("弓使い lv.1", game.Ui<Text>("AutoProd_1/Text_Title").text);
        Assert.Equal("10 DPS", game.Ui<Text>("AutoProd_1/Text_Dps").text);
        Assert.Equal("54枚", game.Ui<Text>("AutoProd_1/Text_Cost").text);
        Assert.Equal("ok", SoundManager.instance.GetComponent<AudioSource>().clip.name);
        Assert.False(game.Ui<Image>("Img_Arrow_3").gameObject.activeSelf);
        Assert.Equal(new[] { "http://localhost/review" }, Application.openedURLs);
        Scene.Tap("PartyView", "OnBuy", "AutoProd_2/Bt_Buy");
        Assert.Equal(0, App.charaNum[2]);
        Assert.Equal(50, App.prod);
        // At level 100 a purchase is refused even with 1e9 coins: level and coins stay unchanged.
        App.charaNum[1] = 100;
        App.prod = 1e9;
        Scene.Tap("PartyView", "OnBuy", "AutoProd_1/Bt_Buy");
        Assert.Equal(100, App.charaNum[1]);
        Assert.Equal(1e9, App.prod);
    }

    [Fact]
    public void PartyPurchaseFloorsTheCoinsEvolvesAtTheDataLevelAndAsksForReviewOnce()
    {
        // From level 9 with 99.5 coins, one purchase reaches level 10, where the title and the
        // Bt_Chara sprite change to the next form.
        using var game = new Play(("review_checkpoint", "1-10|1-11"));
        App.charaNum[1] = 9;
        App.prod = 99.5;
        game.Run(0.3f);
        Scene.Tap("PartyView", "OnBuy", "AutoProd_1/Bt_Buy");
        game.Run(0.1f);
        Assert.Equal(10, App.charaNum[1]);
        Assert.Equal("狩人 lv.10", game.Ui<Text>("AutoProd_1/Text_Title").text);
        Assert.Equal("i02_2", game.Ui<Image>("AutoProd_1/Bt_Chara").sprite.name);
        App.prod = 1000;
        Scene.Tap("PartyView", "OnBuy", "AutoProd_1/Bt_Buy");
        // Level 11 is also a review checkpoint, yet the review URL is opened only once in total.
        Assert.Equal(11, App.charaNum[1]);
        Assert.Single(Application.openedURLs);
    }

    [Fact]
    public void ShareViewPostsTheTextUrlAndScreenshot()
    {
        // Each post is recorded as network, share_text_jp, share_url, and the screenshot path
        // under persistentDataPath/Img/src.png.
        using var game = new Play(("share_text_jp", "T"), ("share_url", "U"));
        game.Run(0.1f);
        Assert.Equal(App.GetLang("share_popup_detail"), game.Ui<Text>("Text_Detail").text);
        Scene.Tap("ShareView", "OnTwitter");
        Scene.Tap("ShareView", "OnFacebook");
        string shot = Application.persistentDataPath + "/Img/src.png";
        Assert.Equal(new[] { new[] { "twitter", "T", "U", shot }, new[] { "facebook", "T", "U", shot } }, SNSManager.instance.posts);
    }

    [Fact]
    public void StageSelectShowsTheNeighbourStagesWithinReach()
    {
        using var game = new Play();
        game.Run(0.1f);
        // On a new game only Bt_1_Stage has a stage; both neighbour buttons are fully transparent
        // and not clickable.
        Assert.Equal("stage1_1", game.Ui<Image>("Bt_1_Stage").sprite.name);
        foreach (string end in new[] { "Bt_2_Stage", "Bt_3_Stage" }) {
            Assert.Equal(0f, game.Ui<Image>(end).color.a);
            Assert.False(game.Ui<Button>(end).interactable);
        }
        // With loopcnt 1 and stageMax 3, Bt_1_Stage shows stage 2 with stage 1 on Bt_2_Stage and
        // stage 3 on Bt_3_Stage, and both neighbours become clickable.
        App.loopcnt = 1;
        App.stageMax = 3;
        game.Run(0.1f);
        Assert.Equal(new[] { "stage1_1", "stage2_1", "stage3_1" },
            new[] { "Bt_2_Stage", "Bt_1_Stage", "Bt_3_Stage" }.Select(b => game.Ui<Image>(b).sprite.name));
        Assert.True(game.Ui<Button>("Bt_2_Stage").interactable && game.Ui<Button>("Bt_3_Stage").interactable);
    }
}
