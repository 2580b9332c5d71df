// Stand-ins for the offer wall (Tapjoy), in-app billing, social posting and web view plugins. Not
// the SDKs: each records what it was asked and logs it. Billing always answers unpaid and grants
// nothing; the web view loads nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TapjoyLib : MonoBehaviour
{
    public static TapjoyLib instance;
    public int offersShown;

    void Awake() { instance = this; }

    public void GetShowOffers()
    {
        offersShown++;
        Debug.Log("Tapjoy offer wall opened");
    }
}

public class InAppBillingManager : MonoBehaviour
{
    public static InAppBillingManager instance;
    /// <summary>The product indexes asked for, in order.</summary>
    public readonly List<int> asked = new List<int>();

    void Awake() { instance = this; }

    public void OnBuy(int index)
    {
        asked.Add(index);
        Debug.Log("InAppBilling " + index + ": unpaid");
    }
}

public class SNSManager : MonoBehaviour
{
    public static SNSManager instance;
    /// <summary>Each post: network, text, url, image path.</summary>
    public readonly List<string[]> posts = new List<string[]>();

    void Awake() { instance = this; }

    public void PostToTwitter(string text, string url, string imagePath) { Post("twitter", text, url, imagePath); }
    public void PostToFacebook(string text, string url, string imagePath) { Post("facebook", text, url, imagePath); }

    private void Post(string network, string text, string url, string imagePath)
    {
        posts.Add(new[] { network, text, url, imagePath });
        Debug.Log("SNS " + network + ": " + text + " " + url + " " + imagePath);
    }
}

public class WebViewObject : MonoBehaviour
{
    public string url;
    public bool isVisible;

    public void Init(Action<string> cb) { }
    public void SetVisibility(bool visible) { isVisible = visible; }
    public void SetMargins(int left, int top, int right, int bottom) { }

    public void LoadURL(string url, string name)
    {
        this.url = url;
        Debug.Log("WebView " + name + ": " + url);
    }
}
