/* Stand-in for the BepInEx 5 plugin base: a MonoBehaviour with its own log source and config. */
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public abstract partial class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; } = new();

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = BepInEx.Logging.Logger.CreateLogSource(info?.Name ?? GetType().Name);
        }
    }
}
