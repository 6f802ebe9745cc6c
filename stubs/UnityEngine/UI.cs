// Stand-in for the Unity engine, not Unity's code: the UI, networking, event-system and scene-management types the
// game names, and a stand-in for the Unity Ads service (no ad network: a shown ad is printed and reported finished).
using System;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = new Color(1, 1, 1, 1);
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Button : Behaviour
    {
        public Image image { get { return GetComponent<Image>(); } }
    }

    public class InputField : Behaviour { }
}

namespace UnityEngine.Networking
{
    public class NetworkWriter { }
    public class NetworkReader { }

    public class NetworkBehaviour : MonoBehaviour
    {
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem { }
}

namespace UnityEngine.SceneManagement
{
    public class SceneManager { }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static bool s_initialized;
        public static void Initialize(string gameId) { s_initialized = true; }
        public static bool IsReady(string placementId) { return s_initialized; }

        public static void Show(string placementId, ShowOptions options)
        {
            Console.WriteLine("[ad shown] " + placementId);
            options.resultCallback(ShowResult.Finished);
        }
    }
}
