/*
 * Picks and shows banner and interstitial ads from several providers, using weights and switches
 * read through Server.GetBind once ServerManager reports its server data ready. Start keeps one
 * persistent instance and runs Init, which loads the auto-production and total-production
 * interstitial schedules (their counters are kept in PlayerPrefs), waits for the provider
 * singletons, shows the start interstitial and then calls ShowBanner in an endless loop. Each
 * interstitial request goes through ShowInterstitial, which starts a short lockout that pauses
 * banners until Update counts it down. A single pending callback is fired once the interstitial is
 * skipped or closed. CARewardManager opens a reward page in a WebViewObject and pauses banners
 * while it is shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SylaRiaFramework;

/// <summary>
/// 広告マネージャー
/// </summary>
public class AdManager : MonoBehaviour, IRecieverMessage {
    [NonSerialized]
    public string interstitial_type = "start_inter";

    /// <summary>
    /// AdManagerのSingletonインスタンス
    /// </summary>
    public static AdManager ins = null;

    /// <summary>
    /// 初期化が完了しているか
    /// </summary>
    public bool isInited;

    /// <summary>
    /// Intersitial広告を非表示に戻す際にコールバックするメソッド
    /// <para>コールバックされるメソッドは、どれかのインタースティシャル呼び出し直前に登録し、インタースティシャルがコールバックしてすぐに配布するため</para>
    /// <para>リザーブはされない</para>
    /// </summary>
    private Action delayCallback;

    /// <summary>
    /// 広告が再度表示されるまでの残り秒数
    /// </summary>
    private float interDeactiveTimer;
    /// <summary>
    /// 広告のON/OFF
    /// </summary>
    private bool isShowBanner = true;

    /// <summary>
    /// 広告が再度表示されるまでの秒数
    /// </summary>
    private float interDeactiveTime = 1.0f;

    /// <summary>
    /// バナー広告を切り替える秒数
    /// </summary>
    private int bannerAdSwitchingSeconds;

    private ServerManager SM;
    /// <summary>
    /// AdManagerのSingletonインスタンス
    /// </summary>
    public static AdManager instance
    {
        get
        {
            return ins;
        }
    }

    /// <summary>
    /// IRecieverMessage
    /// </summary>
    /// <param name="callFuncName"></param>
    /// <param name="sender"></param>
    /// <param name="param"></param>
    public void OnRecieve(string callFuncName, GameObject sender, string param)
    {
        // "Close" is the only message handled; HideInterstitial fires the pending callback and
        // hides every provider's interstitial.
        if (callFuncName == "Close") {
            HideInterstitial();
        }
    }

    /// <summary>
    /// インタースティシャルを非アクティブにする。
    /// </summary>
    public void DeactiveInterstitial()
    {
        // Banners stay hidden for the lockout; Update calls ResumeShowingBanner when the timer
        // reaches zero.
        PauseShowingBanner();
        interDeactiveTimer = interDeactiveTime;
    }

    /// <summary>
    /// インタースティシャルを閉じた際に発動するコールバックを呼び出す
    /// </summary>
    public void DelayInterCallback()
    {
        if (delayCallback != null) {
            // Cleared after the call so that the several paths that close or skip an interstitial
            // cannot run the same callback twice.
            delayCallback();
            delayCallback = null;
        }
    }

    /// <summary>
    /// バナーの表示を停止する。
    /// </summary>
    public void PauseShowingBanner()
    {
        // The flag stops ShowBanner and the IUpdate loop from bringing a banner back until
        // ResumeShowingBanner; the current banner is hidden at once.
        isShowBanner = false;
        HideBanner();
    }
    /// <summary>
    /// バナーの表示を再開する。
    /// </summary>
    public void ResumeShowingBanner()
    {
        // Only clears the flag; no banner appears until the next IUpdate cycle calls ShowBanner.
        isShowBanner = true;
    }
    /// <summary>
    /// バナーを表示する。
    /// </summary>
    public void ShowBanner()
    {
        if (!isShowBanner) {
            return;
        }

        // Weights are looked up per language, e.g. with User.languageFile "ja" the first key is
        // "banner_rate_ja_admob".
        string keyAdmob = "banner_rate_" + User.languageFile + "_admob";
        string keyAmoad = "banner_rate_" + User.languageFile + "_amoad";
        string keyWebview = "banner_rate_" + User.languageFile + "_amoad_webview";
        string keyChartboost = "banner_rate_" + User.languageFile + "_chartboost";
        float adAdmob = 0;
        float adAmoad = 0;
        float adWebview = 0;
        float adChartboost = 0;

        // A missing or unparsable weight stays 0, so that provider is never picked.
        float.TryParse(Server.GetBind(keyAdmob, 0), out adAdmob);
        float.TryParse(Server.GetBind(keyAmoad, 0), out adAmoad);
        float.TryParse(Server.GetBind(keyWebview, 0), out adWebview);
        float.TryParse(Server.GetBind(keyChartboost, 0), out adChartboost);

        // Weighted pick: with weights 30, 50, 20, 0 the range is 0 to 100; a draw of 45 lies in
        // [30, 80) and takes the second branch, and 85 lies in [80, 100) and takes the web view
        // banner. With all weights 0 the draw is 0, no branch matches and no banner is shown.
        float random = UnityEngine.Random.Range(0f, adAdmob+adAmoad+adWebview+adChartboost);

        // Every provider's banner is hidden before the new pick, so only the chosen provider is
        // asked to show one this cycle.
        HideBanner();
        if (0 < random && random < adAdmob) {
            StartCoroutine(AD_AdMob.ins.ShowBanner());
        }else if (adAdmob <= random && random < (adAdmob + adAmoad)) {
            StartCoroutine(AD_AMoAdManager.ins.ShowBanner());
        } else if ((adAdmob + adAmoad) <= random && random < (adAdmob + adAmoad + adWebview)) {
            StartCoroutine(AD_AMoAdManager.ins.ShowWebviewBanner());
        } else if ((adAdmob + adAmoad + adWebview) <= random && random < (adAdmob + adAmoad + adWebview + adChartboost)) {
        }
    }

    /// <summary>
    /// インタースティシャルを表示する。
    /// </summary>
    /// <param name="interstitialType">インタースティシャル種別</param>
    /// <param name="callback">コールバック</param>
    public void ShowInterstitial(string interstitialType, Action callback = null)
    {
        // Stored before the checks so that each early return below can still deliver it.
        if (callback != null) {
            delayCallback = callback;
        }

        //非アクティブカウント中
        if (interDeactiveTimer > 0) {
            // Inside the lockout the request is dropped; HideInterstitial still runs the callback
            // so the caller is not left waiting.
            HideInterstitial();
            return;
        }

        //旧システム稼働中
        if(Server.GetBind("admode_inter", 0) != "1") {
            // Unless the server switch "admode_inter" is exactly "1", no interstitial is shown and
            // the callback runs at once.
            DelayInterCallback();
            return;
        }

        //スタート時呼び出しがOFF
        if(Server.GetBind("is_start_interstitial", 0) == "0" && interstitialType == "start_inter") {
            // Turns off only the "start_inter" type; other types carry on.
            DelayInterCallback();
            return;
        }


        this.interstitial_type = interstitialType;

        string key1 = "inter_rate_" + User.languageFile + "_";
        // e.g. "total_prod_inter" gives "total_prod", so the first weight key becomes
        // "inter_rate_" + language + "_total_prod_admob".
        string key2 = interstitial_type.Replace("_inter", string.Empty);

        string keyAdmob = key1 + key2 + "_admob";
        string keyAmoad = key1 + key2 + "_amoad";
        string keyWebview = key1 + key2 + "_amoad_webview";
        string keyChartboost = key1 + key2 + "_chartboost";

        float adAdmob = 0;
        float adAmoad = 0;
        float adWebview = 0;
        float adChartboost = 0;

        float.TryParse(Server.GetBind(keyAdmob, 0), out adAdmob);
        float.TryParse(Server.GetBind(keyAmoad, 0), out adAmoad);
        float.TryParse(Server.GetBind(keyWebview, 0), out adWebview);
        float.TryParse(Server.GetBind(keyChartboost, 0), out adChartboost);

        // Same weighted pick as ShowBanner over four providers; when every weight is 0 the draw is
        // 0 and only the final else runs.
        float random = UnityEngine.Random.Range(0f, adAdmob + adAmoad + adWebview + adChartboost);

        // The lockout starts before any provider is asked, so a second request within
        // interDeactiveTime seconds (1 by default) is dropped even if this one shows nothing.
        DeactiveInterstitial();
        if (0 < random && random < adAdmob) {
            Debug.Log("admob inter");
            StartCoroutine(AD_AdMob.ins.ShowInterstitial());
        } else if (adAdmob <= random && random < (adAdmob + adAmoad)) {
            Debug.Log("amoad inter");
            // On this branch the callback runs right away, before the interstitial coroutine
            // starts, not when the interstitial closes.
            DelayInterCallback();
            StartCoroutine(AD_AMoAdManager.ins.ShowInterstitial());
        } else if ((adAdmob + adAmoad) <= random && random < (adAdmob + adAmoad + adWebview)) {
            Debug.Log("amoad webview inter");
            StartCoroutine(AD_AMoAdManager.ins.ShowWebviewInterstitial());
        } else if ((adAdmob + adAmoad + adWebview) <= random && random < (adAdmob + adAmoad + adWebview + adChartboost)) {
            Debug.Log("chartboost inter");
            StartCoroutine(AD_Chartboost.instance.ShowInterstitial());
        } else {
            // Reached when the weights sum to 0 or the draw falls in no range; only the callback
            // runs.
            DelayInterCallback();
        }

    }

    /// <summary>
    /// リワードビデオを表示する。
    /// </summary>
    public void ShowRewardVideo()
    {
        Debug.Log("chartboost reward video");
        StartCoroutine(AD_Chartboost.instance.ShowRewardVideo());
    }

    /// <summary>
    /// バナーを非表示にする。
    /// </summary>
    public void HideBanner()
    {
        if (AD_AdMob.ins != null) {
            AD_AdMob.ins.HideBanner();
        }
        if (AD_AMoAdManager.ins != null) {
            AD_AMoAdManager.ins.HideBanner();
            AD_AMoAdManager.ins.HideWebviewBanner();
        }
    }

    /// <summary>
    /// インタースティシャルを非表示にする。
    /// </summary>
    public void HideInterstitial()
    {
        // Callback first, then each provider is told to hide; AD_AdMob.ins and AD_AMoAdManager.ins
        // are called directly here, unlike in HideBanner, so both must exist.
        DelayInterCallback();
        AD_AdMob.ins.HideInterstitial();
        AD_AMoAdManager.ins.HideWebviewInterstitial();
        AD_AMoAdManager.ins.HideInterstitial();
    }

    /// <summary>
    /// 自動生産中のインタースティシャル
    /// </summary>
    /// <param name="n">呼び出し回数</param>
    public void ShowAutoProdInter(int n)
    {
        // Tiers come from Init: with range "1-49|50-99" and counts "10|5", autoProdRange is
        // {1,49,50,99} and autoProdCntMAX is {10,5}; n = 60 matches tier 1, whose counter shows
        // "autoprod_inter" on every 5th call and then restarts at 0.
        for (int i = 0; i < autoProdCnt.Length; i++) {
            if (autoProdRange[i * 2] <= n && n <= autoProdRange[i * 2 + 1]) {
                autoProdCnt[i]++;
                if (autoProdCnt[i] >= autoProdCntMAX[i]) {
                    autoProdCnt[i] = 0;
                    ShowInterstitial("autoprod_inter");
                }
                // The counter is saved on each matching call so it survives restarts; Init reads
                // it back. Only the first tier containing n counts, and an n outside every range
                // changes nothing.
                PlayerPrefs.SetInt("autoprod_cnt_" + i, autoProdCnt[i]);
                return;
            }
        }
    }
    /// <summary>
    /// Two entries per tier, lower and upper bound, both inclusive.
    /// </summary>
    private int[] autoProdRange;
    private int[] autoProdCntMAX;
    private int[] autoProdCnt;

    /// <summary>
    /// ゲーム総生産数でのインタースティシャル
    /// </summary>
    /// <param name="x">ゲーム総生産数</param>
    public void ShowTotalProdInter(double x)
    {
        Debug.Log("x>=y" + x + "/" + _GetTotalProdInter());

        // Thresholds are used in order: with "100|500", totalProdLv 0 targets 100; x = 120 shows
        // the interstitial and moves to level 1, whose target is 500. Past the last level
        // _GetTotalProdInter returns double.MaxValue and this never fires again.
        if (x >= _GetTotalProdInter()) {
            // OnShowTotalProdInter becomes the callback; if it is null, any callback already
            // pending stays in place.
            ShowInterstitial("total_prod_inter", OnShowTotalProdInter);
          
            totalProdLv++;
            // Saved so a restart does not show the same threshold again.
            PlayerPrefs.SetInt("total_prod_inter_lv", totalProdLv);
        }
    }

    public System.Action OnShowTotalProdInter;

    /// <summary>
    /// Returns the threshold most recently passed, floored; valid only once totalProdLv is at least
    /// 1.
    /// </summary>
    public double GetTotalProdAfterShowInter()
    {
        return System.Math.Floor(totalProdTarget[totalProdLv-1]);        
    }

    private double[] totalProdTarget;
    private int totalProdLv;
    /// <summary>
    /// double.MaxValue means no further threshold, including when the setting had no entries and
    /// totalProdTarget is null.
    /// </summary>
    private double _GetTotalProdInter()
    {
        if (totalProdTarget == null || totalProdTarget.Length <= totalProdLv) {
            return double.MaxValue;
        }
        return System.Math.Floor(totalProdTarget[totalProdLv]);
    }

    private void OnDisable()
    {
        // Drops a pending callback so it does not run after the object is disabled.
        delayCallback = null;
    }
    private void Start()
    {
        // Later copies destroy themselves, so ins keeps the first instance that started.
        if(ins == null) {
            ins = this;
        } else {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        gameObject.name = "AdManager";

        StartCoroutine(Init());
    }

    private IEnumerator Init()
    {
        SM = ServerManager.instance;
        // Every Server.GetBind read below needs server data, so setup polls every 0.1 s until
        // ServerManager reports it ready.
        while (!SM.isServerInited) {
            yield return new WaitForSeconds(0.1f);
        }

        int.TryParse(Server.GetBind("banner_ad_switching_seconds", 0), out bannerAdSwitchingSeconds);

        //自動生産中のインタースティシャル処理（5分起動中の50回呼び出し～　等）
        var autoProdRangeBuf = Server.GetBind("autoprod_interstitial_range", 0).Split(new char[] { '|' });
        // Split without options returns at least one element, so this holds even for an empty
        // setting; empty entries are skipped and keep bounds of 0.
        if (autoProdRangeBuf.Length >= 1) {
            autoProdRange = new int[autoProdRangeBuf.Length * 2];
            for (int i = 0; i < autoProdRangeBuf.Length; i++) {
                if (autoProdRangeBuf[i] == string.Empty) {
                    continue;
                }
                // Each entry has the form "low-high", e.g. "50-99" gives 50 and 99; int.Parse
                // throws on any other form, which ends the Init coroutine.
                autoProdRange[i * 2] = int.Parse(autoProdRangeBuf[i].Split(new char[] { '-' })[0]);
                autoProdRange[i * 2 + 1] = int.Parse(autoProdRangeBuf[i].Split(new char[] { '-' })[1]);
            }
        }

        var autoProdCountBuf = Server.GetBind("autoprod_interstitial_cnt", 0).Split(new char[] { '|' });
        if (autoProdCountBuf.Length >= 1) {
            autoProdCnt = new int[autoProdCountBuf.Length];
            autoProdCntMAX = new int[autoProdCountBuf.Length];

            for (int i = 0; i < autoProdCountBuf.Length; i++) {
                if (autoProdCountBuf[i] == string.Empty) {
                    continue;
                }
                autoProdCntMAX[i] = int.Parse(autoProdCountBuf[i]);
                // Counters resume from PlayerPrefs key "autoprod_cnt_" + index, the key
                // ShowAutoProdInter writes.
                if (PlayerPrefs.HasKey("autoprod_cnt_" + i)) {
                    autoProdCnt[i] = PlayerPrefs.GetInt("autoprod_cnt_" + i);
                } else {
                    autoProdCnt[i] = 0;
                }
            }
        }
        //------ここまでー

        //ゲーム総生産数のインタースティシャル（20XX億～）
        var totalInterBuf = Server.GetBind("total_prod_interstitial_timing", 0).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        // RemoveEmptyEntries makes an empty setting give no entries, so totalProdTarget stays null
        // and no total-production interstitial fires; entries that fail double.TryParse become 0.
        if (totalInterBuf.Length >= 1) {
            totalProdTarget = new double[totalInterBuf.Length];

            for (int i = 0; i < totalInterBuf.Length; i++) {
                double.TryParse(totalInterBuf[i], out totalProdTarget[i]);
            }

            if (PlayerPrefs.HasKey("total_prod_inter_lv")) {
                totalProdLv = PlayerPrefs.GetInt("total_prod_inter_lv");
            } else {
                totalProdLv = 0;
            }
        }

        // Both provider singletons must exist before the first interstitial, because
        // ShowInterstitial and HideInterstitial call them directly.
        while (AD_AdMob.ins == null) {
            yield return null;
        }
        while (AD_AMoAdManager.ins == null) {
            yield return null;
        }

        // isInited becomes true only when this callback runs, either at once when the start
        // interstitial is skipped or later through HideInterstitial when it closes.
        ins.ShowInterstitial("start_inter", () => {
            isInited = true;
        });
        // Never returns; banner cycling lasts for the object's lifetime.
        yield return StartCoroutine(IUpdate());
    }

    private IEnumerator IUpdate()
    {
        while (true) {
            // One cycle is 1 s plus bannerAdSwitchingSeconds; ShowBanner does nothing while
            // banners are paused, so a pause just skips cycles.
            yield return new WaitForSeconds(1.0f);
            ShowBanner();
            yield return new WaitForSeconds(bannerAdSwitchingSeconds);
        }
    }

    private void Update()
    {
        if (!ServerManager.instance.isServerInited) {
            return;
        }
        //ネットの接続切れた
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            // Runs every frame for as long as the device reports no connection.
            ServerManager.instance.ServerErrorDialog();
        }

        // Ends the lockout set by DeactiveInterstitial and lets banners come back.
        if (interDeactiveTimer > 0) {
            interDeactiveTimer -= Time.deltaTime;
            if (interDeactiveTimer <= 0) {
                ResumeShowingBanner();
            }
        }
    }
    
    /// <summary>
    /// アプリポーズ状態から再開時にインタースティシャル
    /// </summary>
    /// <param name="pauseStatus"></param>
    void OnApplicationPause(bool pauseStatus)
    {
        if (!ServerManager.instance.isServerInited) {
            return;
        }
        // Fires on resume (pauseStatus false) and passes through the same checks as any other
        // interstitial; nothing happens before server data is ready.
        if (!pauseStatus) {
            ShowInterstitial("pause_inter");
        }
    }
}

/// <summary>
/// Singleton that opens a reward page in a WebViewObject over a backdrop object and pauses
/// AdManager banners while it is open. On close or app pause it reports "car" to the server through
/// ChipAPI and tears the view down.
/// </summary>
public class CARewardManager : MonoBehaviour
{
    public static CARewardManager instance = null;
    private string objectName = "CARewardManager";

    private WebViewObject w;

    public GameObject Obj_BackApp;

    void Start()
    {
        if (instance != null) {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(this.gameObject);
        gameObject.name = objectName;
        // The backdrop starts hidden and is shown only while the page is open.
        Obj_BackApp.SetActive(false);
    }

    public void OnOpen()
    {
        // Written on every call, even when the view is already open.
        PlayerPrefs.SetInt("car", 1);

        // Only one view at a time; a second call while one exists does nothing more.
        if (w != null) {
            return;
        }

        if (AdManager.ins != null) {
            AdManager.ins.PauseShowingBanner();
        }

        string scheme = "http://";
        string host = "car.mobadme.jp";
        string path1 = "/spg/spnew/";
        string mediaId = Server.GetBind("careward_mediaid", 0);
        string mid = "YOUR_CAREWARD_MID";       

        string token = Server.GetBind("careward_api_key", 0);
        string userId = SystemInfo.deviceUniqueIdentifier;
        // Verification value: SHA-1 of the device id followed by the configured key, written as
        // two lowercase hex digits per byte, so the 20-byte hash becomes a 40-character string.
        System.Security.Cryptography.SHA1 sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
        System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
        byte[] inBuf = enc.GetBytes(userId + token);
        byte[] outBuf = sha1.ComputeHash(inBuf);
        System.Text.StringBuilder s = new System.Text.StringBuilder();
        for (int i = 0; i < outBuf.Length; i++) {
            s.Append(String.Format("{0,0:x2}", outBuf[i]));
        }
        string crypt = s.ToString();

        Obj_BackApp.SetActive(true);

        // The view sits on its own persistent object, so it survives scene loads and is only
        // removed by OnClose or OnApplicationPause.
        w = new GameObject("WebViewObject").AddComponent<WebViewObject>();
        DontDestroyOnLoad(w);

        // Messages from the page are received and ignored.
        w.Init((msg) => {

        });
        w.SetVisibility(true);
        // Leaves an 80-pixel strip at the top uncovered.
        w.SetMargins(0, 80, 0, 0);
        w.LoadURL(scheme + host + path1  + mid + "/" + mediaId + "/index.php?user_id=" + userId + "&crypt=" + crypt, "ca");
    }

    public void OnClose()
    {
        // The server response is not used.
        ServerManager.instance.ChipAPI("car", 0, (res) => {
        });

        Obj_BackApp.SetActive(false);
        if (w != null) {
            Destroy(w.gameObject);
        }
        if (AdManager.ins != null) {
            AdManager.ins.ResumeShowingBanner();
        }
    }

    /// <summary>
    /// アプリポーズ時にWebViewを閉じ、再開時にバナー表示を再開する
    /// </summary>
    /// <param name="pauseStatus"></param>
    void OnApplicationPause(bool pauseStatus)
    {
        // Pausing while the page is open is handled like closing it: the server call and view
        // teardown match OnClose, but banners resume only when the app returns.
        if (pauseStatus) {
            Obj_BackApp.SetActive(false);
            if (w != null) {
                //ここでチップ達成の処理
                ServerManager.instance.ChipAPI("car", 0, (res) => {
                });
                Destroy(w.gameObject);
            }
        } else {
            if (AdManager.ins != null) {
                AdManager.ins.ResumeShowingBanner();
            }
        }
    }
}
