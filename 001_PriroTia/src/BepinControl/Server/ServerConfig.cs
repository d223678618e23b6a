using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace BepinControl.Server
{
    /// <summary>
    /// The server service's configuration, stored as JSON and written on
    /// first run: users edit ApplicationId, GameId, AllowPlayerLinking and
    /// the other switches, and can switch a single effect off or mark it
    /// already fanned-out.
    /// </summary>
    public class ServerConfig
    {
        [JsonProperty("broadcast_effects_to_all_players")]
        public bool BroadcastEffectsToAllPlayers { get; set; }

        [JsonProperty("log_routed_rpcs")]
        public bool LogRoutedRpcs { get; set; }

        [JsonProperty("application_id")]
        public string ApplicationId { get; set; } = "YOUR_APPLICATION_ID";

        [JsonProperty("game_id")]
        public string GameId { get; set; } = "Valheim";

        /// <summary>
        /// Whether players in the world may link their own audiences.
        /// </summary>
        [JsonProperty("allow_player_linking")]
        public bool AllowPlayerLinking { get; set; } = true;

        /// <summary>
        /// Whether players without the PriroTia client mod hear about
        /// important things, as a chat message.
        /// </summary>
        [JsonProperty("notify_vanilla_clients")]
        public bool NotifyVanillaClients { get; set; } = true;

        /// <summary>
        /// Whether connectivity is checked as soon as the world starts.
        /// </summary>
        [JsonProperty("check_connectivity_on_start")]
        public bool CheckConnectivityOnStart { get; set; } = true;

        [JsonProperty("effects")]
        public Dictionary<string, EffectOverride> Effects { get; set; } = new Dictionary<string, EffectOverride>();

        public class EffectOverride
        {
            /// <summary>Deactivated: hidden from viewers, never started.</summary>
            [JsonProperty("inactive")]
            public bool Inactive { get; set; }

            /// <summary>
            /// Skip the fan-out machinery: true for effects that are
            /// already inherently world-scoped, overridable per effect here.
            /// </summary>
            [JsonProperty("skip_broadcast_fanout")]
            public bool SkipBroadcastFanout { get; set; }

            /// <summary>
            /// Whether the effect needs the PriroTia client mod on the
            /// target player's machine.
            /// </summary>
            [JsonProperty("requires_client_mod")]
            public bool RequiresClientMod { get; set; } = true;
        }

        private static string ConfigPath => Path.Combine(BepInEx.Paths.ConfigPath, "PriroTia-Server.json");

        /// <summary>
        /// Loads the config, writes a fresh one if missing, and merges any
        /// newly-registered effect ids in. isWorldScope marks effects that are
        /// inherently world-wide; needsClientMod flags the ones that need the
        /// client mod.
        /// </summary>
        public static ServerConfig LoadOrCreate(
            IEnumerable<string> knownEffects, Func<string, bool> isWorldScope, Func<string, bool> needsClientMod)
        {
            ServerConfig config = new ServerConfig();
            try
            {
                if (File.Exists(ConfigPath))
                {
                    // A file holding only "null" deserialises to null, so defaults are used
                    // instead.
                    config = JsonConvert.DeserializeObject<ServerConfig>(File.ReadAllText(ConfigPath))
                             ?? new ServerConfig();
                }
            }
            catch (Exception e)
            {
                Mod.mls.LogError($"PriroTia: could not read {ConfigPath}, using defaults this run: {e.Message}");
                // A broken file is neither merged nor saved over, so the user's edits stay on disk
                // to fix.
                return config;
            }

            // An "effects" key set to null in the file would otherwise make the merge below throw.
            config.Effects ??= new Dictionary<string, EffectOverride>();
            bool added = false;
            foreach (string code in knownEffects)
            {
                // Existing entries are never touched, so user overrides survive new releases; only
                // missing ids get defaults.
                if (!config.Effects.ContainsKey(code))
                {
                    config.Effects[code] = new EffectOverride
                    {
                        Inactive = false,
                        SkipBroadcastFanout = isWorldScope(code),
                        RequiresClientMod = needsClientMod(code)
                    };
                    added = true;
                }
            }

            // Writes only when something changed or no file exists yet, keeping the file untouched
            // on ordinary starts.
            if (added || !File.Exists(ConfigPath))
            {
                config.Save();
            }

            return config;
        }

        public void Save()
        {
            try
            {
                // Creates the config directory if needed; a failed write is logged and the
                // in-memory config stays in use.
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
            catch (Exception e)
            {
                Mod.mls.LogError($"PriroTia: could not write {ConfigPath}: {e.Message}");
            }
        }

        public EffectOverride For(string code)
        {
            // Unknown codes get a default override: active, fanned out, and requiring the client
            // mod. It is not stored.
            return Effects.TryGetValue(code, out EffectOverride o) ? o : new EffectOverride();
        }
    }
}
