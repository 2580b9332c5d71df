// Server settings, connection lost, IGAWorks, sprite downloads, loading screen.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IgaworksUnityAOS;
using SylaRiaFramework;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using DT = DownloadManager.DOWNLOAD_TYPE;

public class ServerTests
{
    [Fact]
    public void ServerManagerReadsBindJson()
    {
        // ServerManager has read bind.json while the scene loads, so no Run is needed.
        using var game = new Play(("share_url", "http://example.test/"), ("banner_ad_switching_seconds", 30));
        Assert.True(ServerManager.instance.isServerInited);
        Assert.Equal("http://example.test/", Server.GetBind("share_url"));
        // The numeric bind 30 comes back as the string "30" from the overload with a second
        // argument, and an absent key gives an empty string.
        Assert.Equal("30", Server.GetBind("banner_ad_switching_seconds", 0));
        Assert.Equal(string.Empty, Server.GetBind("no_such_key"));
    }

    [Fact]
    public void MissingBindJsonOpensTheErrorDialog()
    {
        using var game = new Play();
        // Deleting bind.json and then restarting reloads the scene against the same server folder,
        // so server init fails and the error dialog opens.
        File.Delete(Path.Combine(game.www, "bind.json"));
        game.Restart();
        Assert.False(ServerManager.instance.isServerInited);
        Assert.Equal(App.GetLang("server_error"), game.Ui<Text>("Dlg_ServerError").text);
        Assert.True(game.Ui<Text>("Dlg_ServerError").gameObject.activeSelf);
    }

    [Fact]
    public void LostConnectionOpensTheErrorDialog()
    {
        using var game = new Play();
        game.Run(0.2f);
        Text dialog = game.Ui<Text>("Dlg_ServerError");
        Assert.False(dialog.gameObject.activeSelf);
        // Reachability is a static that Play's Dispose restores; two 0.1 s steps are enough for
        // the lost connection to open the dialog.
        Application.internetReachability = NetworkReachability.NotReachable;
        game.Run(0.2f);
        Assert.True(dialog.gameObject.activeSelf);
        Assert.Equal(App.GetLang("server_error"), dialog.text);
    }

    [Fact]
    public void IgaworksStartsTheSessionAndEndsItWhilePaused()
    {
        using var game = new Play();
        // Pausing ends the IGAWorks session and resuming starts a new one, after the startup
        // events logged as the scene loads.
        Engine.Pause(true);
        Engine.Pause(false);
        Assert.Equal(new[] { "InitPlugin", "startApplication", "startSession", "firstTimeExperience:FirstTimeExperience",
            "retention:FirstTimeExperience", "endSession", "startSession" }, IgaworksUnityPluginAOS.events);
    }

    [Fact]
    public void DownloadManagerGivesSpritesOfEveryTypeAndOnlyLogsMissingOnes()
    {
        using var game = new Play();
        game.Run(0.2f);
        var got = new Dictionary<string, Sprite[]>();
        DownloadManager dm = DownloadManager.instance;
        // Each DOWNLOAD_TYPE is asked once and the four missing sources share one key; a missing
        // sprite never calls its callback, so that key stays absent.
        dm.GetSprite(DT.LOCAL, "stage/Stage02.png", s => got["local"] = s);
        dm.GetSprite(DT.RESOURCE, "Image/stage/Stage01", s => got["resource"] = s);
        dm.GetSprite(DT.RESOURCE_MULTI, "Image/stage_icon", s => got["multi"] = s);
        dm.GetSprite(DT.ASSETBUNDLE, "icons.unity3d", "icon2", s => got["bundle"] = s);
        dm.GetSprite(DT.ASSETBUNDLE_MULTI, "icons.unity3d", "icon", s => got["bundles"] = s);
        dm.GetSprite(DT.WWW, "image/banner.png", s => got["www"] = s);
        dm.GetSprite(DT.LOCAL, "none.png", s => got["missing"] = s);
        dm.GetSprite(DT.RESOURCE, "Image/none", s => got["missing"] = s);
        dm.GetSprite(DT.ASSETBUNDLE, "icons.unity3d", "none", s => got["missing"] = s);
        dm.GetSprite(DT.WWW, "none.png", s => got["missing"] = s);
        game.Run(0.2f);
        // The widths 640, 48 and 320 are those of the stub files served for this test; stage_icon
        // holds ten sprites and icons.unity3d holds icon1 and icon2.
        Assert.Equal(640, got["local"][0].texture.width);
        Assert.Equal("Stage01", got["resource"][0].name);
        Assert.Equal(10, got["multi"].Length);
        Assert.Equal(48, got["bundle"][0].texture.width);
        Assert.Equal(new[] { "icon1", "icon2" }, got["bundles"].Select(s => s.name));
        Assert.Equal(320, got["www"][0].texture.width);
        Assert.False(got.ContainsKey("missing"));
    }

    private static int Hearts(Play game)
    {
        // Counts the enabled hearts among Img_Heart_1 to Img_Heart_9.
        return Enumerable.Range(1, 9).Count(n => game.Ui<Image>("Img_Heart_" + n).enabled);
    }

    [Fact]
    public void LoadingScreenFollowsTheZipDownload()
    {
        // One zip is downloaded and unpacked under persistentDataPath; the progress reads 1/1 with
        // all nine hearts lit.
        using var game = new Play(("download_zip", "stage.zip"));
        game.Run(0.2f);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "stage/Stage02.png")));
        Assert.Equal("1/1", game.Ui<Text>("Text_Progress").text);
        Assert.Equal(9, Hearts(game));
    }

    [Fact]
    public void LoadingScreenStopsAtAFailedZipWithRemainingCount()
    {
        // none.zip is missing, so loading stops after the first zip at 1/2 with five hearts lit
        // and the error dialog open.
        using var game = new Play(("download_zip", "stage.zip|none.zip"));
        game.Run(0.2f);
        Assert.Equal("1/2", game.Ui<Text>("Text_Progress").text);
        Assert.Equal(5, Hearts(game));
        Assert.True(game.Ui<Text>("Dlg_ServerError").gameObject.activeSelf);
    }
}
