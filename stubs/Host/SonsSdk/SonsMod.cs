/*
 * Stand-in for the RedLoader mod loader and its SonsSdk mod base: the mod's start hooks, a
 * per-frame callback, logging and file-backed config categories (held in memory).
 */
using UnityEngine;

namespace SonsSdk
{
    public abstract partial class SonsMod
    {
        protected Action OnUpdateCallback { get; set; }
        public bool HarmonyPatchAll { get; protected set; }

        protected virtual void OnInitializeMod() { }
        protected virtual void OnSdkInitialized() { }
        protected virtual void OnGameStart() { }

        /// <summary>
        /// The loader's part after construction (and its Harmony patching): the three start hooks
        /// in order, then OnUpdateCallback once a frame.
        /// </summary>
        public void Start()
        {
            OnInitializeMod();
            OnSdkInitialized();
            OnGameStart();
            var host = new GameObject(GetType().Name);
            UnityEngine.Object.DontDestroyOnLoad(host);
            host.AddComponent<Runner>().mod = this;
        }

        private sealed class Runner : MonoBehaviour
        {
            internal SonsMod mod;

            private void Update() => mod.OnUpdateCallback?.Invoke();
        }
    }
}

namespace RedLoader
{
    public static partial class RLog
    {
        public static void Msg(string message) => Console.WriteLine("[RedLoader] " + message);
    }

    public partial class ConfigCategory(string identifier, string displayName, string filePath)
    {
        public string Identifier { get; } = identifier;
        public string DisplayName { get; } = displayName;
        public string FilePath { get; } = filePath;
    }

    public static partial class ConfigSystem
    {
        public static readonly List<ConfigCategory> Categories = new();

        public static ConfigCategory CreateFileCategory(string identifier, string displayName, string filePath)
        {
            var category = new ConfigCategory(identifier, displayName, filePath);
            Categories.Add(category);
            return category;
        }
    }
}
