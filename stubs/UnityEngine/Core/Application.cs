// Stand-in for UnityEngine.Application (the engine is not available here).
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// A desktop player: platform from the OS, not the editor, fixed identifier and version, data paths
    /// under the output folder, persistent data from PERSISTENT_DATA_PATH.
    /// </summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised for every Debug message.</summary>
        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsLinux())
                {
                    return RuntimePlatform.LinuxPlayer;
                }
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.WindowsPlayer;
            }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static string identifier
        {
            get { return "com.studio.skirmish"; }
        }

        public static string version
        {
            get { return "1.2.2"; }
        }

        public static int targetFrameRate { get; set; }

        /// <summary>PERSISTENT_DATA_PATH, or "skirmish" under the user's local application data; created on use.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "skirmish");
                }
                path = path.TrimEnd('/', '\\');
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Assets"); }
        }

        public static string streamingAssetsPath
        {
            get { return dataPath + "/StreamingAssets"; }
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            Engine.Quit();
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }
    }
}
