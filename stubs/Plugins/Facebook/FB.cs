// Stand-in for Facebook.Unity.FB (Facebook SDK; the real SDK is not available here). Nothing is sent.
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static int Activations { get; private set; }

        /// <summary>
        /// Logs what it is given, initialises at once and calls onInitComplete.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Debug.Log("[FB] Init onInitComplete: " + (onInitComplete != null) + ", onHideUnity: " + (onHideUnity != null) + ", authResponse: " + authResponse);
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>
        /// App launch tracking: logs and counts the activations.
        /// </summary>
        public static void ActivateApp()
        {
            Debug.Log("[FB] ActivateApp");
            Activations++;
        }
    }
}
