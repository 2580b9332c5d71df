// Stand-in for the IGAWorks analytics plugin for Android. Not the SDK: it lists each event in order
// and sends nothing.
using System.Collections.Generic;
using UnityEngine;

namespace IgaworksUnityAOS
{
    public static class IgaworksUnityPluginAOS
    {
        public static readonly List<string> events = new List<string>();

        private static void Add(string e)
        {
            events.Add(e);
            Debug.Log("IGAWorks " + e);
        }

        public static void InitPlugin() { Add("InitPlugin"); }

        public static class Common
        {
            public static void startApplication() { Add("startApplication"); }
            public static void startSession() { Add("startSession"); }
            public static void endSession() { Add("endSession"); }
        }

        public static class Adbrix
        {
            public static void firstTimeExperience(string key) { Add("firstTimeExperience:" + key); }
            public static void retention(string key) { Add("retention:" + key); }
        }
    }
}
