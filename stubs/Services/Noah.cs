// Stand-in for the Noah ad SDK's Unity plugin. Not the SDK: nothing is fetched or drawn. It logs and
// lists each call and answers at once, as the plugin does, by SendMessage to the object named "Noah" with
// JSON {"result": code}. Connect fails without an app key and secret; the other calls answer
// Unconnected until a Connect succeeded.
using System.Collections.Generic;
using UnityEngine;

namespace NoahUnity
{
    public interface NoahHandlerInterface
    {
        void OnCommit(string arg);
        void OnConnect(string arg);
        void OnDelete(string arg);
        void OnGetPoint(string arg);
        void OnGUID(string arg);
        void OnPurchased(string arg);
        void OnUsedPoint(string arg);
        void OnBannerView(string arg);
        void OnReview(string arg);
        void OnRewardView(string arg);
        void OnOffer(string arg);
        void OnShop(string arg);
        void NoahBannerWallViewControllerDidFnish(string arg);
        void NoahOfferViewControllerDidDisappear(string arg);
    }

    public class Noah
    {
        public enum Orientation { Portrait }
        public enum BannerSize { SizeStandard, SizeStandardFillParentWidth }
        public enum BannerEffect { EffectUp, EffectDown }
        public enum ResultState { Success, Failure, Unconnected, CommitOver, Ok, Close, Change, Mismatching, LackOfPoint }

        public static readonly Noah Instance = new Noah();

        /// <summary>Each call, in order.</summary>
        public readonly List<string> calls = new List<string>();
        public bool isBannerShown;
        private bool isConnected;

        public static ResultState ConvertResultState(int code) { return (ResultState)code; }

        private void Answer(string method, ResultState state)
        {
            GameObject handler = GameObject.Find("Noah");
            if (handler == null) {
                Debug.LogError("Noah: no object named Noah for " + method);
                return;
            }
            handler.SendMessage(method, "{\"result\":" + (int)state + "}");
        }

        private void Call(string call)
        {
            calls.Add(call);
            Debug.Log("Noah " + call);
        }

        private ResultState Connected() { return isConnected ? ResultState.Success : ResultState.Unconnected; }

        public void Connect(string consumerKey, string secretKey, string actionId, string callback)
        {
            Call("Connect");
            isConnected = !string.IsNullOrEmpty(consumerKey) && !string.IsNullOrEmpty(secretKey);
            Answer("OnConnect", isConnected ? ResultState.Success : ResultState.Failure);
        }

        public void SetGUID(string guid, string callback)
        {
            Call("SetGUID");
            Answer("OnGUID", Connected());
        }

        public void ShowBannerView(BannerSize size, float x, float y)
        {
            Call("ShowBannerView");
            isBannerShown = isConnected;
            Answer("OnBannerView", Connected());
        }

        public void Offer(string guid, Orientation orientation, string callback)
        {
            Call("Offer");
            Answer("OnOffer", Connected());
        }

        public Vector2 GetBannerSize(BannerSize size) { return new Vector2(320, 50); }
        public bool GetOfferFlag() { return isConnected; }
        public void SetBannerEffect(BannerEffect effect) { Call("SetBannerEffect:" + effect); }
        public void SetDebugMode(bool flag) { Call("SetDebugMode"); }
        public void CloseBanner() { Call("CloseBanner"); isBannerShown = false; }
        public void Suspend() { Call("Suspend"); }
        public void Resume() { Call("Resume"); }
        public void Close() { Call("Close"); isConnected = false; isBannerShown = false; }
    }
}
