using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ConnectorLib.JSON;
using Last.Battle;
using Last.Data;
using Last.Data.Master;
using Last.Data.User;
using Last.Management;
using Newtonsoft.Json.Linq;
using UnityEngine;
using PriroTia.Utilities;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Starts a random encounter where the enemies represent the requesting viewer. A
    /// viewer gets one enemy, a Pro subscriber two and a Max subscriber three, each
    /// wearing the viewer's avatar.
    /// </summary>
    [Effect("viewerbattle")]
    public class ViewerBattle : Effect
    {
        public ViewerBattle(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        // The most levels added on top of the party level, and the cap on how far
        // an enemy's HP is scaled.
        private const int MAX_LEVEL_BONUS = 5;
        private const float MAX_HP_SCALE = 6;

        // The gain in combat stats is capped and then weighted down.
        private const float MAX_COMBAT_SCALE = 2;
        private const float ATTACK_WEIGHT = 0.50f;
        private const float DEFENSE_WEIGHT = 0.20f;

        // How long to wait for the battle to start before giving up on the scaling.
        private const float STARTUP_TIMEOUT = 20;
        private const int MAX_NAME_LENGTH = 16;

        // Avatars that are defined in the mod itself rather than downloaded.
        private const string GHOST_ASSET = "ghost";
        private const string CROWD_ASSET = "crowd";

        // Only one viewer battle is tracked at a time.
        private static PendingBattle m_pending;

        // How the summoner is represented. A viewer's name and chat are given to their
        // enemies, while a ghost or the crowd uses a generic avatar.
        public enum Summoner { Viewer, Crowd, Anonymous }

        /// <summary>The subscription tier that earns the larger party.</summary>
        private enum Tier { None, Pro, Max }

        private readonly struct Identity
        {
            public readonly string Name;
            public readonly string Url;

            // Avatars bundled with the mod, used instead of a downloaded picture.
            public readonly string[] Assets;

            public readonly Summoner Kind;

            public Identity(string name, string url, params string[] assets) : this(Summoner.Viewer, name, url, assets) { }

            public Identity(Summoner kind, string name, string url, params string[] assets)
            {
                Kind = kind;
                Name = name;
                Url = url;
                Assets = assets;
            }
        }

        private class PendingBattle
        {
            public Sprite[] Sprites;
            public string ViewerName;

            // The viewer's name as reported, before it is cleaned up for display.
            public string RawViewerName;
            public Summoner Kind;
            public int Level;
            public bool StatsApplied;
            public float Expiry;

            public readonly Dictionary<int, Sprite> Assigned = new Dictionary<int, Sprite>();
            public readonly Dictionary<string, string> OriginalNames = new Dictionary<string, string>();

            // Chat lines shown in the battle so far, limited by the speaker's allowance.
            public int MessagesShown;
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                TwitchChat.ApplyChannelFromRequest(request);
                // Retry asks for the effect to be tried again later instead of failing it.
                if (!EncounterUtility.CanStartEncounter()) return EffectResponse.Retry(request.ID);

                Identity identity = ResolveIdentity(request);
                Tier tier = GetTier(request);

                AvatarStatus status = ResolveSprites(identity, BadgeAsset(tier), out Sprite[] sprites);
                // The avatar is still loading, so the request is retried rather than starting
                // without it.
                if (status == AvatarStatus.Pending)
                {
                    PriroTiaMod.LogDebug("viewerbattle: waiting on avatar " + identity.Url);
                    return EffectResponse.Retry(request.ID);
                }
                if (status == AvatarStatus.Failed)
                    PriroTiaMod.LogDebug($"viewerbattle: no usable art (url={identity.Url ?? "<none>"}, assets=[{string.Join(", ", identity.Assets)}]), using default sprites");

                string name = SanitizeName(identity.Name);
                int partyLevel = GetPartyLevel();
                // Party level 22 gives enemies of level 27.
                int level = LevelBonus(partyLevel) + partyLevel;
                int count = EnemyCount(tier);

                if (!EncounterUtility.TryStartRandomEncounter(count)) return EffectResponse.Retry(request.ID);

                // Tracking starts only after the encounter has started, so a Retry earlier in this
                // method leaves nothing pending.
                m_pending = new PendingBattle
                {
                    Sprites = sprites,
                    ViewerName = name,
                    RawViewerName = identity.Name,
                    Kind = identity.Kind,
                    Level = level,
                    Expiry = Time.time + STARTUP_TIMEOUT
                };

                PriroTiaMod.LogDebug($"viewerbattle: started for '{name}' tier={tier} enemies={count} partyLv={partyLevel} enemyLv={level} sprites={sprites.Length}");
                // The sanitized name can be null for a name made only of brackets, so the
                // request's viewer name is used instead.
                PriroTiaMod._msgs.Enqueue($"{name ?? request.viewer} attacks! (Lv{level})");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.LogDebug("effect error: " + e);
                return EffectResponse.Retry(request.ID);
            }
        }

        /// <summary>
        /// Finishes the scaling once the battle is ready, since the enemy roster only
        /// exists once the battle has started, so this is done on a tick.
        /// </summary>
        public static void Tick()
        {
            PendingBattle pending = m_pending;
            if (pending == null) return;

            try
            {
                BattlePlugManager plug = BattlePlugManager.instance;
                if (plug == null || !plug.IsBattle())
                {
                    // Before the battle starts, the pending entry waits until the timeout. Once
                    // stats were applied, the battle being gone means it ended, so the names are
                    // restored and the entry is dropped.
                    if (pending.StatsApplied || Time.time > pending.Expiry)
                    {
                        RestoreNames(pending);
                        m_pending = null;
                    }
                    return;
                }

                Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<BattleEnemyData> enemies = plug.GetEnemyUnits();
                if (enemies == null || enemies.Length == 0) return;

                for (int slot = 0; slot < enemies.Length; slot++)
                {
                    BattleEnemyData enemy = enemies[slot];
                    var info = enemy?.BattleUnitDataInfo;
                    if (info == null) continue;

                    // Stats and names are changed once, on the first tick that finds enemies.
                    // Sprites are set again on every tick.
                    if (!pending.StatsApplied)
                    {
                        Scale(info.Parameter, pending.Level);
                        OverrideName(enemy.MonsterMaster, pending);
                    }

                    Sprite sprite = SpriteFor(pending, slot);
                    if (sprite != null)
                        info.BattleSpriteEntity?.SetSprite(sprite);
                }

                // Set even when no enemy had unit info, so scaling is never retried for this
                // battle.
                pending.StatsApplied = true;
            }
            catch (Exception e)
            {
                // Tracking is dropped on error so the same failure is not repeated on every tick.
                PriroTiaMod.LogDebug("viewer battle tick error: " + e);
                RestoreNames(pending);
                m_pending = null;
            }
        }

        /// <summary>
        /// Shows a viewer's chat in the battle, subject to their allowance. Returns false
        /// when there is no battle or when it is not their battle.
        /// </summary>
        public static bool TrySpeak(ChatLine line)
        {
            PendingBattle pending = m_pending;
            // Chat is relayed only after the first enemy pass, so lines are not shown while the
            // battle is still loading.
            if (pending == null || !pending.StatsApplied) return false;
            // An anonymous summoner has no identity to attach chat to.
            if (pending.Kind == Summoner.Anonymous) return false;

            BattlePlugManager plug;
            try
            {
                plug = BattlePlugManager.instance;
                if (plug == null || !plug.IsBattle()) return false;
            }
            catch { return false; }

            int allowed;
            string speaker;
            if (pending.Kind == Summoner.Crowd)
            {
                // Any chatter with an allowance may speak for the crowd, up to the
                // crowd's shared limit.
                if (!TwitchChat.TryGetAllowance(line, out _, out int crowdAllowed)) return false;

                allowed = TwitchChat.CrowdMessages;
                speaker = SanitizeName(line.DisplayName) ?? line.Login;
            }
            else
            {
                if (!IsSameViewer(pending, line)) return false;
                if (!TwitchChat.TryGetAllowance(line, out _, out allowed)) return false;

                speaker = pending.ViewerName ?? SanitizeName(line.DisplayName) ?? line.Login;
            }

            // The count is kept for the whole battle, so the allowance caps the total, not a rate.
            if (pending.MessagesShown >= allowed) return false;

            string message = TwitchChat.SanitizeMessage(line.Text);
            if (message.Length == 0) return false;

            pending.MessagesShown++;
            PriroTiaMod._msgs.Enqueue(speaker + ": " + message);
            PriroTiaMod.LogDebug($"viewerbattle: relayed chat {pending.MessagesShown}/{allowed} from {line.Login} ({pending.Kind})");
            return true;
        }

        /// <summary>
        /// Whether a chat line is from the viewer who summoned the battle, comparing
        /// both the login and the display name. An empty name never counts.
        /// </summary>
        private static bool IsSameViewer(PendingBattle pending, ChatLine line)
        {
            // Spaces in a name may arrive as plus signs.
            string wanted = pending.RawViewerName?.Replace('+', ' ').Trim();
            if (string.IsNullOrEmpty(wanted)) return false;

            return string.Equals(wanted, line.Login, StringComparison.OrdinalIgnoreCase)
                || string.Equals(wanted, line.DisplayName, StringComparison.OrdinalIgnoreCase);
        }

        private const string TIER_MAX = "max";
        private const string TIER_PRO = "pro";

        /// <summary>
        /// Resolves the viewer who triggered the effect, preferring the first entry of
        /// the request's viewers. A ghost or the crowd gets the bundled avatars, and
        /// otherwise the first target, then the viewer name, is used.
        /// </summary>
        private static Identity ResolveIdentity(EffectRequest request)
        {
            JToken viewer = FirstEntry(request.viewers);
            if (viewer != null)
            {
                string displayName = Field(viewer, "name");
                string avatar = Field(viewer, "avatar", "image");
                // A viewer entry with neither a name nor an avatar falls through to the summoner
                // name and the targets.
                if (!string.IsNullOrEmpty(displayName) || !string.IsNullOrEmpty(avatar))
                    return new Identity(displayName, avatar);
            }

            // A ghost and the crowd have no name or avatar of their own, so they get
            // the bundled avatars.
            string name = request.viewer;
            if (string.Equals(name, "a ghost", StringComparison.OrdinalIgnoreCase))
                return new Identity(Summoner.Anonymous, "a ghost", null, GHOST_ASSET, CROWD_ASSET);
            if (string.Equals(name, "the crowd", StringComparison.OrdinalIgnoreCase))
                return new Identity(Summoner.Crowd, "the crowd", null, CROWD_ASSET, GHOST_ASSET);

            JToken target = FirstEntry(request.targets);
            return target == null ? new Identity(name, null) : new Identity(Field(target, "name") ?? name, Field(target, "avatar", "image"));
        }

        /// <summary>
        /// Resolves the viewer's subscription tier from the subscriptions of the first
        /// viewer, or of the first target when the viewer has none.
        /// </summary>
        private static Tier GetTier(EffectRequest request)
        {
            // The target's subscriptions are used only when the viewer entry has no subscriptions
            // field.
            var subscriptions = FirstEntry(request.viewers)?["subscriptions"]
                ?? FirstEntry(request.targets)?["subscriptions"];
            if (subscriptions == null) return Tier.None;

            Tier tier = Tier.None;
            foreach (var setting in subscriptions)
            {
                // Max outranks Pro, so stop as soon as it is confirmed.
                string value = setting?.Value<string>();
                if (string.Equals(value, TIER_MAX, StringComparison.OrdinalIgnoreCase))
                    return Tier.Max;
                if (string.Equals(value, TIER_PRO, StringComparison.OrdinalIgnoreCase))
                    tier = Tier.Pro;
            }
            return tier;
        }

        private static int EnemyCount(Tier tier)
        {
            return tier switch { Tier.Max => 3, Tier.Pro => 2, _ => 1 };
        }

        private static string BadgeAsset(Tier tier)
        {
            // The tier text is passed as the badge name. With no tier there is no badge.
            return tier switch { Tier.Max => TIER_MAX, Tier.Pro => TIER_PRO, _ => null };
        }

        private static JToken FirstEntry(JArray array)
        {
            if (array == null) return null;
            // Null entries are skipped, so a leading null does not hide a later viewer.
            foreach (JToken entry in array)
                if (entry != null) return entry;
            return null;
        }

        /// <summary>
        /// Keys are tried in order, and the first non-empty value wins, so "avatar" is preferred
        /// over "image".
        /// </summary>
        private static string Field(JToken identity, params string[] keys)
        {
            if (identity == null) return null;
            foreach (string key in keys)
            {
                string value = identity[key]?.Value<string>();
                if (!string.IsNullOrEmpty(value)) return value;
            }
            return null;
        }

        private static AvatarStatus ResolveSprites(Identity identity, string badge, out Sprite[] sprites)
        {
            string[] assets = identity.Assets;
            // Bundled avatars that fail to load are skipped. The result is Failed only when none
            // of them loaded.
            if (assets != null && assets.Length > 0)
            {
                var loaded = new List<Sprite>(identity.Assets.Length);
                foreach (string asset in identity.Assets)
                    if (AvatarLoader.TryGet(null, asset, badge, out Sprite s) == AvatarStatus.Ready) loaded.Add(s);

                sprites = loaded.ToArray();
                return sprites.Length > 0 ? AvatarStatus.Ready : AvatarStatus.Failed;
            }

            AvatarStatus status = AvatarLoader.TryGet(identity.Url, null, badge, out Sprite sprite);
            sprites = sprite != null ? new[] { sprite } : Array.Empty<Sprite>();
            return status;
        }

        private static Sprite SpriteFor(PendingBattle pending, int slot)
        {
            Sprite[] sprites = pending.Sprites;
            if (sprites == null || sprites.Length == 0) return null;

            // A single avatar is worn by every enemy.
            if (pending.Sprites.Length == 1) return pending.Sprites[0];

            // The lead enemy always gets the first avatar, the rest are picked at
            // random and kept stable between ticks.
            if (slot == 0) return pending.Sprites[0];
            // Remembered per slot so the random pick does not change between ticks.
            if (!pending.Assigned.TryGetValue(slot, out Sprite sprite))
            {
                sprite = pending.Sprites[PriroTiaMod.rnd.Next(pending.Sprites.Length)];
                pending.Assigned[slot] = sprite;
            }
            return sprite;
        }

        /// <summary>
        /// Replaces the name shown for an enemy's monster with the viewer's display
        /// name, remembering the original so it can be put back.
        /// </summary>
        private static void OverrideName(Monster master, PendingBattle pending)
        {
            if (string.IsNullOrEmpty(pending.ViewerName)) return;
            string key = master?.MesIdName;
            // Several enemies can share one monster entry, so only the first sighting saves the
            // original text; saving again would record the viewer's name as the original.
            if (string.IsNullOrEmpty(key) || pending.OriginalNames.ContainsKey(key)) return;

            if (!Il2CppSystem.SingletonMonoBehaviour<MessageManager>.isAvailable) return;
            var messages = Il2CppSystem.SingletonMonoBehaviour<MessageManager>.Instance?.GetMessageDictionary();
            if (messages == null) return;

            // A null original marks a key that did not exist before, so restoring removes it
            // instead of writing null back.
            pending.OriginalNames[key] = messages.ContainsKey(key) ? messages[key] : null;
            messages[key] = pending.ViewerName;
        }

        /// <summary>
        /// Puts the original monster names back so the override does not persist once
        /// the battle is done.
        /// </summary>
        private static void RestoreNames(PendingBattle pending)
        {
            if (pending.OriginalNames.Count == 0) return;
            try
            {
                if (Il2CppSystem.SingletonMonoBehaviour<MessageManager>.isAvailable)
                {
                    var messages = Il2CppSystem.SingletonMonoBehaviour<MessageManager>.Instance?.GetMessageDictionary();
                    if (messages != null)
                        foreach (var entry in pending.OriginalNames)
                        {
                            if (entry.Value == null) messages.Remove(entry.Key);
                            else messages[entry.Key] = entry.Value;
                        }
                }
            }
            catch (Exception e)
            {
                PriroTiaMod.LogDebug("viewer battle name restore error: " + e);
            }
            // Cleared even when the restore failed, so a later call never puts stale names back.
            pending.OriginalNames.Clear();
        }

        /// <summary>
        /// Makes a display name safe to use as an enemy name by dropping brackets and
        /// braces and limiting its length.
        /// </summary>
        private static string SanitizeName(string viewer)
        {
            if (string.IsNullOrEmpty(viewer)) return null;

            var builder = new StringBuilder(viewer.Length);
            string normalised = viewer.Replace('+', ' ');
            for (int i = 0; i < normalised.Length; i++)
            {
                char c = normalised[i];
                if ("{}[]<>".IndexOf(c) >= 0) continue;
                builder.Append(c);
            }

            string name = builder.ToString().Trim();
            // Trimmed again after cutting, so no trailing space is left at the cut. "[Big+Bob]"
            // becomes "Big Bob".
            if (name.Length > MAX_NAME_LENGTH) name = name.Substring(0, MAX_NAME_LENGTH).TrimEnd();
            // A name that is empty after cleaning becomes null, and callers fall back to other
            // names on null.
            return name.Length > 0 ? name : null;
        }

        /// <summary>
        /// Scales an enemy's stats, never weakening one. An enemy already at or above
        /// the target level is left alone.
        /// </summary>
        private static void Scale(CharacterParameterBase parameter, int level)
        {
            if (parameter == null) return;

            // Clamped to 1 so the division below cannot be by zero.
            int baseLevel = Math.Max(1, parameter.ConfirmedLevel());
            // Returning here means raw is always above 1, so no stat is ever lowered.
            if (level <= baseLevel) return;

            // For base level 10 and target 27, raw is 2.7. HP scales by 2.7, but the combat scale
            // is capped at 2.
            float raw = level / (float)baseLevel;
            float combatScale = Math.Min(raw, MAX_COMBAT_SCALE);

            // Read before the base values are overwritten, so each stat is scaled from its
            // unscaled value.
            int hp = parameter.ConfirmedMaxHp();
            int attack = parameter.ConfirmedAttack();
            int defense = parameter.ConfirmedDefense();

            parameter.BaseLevel = level;
            parameter.BaseMaxHp = Mathf.RoundToInt(hp * Math.Min(raw, MAX_HP_SCALE));
            parameter.BaseAttack = Weighted(attack, combatScale, ATTACK_WEIGHT);
            parameter.BaseDefense = Weighted(defense, combatScale, DEFENSE_WEIGHT);
            // Set after the new max HP so the enemy starts at full health.
            parameter.currentHP = parameter.ConfirmedMaxHp();
        }

        private static int Weighted(int value, float scale, float weight)
        {
            // With scale 2 and weight 0.5 the factor is 1.5, so 100 attack becomes 150. With
            // weight 0.2, 100 defense becomes 120.
            return Mathf.RoundToInt(value * (1 + (scale - 1) * weight));
        }

        /// <summary>
        /// One extra level for every four party levels, capped at five.
        /// </summary>
        private static int LevelBonus(int partyLevel)
        {
            // Party level 10 gives 2, so the enemies are level 12. Party level 22 or higher gives
            // the cap of 5.
            return Math.Min(partyLevel / 4, MAX_LEVEL_BONUS);
        }

        /// <summary>
        /// The highest level currently held by any present party member, falling back
        /// to 1 when the party data is not available.
        /// </summary>
        private static int GetPartyLevel()
        {
            int level = 1;
            // Four member slots are read. A slot that throws or has no parameters is skipped, and
            // the level never drops below 1.
            for (int i = 0; i < 4; i++)
            {
                OwnedCharacterData character;
                try
                {
                    character = UserDataManager.Instance()?.GetMemberData(i);
                }
                catch { continue; }
                if (character?.parameter == null) continue;
                level = Math.Max(level, character.parameter.ConfirmedLevel());
            }
            return level;
        }
    }
}
