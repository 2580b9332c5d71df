/*
 * Drives the Noah ad SDK for banners and the offer wall from a single persistent manager.
 * Configuration arrives either through InitStart or, polled each frame in Update, from
 * Server.GetBind once the server manager reports it is ready. A one-shot flag then runs the
 * connect chain: copy the keys, Connect, then SetGUID, then mark the manager connected and
 * optionally show the banner. SetRetry, Retry and OK share one slot holding the current action and
 * its success and failure callbacks. The NoahHandlerInterface handlers parse each JSON result and
 * either rerun that action through Retry or complete it through OK. A resume re-arms the connect
 * flag so the chain runs again.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using NoahUnity;
using SylaRiaFramework;


/// <summary>
/// 広告マネージャー-NOAH
/// 
/// 備考：
/// 優先度：縦長バナー型>>横長バナー型
/// 
/// </summary>
public class AD_NoahManager : MonoBehaviour, NoahHandlerInterface
{
    /// <summary> 広告を使用する m_Bind Noah_key </summary>
    public string debug_consumer_key = string.Empty;
    /// <summary> 広告を使用する m_Bind Noah_secret </summary>
    public string debug_secret_key = string.Empty;
    /// <summary> 広告を使用する m_Bind Noah_action </summary>
    public string debug_action_id = string.Empty;
    /// <summary>  Noah_key / Noah_secret / Noah_action </summary>
    public static string consumer_key = string.Empty, secret_key = string.Empty, action_id = string.Empty;

    /// <summary>
    /// Configuration read by the connect step in Update; it must hold each of the six keys read
    /// there, since the indexer throws KeyNotFoundException for a missing key.
    /// </summary>
    private Dictionary<string, string> bind = new Dictionary<string, string>();

    /// <summary> リトライ </summary>
    private System.Action retryFunc;
    private string retryFuncName = string.Empty;
    /// <summary>
    /// Success and failure callbacks of whichever action SetRetry registered last; there is one
    /// slot, so a newer SetRetry replaces an older pending one.
    /// </summary>
    private System.Action OKFunc;
    private System.Action FailFunc;

    /// <summary>
    /// Once true, Update stops polling the server and the connect step may run; nothing shown
    /// resets it.
    /// </summary>
    private bool isInitStart = false;
    /// <summary>
    /// One-shot trigger for the connect chain, consumed and cleared on the next Update.
    /// </summary>
    private bool isNoahConnectFlag = false;
    /// <summary>
    /// Retries already made for the current action; reset by SetRetry, by OK and on giving up.
    /// </summary>
    private int retryCnt = 0;

    /// <summary> インスタンス </summary>
    public static AD_NoahManager instance;

    /// <summary> コネクト状態 </summary>
    public static bool isConnected = false;

    /// <summary> From Server Bind / バナー位置を 上 </summary>
    public bool isBannerTop = false;
    /// <summary> From Server Bind / アニメーションを 上からスライド </summary>
    public bool isBannerTopToDown = false;

    /// <summary> バナー表示フラグ </summary>
    private bool isNoahBannerShow = true;
    /// <summary> From Server Bind / バナー表示フラグ </summary>
    public bool isBannerShow = false;
    /// <summary> バナー表示中 </summary>
    private bool isShowingBanner = false;

    #region public

    /// <summary>
    /// 動作処理を渡す
    /// ※InitSkipせず、LoadingActiveFalseとしたやつのための初期化
    /// </summary>
    /// <param name="dic"></param>
    public void InitStart(Dictionary<string, string> dic)
    {
        // Replaces the dictionary outright and arms the connect step, so the next Update connects
        // with these values instead of polling the server.
        bind = dic;
        isInitStart = true;
        isNoahConnectFlag = true;
    }


    /// <summary>
    /// バナーを閉じる
    /// </summary>
    public void CloseBanner()
    {
        Noah.Instance.CloseBanner();
    }


    /// <summary>
    /// オファーウォールを開けるかどうかを返す
    /// </summary>
    /// <returns></returns>
    public bool IsOpenWallCheck()
    {
        return Noah.Instance.GetOfferFlag();
    }


    /// <summary>
    /// オファーウォールを開く
    /// </summary>
    public void OpenWall()
    {
        //インタースティシャルを閉じる / 非アクティブ化
        AdManager.ins.DeactiveInterstitial();
        // Opens the offer wall in portrait for this device's identifier;
        // NoahOfferViewControllerDidDisappear calls HideInterstitial when the wall closes.
        Noah.Instance.Offer(SystemInfo.deviceUniqueIdentifier, Noah.Orientation.Portrait, null);
    }



























    /// <summary>
    /// バナーを表示する
    /// </summary>
    public void ShowBanner()
    {
        _ShowBanner();
    }


    /// <summary>
    /// バナーを隠す
    /// </summary>
    public void HideBanner()
    {
        Noah.Instance.CloseBanner();
    }

    #endregion



    #region Private



    /// <summary>
    /// バナーを表示する
    /// </summary>
    private void _ShowBanner()
    {
        // Nothing is shown until the SetGUID step of the connect chain has succeeded.
        if (!isConnected)
        {
            return;
        }

        // Cleared by OnBannerView on a Close result; nothing shown sets it back, so after that
        // every later call returns here.
        if (!isNoahBannerShow)
        {
            return;
        }

        //表示後だったら
        if (isShowingBanner)
        {
            //閉じる
            Noah.Instance.CloseBanner();
            // Any banner already on screen is closed before a new one is placed, so repeated calls
            // do not stack banners.
            isShowingBanner = false;
        }

        Noah.BannerSize bs;
        //Androidだったら
        if (Application.platform == RuntimePlatform.Android)
        {
            //横幅いっぱいのサイズ
            bs = Noah.BannerSize.SizeStandardFillParentWidth;
        }
        //Androidでないなら
        else
        {
            //標準サイズ
            bs = Noah.BannerSize.SizeStandard;
        }

        //バナーのサイズ
        Vector2 size = Noah.Instance.GetBannerSize(bs);
        // y stays 0 for a top banner; otherwise the banner sits flush with the bottom edge, for
        // example a 1920 pixel screen and a 100 pixel banner give y = 1820.
        float y = 0;
        //バナーが上ではないなら
        if (!isBannerTop)
        {
            //画面の下に置く
            y = Screen.height - size.y;
        }

        //エフェクト 上からスライド
        if (isBannerTopToDown)
        {
            Noah.Instance.SetBannerEffect(Noah.BannerEffect.EffectDown);
        }
        else
        {
            Noah.Instance.SetBannerEffect(Noah.BannerEffect.EffectUp);
        }

        // Showing goes through the retry slot, so an Unconnected or Failure result in OnBannerView
        // reruns ShowBannerView up to three more times; both callbacks are empty. When called from
        // the SetGUID success callback, this replaces that chain's slot.
        SetRetry(
        () =>
        {
            isShowingBanner = true;
            Noah.Instance.ShowBannerView(bs, 0, y);
        },
        () => { },
        () => { });
    }

    public void Awake()
    {
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        // The first manager becomes the shared instance and survives scene loads; any later copy
        // destroys its own GameObject and returns before touching the instance.
        instance = this;
        DontDestroyOnLoad(this.gameObject);
        this.gameObject.name = "Noah";
        Screen.sleepTimeout = 0;
    }

    public void Start()
    {
        // isConnected is static and is reset whenever a manager starts.
        isConnected = false;
    }

    private void Update()
    {
        if (!isInitStart)
        {
            // Polls until the server is ready, then copies the six Noah settings once. Add throws
            // if a key is already present, so this branch runs only while isInitStart is still
            // false.
            if (ServerManager.instance.isServerInited)
            {
                isInitStart = true;
                isNoahConnectFlag = true;

                bind.Add("noah_appkey", Server.GetBind("noah_appkey", 0));
                bind.Add("noah_seckey", Server.GetBind("noah_seckey", 0));
                bind.Add("noah_offerkey", Server.GetBind("noah_offerkey", 0));
                bind.Add("is_noah_banner_top", Server.GetBind("is_noah_banner_top", 0));
                bind.Add("is_noah_banner_top_to_down", Server.GetBind("is_noah_banner_top_to_down", 0));
                bind.Add("banner_rate_jp_noah", Server.GetBind("banner_rate_jp_noah", 0));
            }
        }

        if (!isInitStart)
        {
            return;
        }

        if (isNoahConnectFlag)
        {
            isNoahConnectFlag = false;
            Debug.Log("Noah Connect Start");

            /* 初期化処理 */ {
                consumer_key = bind["noah_appkey"];
                secret_key = bind["noah_seckey"];
                action_id = bind["noah_offerkey"];
                // These flags are true only when the server value is exactly "1"; any other text,
                // including an empty string, gives false.
                isBannerTop = bind["is_noah_banner_top"] == "1";
                isBannerTopToDown = bind["is_noah_banner_top_to_down"] == "1";
                isBannerShow = bind["banner_rate_jp_noah"] == "1";

                debug_consumer_key = consumer_key;
                debug_secret_key = secret_key;
                debug_action_id = action_id;

                Noah.Instance.SetDebugMode(false);
            }

            // Connect and SetGUID run in sequence: SetGUID starts only from Connect's success
            // callback, and isConnected is set only after SetGUID succeeds. A failure after the
            // retries are used up is only logged, so the chain stays stopped until
            // isNoahConnectFlag is set again.
            SetRetry(
            () => { Noah.Instance.Connect(consumer_key, secret_key, action_id, null);},
            () => { 
                Debug.Log("Noah Connect Finished");
                SetRetry(
                () => { Noah.Instance.SetGUID(SystemInfo.deviceUniqueIdentifier, null); },
                () => { 
                    Debug.Log("Noah SetGUID Finished");
                    isConnected = true;

                    if (isBannerShow)
                    {
                        _ShowBanner();
                    }

                    },
                () => { Debug.Log("Noah Failed SetGUID"); });
                },
            () => { Debug.Log("Noah Failed Connect_Commit"); });
        }
    }

    private void SetRetry(
        System.Action callback, 
        System.Action OKCallback, 
        System.Action FailCallback)
    {
        // Resets the count and stores the three actions before the first attempt, so results from
        // that attempt go to these callbacks.
        retryCnt = 0;
        retryFunc = callback;
        OKFunc = OKCallback;
        FailFunc = FailCallback;
        retryFunc();
    }

    private void Retry()
    {
        if (retryFunc == null)
        {
            Debug.LogError("Noah Not Set retryFunc");
            return;
        }

        retryCnt++;

        // The count reaches 1, 2 and 3 on the first three retries, so the action runs four times
        // in all; the fourth failed result resets the count and calls the failure callback
        // instead.
        if (retryCnt > 3)
        {
            retryCnt = 0;
            FailFunc();
            return;
        }

        Debug.Log("Noah "+ retryFuncName + "/retry cnt:" + retryCnt);
        retryFunc();
    }

    private void OK()
    {
        // The count is cleared before the success callback runs, so a SetRetry inside that
        // callback starts from zero.
        retryCnt = 0;
        OKFunc();
    }

    #endregion




    #region Pause/Quit

    /// <summary>
    /// アプリの中断・再開を検出して処理する
    /// </summary>
    /// <param name="flag">true:中断 / false:再開</param>

    public void OnApplicationPause(bool flag)
    {
        //中断時
        if (flag)
        {
            //バナー表示中フラグを下げる
            isShowingBanner = false;
            //接続済みの場合
            if (isConnected)
            {
                Noah.Instance.Suspend();
            }
        }
        else
        {
            //バナー表示中フラグを下げる
            isShowingBanner = false;
            //接続済みの場合
            if (isConnected)
            {
                Noah.Instance.Resume();
            }
            // A resume always re-arms the connect chain, so once configuration exists the next
            // Update reconnects and re-registers the GUID even if the manager was already
            // connected.
            isNoahConnectFlag = true;
        }
    }

    /// <summary>
    /// 現在の実行中止デストロイ
    /// </summary>
    public void OnDestroy()
    {
        // A duplicate destroyed in Awake leaves the surviving manager's SDK alone.
        if (instance != this)
        {
            return;
        }
        Noah.Instance.Suspend();
        Noah.Instance.Close();
    }


    public void On15minutes()
    {
    }




    #endregion







    #region NoahHandlerInterface

    /// <summary>
    /// コミット結果
    /// </summary>
    /// <param name="arg"></param>
    public void OnCommit(string arg)
    {
        // The same pattern runs through every handler: a payload that does not decode to a
        // Hashtable is ignored, and a missing "result" entry or a non-numeric value throws. A
        // result state with no case here calls neither Retry nor OK, so the current slot stays
        // pending.
        Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
        if (hash == null)
        {
            return;
        }
        string result = hash["result"].ToString();
        string action_id = hash["action_id"].ToString();
        string message = "Noah OnCommit\n" + Noah.ConvertResultState(int.Parse(result)) + "\n" + action_id;
        Debug.Log(message);
        switch (Noah.ConvertResultState(int.Parse(result)))
        {
            case Noah.ResultState.Unconnected: //未接続
                Debug.Log("Noah 未接続");
                Retry();
                break;
            // A commit Failure is treated as finished, not retried, as is CommitOver.
            case Noah.ResultState.Failure: //処理失敗
                Debug.Log("Noah インストールアクション元はなし");
                OK();
                break;
            case Noah.ResultState.Success: //処理成功
                Debug.Log("Noah Commit Inited");
                OK();
                break;
            case Noah.ResultState.CommitOver: //commit済み
                Debug.Log("Noah すでにcommit成功済み");
                OK();
                break;
        }
    }
    /// <summary>
    /// 接続完了
    /// </summary>
    /// <param name="arg"></param>
    public void OnConnect(string arg)
    {
        Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
        if (hash == null)
        {
            return;
        }
        Debug.Log(arg);

        string result = hash["result"].ToString();
        string message = "Noah OnConnect\n" + Noah.ConvertResultState(int.Parse(result));
        Debug.Log(message);
        switch (Noah.ConvertResultState(int.Parse(result)))
        {
            case Noah.ResultState.Unconnected: //未接続
                Debug.Log("Noah.ResultState.Unconnected");
                Retry();
                break;
            // Unlike a commit, a failed connect is retried, and after three retries the chain's
            // failure callback only logs.
            case Noah.ResultState.Failure: //処理失敗
                Debug.Log("Noah.ResultState.Failure");
                Retry();
                break;
            case Noah.ResultState.Success: //処理成功
                Debug.Log("Noah Inited");
                OK();
                break;
        }
    }
    /// <summary>
    /// 削除
    /// </summary>
    /// <param name="arg"></param>
    public void OnDelete(string arg)
    {
        Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
        if (hash == null)
        {
            return;
        }
        string result = hash["result"].ToString();
        string message = "OnDelete\n" + Noah.ConvertResultState(int.Parse(result));
        Debug.Log(message);
        switch (Noah.ConvertResultState(int.Parse(result)))
        {
            case Noah.ResultState.Unconnected:
                Retry();
                break;
            case Noah.ResultState.Failure: //処理失敗
                Retry();
                break;
            case Noah.ResultState.Success:
                OK();
                break;
        }
    }
    /// <summary>
    /// GetPoint
    /// </summary>
    /// <param name="arg"></param>
    public void OnGetPoint(string arg)
    {
        Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
        if (hash == null)
        {
            return;
        }
        string result = hash["result"].ToString();
        string point = hash["point"].ToString();
        string message = "OnGetPoint\n" + Noah.ConvertResultState(int.Parse(result)) + "\n" + point;
        Debug.Log(message);
        switch (Noah.ConvertResultState(int.Parse(result)))
        {
            case Noah.ResultState.Unconnected:
                Retry();
                break;
            case Noah.ResultState.Failure: //処理失敗
                Retry();
                break;
            case Noah.ResultState.Success: //処理成功
                OK();
                break;
        }
    }
    /// <summary>
    /// OnGUID
    /// </summary>
    /// <param name="arg"></param>
    public void OnGUID(string arg)
    {
        Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
        if (hash == null)
        {
            return;
        }
        string result = hash["result"].ToString();
        string message = "OnGUID\n" + Noah.ConvertResultState(int.Parse(result));
        Debug.Log(message);
        switch (Noah.ConvertResultState(int.Parse(result)))
        {
            case Noah.ResultState.Unconnected: //未接続
                Retry();
                break;
            case Noah.ResultState.Failure: //処理失敗
                Retry();
                break;
            case Noah.ResultState.Success: //処理成功
                OK();
                break;
        }
    }
    /// <summary>
    /// OnPurchased
    /// </summary>
    /// <param name="arg"></param>
    public void OnPurchased(string arg)
    {
        Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
        if (hash == null)
        {
            return;
        }
        string result = hash["result"].ToString();
        string goods_count = hash["goods_count"].ToString();

        string message = "OnPurchased\n" + Noah.ConvertResultState(int.Parse(result));
        // Each goods entry is read by an indexed key: a goods_count of "2" reads goods_id0 and
        // goods_id1.
        if (int.Parse(goods_count) > 0)
        {
            for (int i = 0; i < int.Parse(goods_count); i++)
            {
                message += "\n" + hash["goods_id" + i].ToString();
            }
        }
        switch (Noah.ConvertResultState(int.Parse(result)))
        {
            case Noah.ResultState.Unconnected: //未接続
                Retry();
                break;
            case Noah.ResultState.Failure: //処理失敗
                Retry();
                break;
            case Noah.ResultState.Success: //処理成功
                OK();
                break;
        }
    }
    /// <summary>
    /// OnUsedPoint
    /// </summary>
    /// <param name="arg"></param>
    public void OnUsedPoint(string arg)
    {
        Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
        if (hash == null)
        {
            return;
        }
        string result = hash["result"].ToString();
        string point = hash["point"].ToString();
        string message = "OnUsedPoint\n" + Noah.ConvertResultState(int.Parse(result)) + "\n" + point;
        Debug.Log(message);
        switch (Noah.ConvertResultState(int.Parse(result)))
        {
            case Noah.ResultState.Unconnected: //未接続
                Retry();
                break;
            case Noah.ResultState.Failure: //処理失敗
                Retry();
                break;
            case Noah.ResultState.Success: //処理成功
                OK();
                break;
            // Mismatching and LackOfPoint complete the action rather than retrying it.
            case Noah.ResultState.Mismatching: //不正検知
                OK();
                break;
            case Noah.ResultState.LackOfPoint: //ポイント不足
                OK();
                break;
        }
    }
    /// <summary>
    /// OnBannerView
    /// </summary>
    /// <param name="arg"></param>
    public void OnBannerView(string arg)
    {
        Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
        if (hash == null)
        {
            return;
        }
        string result = hash["result"].ToString();
        string message = "OnBannerView\n" + Noah.ConvertResultState(int.Parse(result));
        Debug.Log(message);
        switch (Noah.ConvertResultState(int.Parse(result)))
        {
            case Noah.ResultState.Unconnected: //未接続
                Retry();
                break;
            case Noah.ResultState.Failure: //処理失敗
                Retry();
                break;
            case Noah.ResultState.Success: //処理成功
                OK();
                break;
            case Noah.ResultState.Ok: //広告あり
                OK();
                break;
            // A Close result turns off isNoahBannerShow, which stops _ShowBanner from showing any
            // banner later.
            case Noah.ResultState.Close: //広告終了
                Debug.Log("Noah Banner Close");
                isNoahBannerShow = false;
                OK();
                break;
            case Noah.ResultState.Change: //ページ変遷
                OK();
                break;
        }
    }
    /// <summary>
    /// OnReview
    /// </summary>
    /// <param name="arg"></param>
    public void OnReview(string arg)
    {
        Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
        if (hash == null)
        {
            return;
        }
        string result = hash["result"].ToString();
        string message = "OnReview\n" + Noah.ConvertResultState(int.Parse(result));
        Debug.Log(message);
        switch (Noah.ConvertResultState(int.Parse(result)))
        {
            case Noah.ResultState.Unconnected: //未接続
                Retry();
                break;
            case Noah.ResultState.Failure: //処理失敗
                Retry();
                break;
            case Noah.ResultState.Success: //処理成功
                OK();
                break;
            case Noah.ResultState.Ok: //広告あり
                OK();
                break;
            case Noah.ResultState.Close: //広告終了
                OK();
                break;
        }
    }
    /// <summary>
    /// OnRewardView
    /// </summary>
    /// <param name="arg"></param>
    public void OnRewardView(string arg)
    {
        Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
        if (hash == null)
        {
            return;
        }
        string result = hash["result"].ToString();
        string message = "OnRewardView\n" + Noah.ConvertResultState(int.Parse(result));
        Debug.Log(message);
        switch (Noah.ConvertResultState(int.Parse(result)))
        {
            case Noah.ResultState.Unconnected: //未接続
                Retry();
                break;
            case Noah.ResultState.Failure: //処理失敗
                Retry();
                break;
            case Noah.ResultState.Success: //処理成功
                OK();
                break;
        }
    }
    /// <summary>
    /// OnOffer
    /// </summary>
    /// <param name="arg"></param>
    public void OnOffer(string arg)
    {
        Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
        if (hash == null)
        {
            return;
        }
        string result = hash["result"].ToString();
        string message = "OnOffer\n" + Noah.ConvertResultState(int.Parse(result));
        Debug.Log(message);
        // Offer and shop results are only logged; they neither retry nor complete the current
        // slot.
        switch (Noah.ConvertResultState(int.Parse(result)))
        {
            case Noah.ResultState.Success: //処理成功
                break;
            case Noah.ResultState.Close: //広告終了
                break;
        }
    }
    /// <summary>
    /// OnShop
    /// </summary>
    /// <param name="arg"></param>
    public void OnShop(string arg)
    {
        Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
        if (hash == null)
        {
            return;
        }
        string result = hash["result"].ToString();
        string message = "OnShop\n" + Noah.ConvertResultState(int.Parse(result));
        Debug.Log(message);
        switch (Noah.ConvertResultState(int.Parse(result)))
        {
            case Noah.ResultState.Success: //処理成功
                break;
            case Noah.ResultState.Close: //広告終了
                break;
        }
    }
    /// <summary>
    /// Banner終了
    /// </summary>
    /// <param name="arg"></param>
    public void NoahBannerWallViewControllerDidFnish(string arg)
    {
    }
    /// <summary>
    /// Offer終了
    /// </summary>
    /// <param name="arg"></param>
    public void NoahOfferViewControllerDidDisappear(string arg)
    {
        //インタースティシャルを更新 / 戻る
        if (AdManager.ins != null)
        {
            // Guarded because the ad manager may not exist when the offer view goes away.
            AdManager.ins.HideInterstitial();
        }
    }

    #endregion
}
