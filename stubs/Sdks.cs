// Stand-ins for the Presage (PresageLib), Adjust (com.adjust.sdk) and Facebook (Facebook.Unity) SDKs: plain,
// printing what they would send.
using UnityEngine;

namespace PresageLib
{
    public static class Presage
    {
        public static void Initialize(string apiKey) { }
    }
}

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        internal string token;
        public AdjustEvent(string eventToken) { token = eventToken; }
    }

    public static class Adjust
    {
        public static void trackEvent(AdjustEvent adjustEvent) => Debug.Log("Adjust trackEvent " + adjustEvent.token);
    }
}

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// This calls onInitComplete before returning and never calls onHideUnity, unlike
        /// Facebook's SDK, which finishes later.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            IsInitialized = true;
            Debug.Log("FB Init");
            onInitComplete();
        }

        public static void ActivateApp() => Debug.Log("FB ActivateApp");
    }
}
