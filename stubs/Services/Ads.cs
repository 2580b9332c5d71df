// Stand-ins for the ad networks' Unity managers (AdMob, AMoAd, Chartboost). Not the SDKs: nothing is
// fetched or drawn; each keeps which of its ads is shown and logs it.
using System.Collections;
using UnityEngine;

public class AD_AdMob : MonoBehaviour
{
    public static AD_AdMob ins;
    public bool isBannerShown;
    public bool isInterstitialShown;

    void Awake() { ins = this; }

    public IEnumerator ShowBanner() { isBannerShown = true; Debug.Log("AdMob banner shown"); yield break; }
    public IEnumerator ShowInterstitial() { isInterstitialShown = true; Debug.Log("AdMob interstitial shown"); yield break; }
    public void HideBanner() { isBannerShown = false; }
    public void HideInterstitial() { isInterstitialShown = false; }
}

public class AD_AMoAdManager : MonoBehaviour
{
    public static AD_AMoAdManager ins;
    public bool isBannerShown;
    public bool isWebviewBannerShown;
    public bool isInterstitialShown;
    public bool isWebviewInterstitialShown;

    void Awake() { ins = this; }

    public IEnumerator ShowBanner() { isBannerShown = true; Debug.Log("AMoAd banner shown"); yield break; }
    public IEnumerator ShowWebviewBanner() { isWebviewBannerShown = true; Debug.Log("AMoAd webview banner shown"); yield break; }
    public IEnumerator ShowInterstitial() { isInterstitialShown = true; Debug.Log("AMoAd interstitial shown"); yield break; }
    public IEnumerator ShowWebviewInterstitial() { isWebviewInterstitialShown = true; Debug.Log("AMoAd webview interstitial shown"); yield break; }
    public void HideBanner() { isBannerShown = false; }
    public void HideWebviewBanner() { isWebviewBannerShown = false; }
    public void HideInterstitial() { isInterstitialShown = false; }
    public void HideWebviewInterstitial() { isWebviewInterstitialShown = false; }
}

public class AD_Chartboost : MonoBehaviour
{
    public static AD_Chartboost instance;
    public bool isInterstitialShown;
    public bool isRewardVideoShown;

    void Awake() { instance = this; }

    public IEnumerator ShowInterstitial() { isInterstitialShown = true; Debug.Log("Chartboost interstitial shown"); yield break; }
    public IEnumerator ShowRewardVideo() { isRewardVideoShown = true; Debug.Log("Chartboost reward video shown"); yield break; }
}
