/*
 * Spawns item props from the game's Resources spawnable catalog, or from prefabs found by
 * GwyfOffCatalogPrefabDiscovery, at a point in front of a player. ResolveSpawnable maps an effect
 * kind to a catalog row by trying fixed IDs, prefab components and name substrings in a set order
 * per kind. The local-streamer entry points check the network role: on the host they spawn
 * directly through the server helpers, and on a plain client they only send the kind to the host
 * through PriroTiaItemNetwork. The server helpers compute a floor-snapped pose, instantiate,
 * find the pickup Item, stop its physics and only then call NetworkServer.Spawn.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;

namespace PriroTia
{
    using Object = UnityEngine.Object;

    /// <summary>
    /// Server: spawns catalog <see cref="SpawnableSO"/> props near a player's camera
    /// (<see cref="NetworkServer.Spawn"/> for physical toys).
    /// </summary>
    internal static class GwyfItemSpawnHelper
    {
        /// <summary>
        /// One-shot flag for the catalog debug dump. It is set before the catalog is loaded, so a
        /// missing catalog is also reported only once per process.
        /// </summary>
        private static bool s_catalogHintDumpDone;
        /// <summary>
        /// Horizontal distance from the player's root to the spawn point, measured along the
        /// flattened facing direction.
        /// </summary>
        private const float SpawnForwardDistance = 1.35f;
        /// <summary>
        /// The floor probe starts this far above the candidate point and reaches this far below it,
        /// so it covers an 11-unit vertical span in total.
        /// </summary>
        private const float SpawnRaycastUp = 3f;
        private const float SpawnRaycastDown = 8f;
        /// <summary>
        /// Small lift above the raycast hit so the prop's pivot does not start exactly on the floor
        /// surface.
        /// </summary>
        private const float GroundLift = 0.08f;

        /// <summary>
        /// Substrings used only by the one-time debug dump. Spawning never reads them.
        /// </summary>
        private static readonly string[] s_catalogHintKeywords =
        {
            "debt", "chess", "frog", "bing", "gacha", "voice", "sled", "dice", "bongo"
        };

        /// <summary>
        /// Writes one log line tagging where a spawn went through (host, client request, catalog or
        /// off-catalog) with the GameStateManager snapshot. It still logs a line when the mod
        /// instance or manager is not available.
        /// </summary>
        private static void LogItemSpawnCcState(string channel, PriroTiaSpawnItemKind kind)
        {
            var gsm = PriroTiaMod.Instance?.GameStateManager;
            if (gsm != null)
                GameStateManager.LogPriroTia(
                    $"Item spawn ({channel}) kind={kind} — {gsm.FormatPriroTiaSpawnSnapshot()}"
                );
            else
                GameStateManager.LogPriroTia($"Item spawn ({channel}) kind={kind} — (no GameStateManager)");
        }

        /// <summary>
        /// Dumps the catalog in two passes: first the rows whose names contain any keyword, with
        /// the keywords they matched, then every row with its prefab presence and Item script
        /// types. It does nothing when disabled, when no logger is given, or after it has already
        /// run once.
        /// </summary>
        internal static void LogCatalogHintMatchesOnceIfEnabled(ManualLogSource log, bool enabled)
        {
            if (!enabled || s_catalogHintDumpDone || log == null)
                return;

            s_catalogHintDumpDone = true;
            var ss = Resources.Load<SpawnableSettings>("SpawnableSettings");
            if (ss?.spawnables == null)
            {
                log.LogWarning("PriroTia spawn debug: SpawnableSettings missing or has no spawnables list (Resources.Load).");
                return;
            }

            var n = ss.spawnables.Count;
            log.LogInfo(
                $"PriroTia spawn debug (one-time): scanning {n} spawnables for name substrings: {string.Join(", ", s_catalogHintKeywords)}."
            );

            // Shows which catalog rows carry names like the keywords above.
            var nameMatches = 0;
            foreach (var sp in ss.spawnables)
            {
                // Rows with no name are skipped here but still listed in the full dump below as
                // "(empty name)".
                if (sp == null || string.IsNullOrEmpty(sp.spawnableName))
                    continue;
                var hits = new List<string>();
                foreach (var k in s_catalogHintKeywords)
                {
                    // Case-insensitive substring test. One row can match several keywords, and
                    // each match is listed.
                    if (sp.spawnableName.IndexOf(k, System.StringComparison.OrdinalIgnoreCase) >= 0)
                        hits.Add(k);
                }

                if (hits.Count == 0)
                    continue;
                nameMatches++;
                var pf = sp.prefab != null ? "yes" : "no";
                log.LogInfo(
                    $"[CC spawn catalog] id={sp.spawnableID} name=\"{sp.spawnableName}\" matched=[{string.Join(", ", hits)}] prefab={pf}"
                );
            }

            if (nameMatches == 0)
                log.LogInfo(
                    "PriroTia spawn debug: no spawnableName contained those keywords (other toys may still match by prefab component)."
                );
            else
                log.LogInfo($"PriroTia spawn debug: keyword hits: {nameMatches} row(s).");

            log.LogInfo(
                "PriroTia spawn debug: **full catalog** (only these rows exist for Resources SpawnableSettings — spawn_* effects cannot invent props not listed here):"
            );
            foreach (var sp in ss.spawnables)
            {
                if (sp == null)
                    continue;
                var nm = string.IsNullOrEmpty(sp.spawnableName) ? "(empty name)" : sp.spawnableName;
                var pf = sp.prefab != null ? "prefab=yes" : "prefab=no";
                // An empty result prints as itemScripts=[], which covers both a missing prefab and
                // a prefab with no Item components.
                var types = SummarizeItemTypesOnPrefab(sp.prefab);
                log.LogInfo(
                    $"[CC spawn row] id={sp.spawnableID} name=\"{nm}\" {pf} itemScripts=[{types}]"
                );
            }

            log.LogInfo(
                "PriroTia spawn debug: end. Off-catalog toys also try Mirror spawn prefabs + scene machine refs (see GwyfOffCatalogPrefabDiscovery). Set Debug.LogSpawnableCatalogHintsOnce=false to silence."
            );
        }

        /// <summary>
        /// Collects the distinct runtime type names of every Item on the prefab, including inactive
        /// children. The ordinal HashSet removes repeats, so a prefab with two Bat components lists
        /// "Bat" once; the join order follows the set's enumeration.
        /// </summary>
        private static string SummarizeItemTypesOnPrefab(GameObject prefab)
        {
            if (prefab == null)
                return string.Empty;
            var items = prefab.GetComponentsInChildren<Item>(true);
            if (items == null || items.Length == 0)
                return string.Empty;
            var seen = new HashSet<string>(System.StringComparer.Ordinal);
            for (int i = 0; i < items.Length; i++)
            {
                var it = items[i];
                if (it != null)
                    seen.Add(it.GetType().Name);
            }
            return seen.Count == 0 ? string.Empty : string.Join(", ", seen);
        }

        /// <summary>
        /// Hints are tried in argument order, and each hint scans the whole catalog before the next
        /// hint is tried. With ("Microphone", "Mic"), a row named "Microphone" wins even when a
        /// "Mic..." row comes earlier in the list. Rows without a name or prefab can never match,
        /// so a returned row is always spawnable.
        /// </summary>
        public static SpawnableSO FindSpawnableByNameHints(params string[] nameSubstrings)
        {
            // The catalog is loaded again from Resources on every lookup, and the same is true of
            // the sibling finders below.
            var ss = Resources.Load<SpawnableSettings>("SpawnableSettings");
            if (ss?.spawnables == null)
                return null;

            foreach (var hint in nameSubstrings)
            {
                if (string.IsNullOrWhiteSpace(hint))
                    continue;
                foreach (var sp in ss.spawnables)
                {
                    if (sp == null || string.IsNullOrEmpty(sp.spawnableName) || sp.prefab == null)
                        continue;
                    if (sp.spawnableName.IndexOf(hint, System.StringComparison.OrdinalIgnoreCase) >= 0)
                        return sp;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first row whose spawnableID equals the argument and that has a prefab.
        /// Returns null when there is no such row or no catalog.
        /// </summary>
        private static SpawnableSO FindSpawnableById(int spawnableId)
        {
            var ss = Resources.Load<SpawnableSettings>("SpawnableSettings");
            if (ss?.spawnables == null)
                return null;
            foreach (var sp in ss.spawnables)
            {
                if (sp != null && sp.spawnableID == spawnableId && sp.prefab != null)
                    return sp;
            }

            return null;
        }

        /// <summary>
        /// Returns the first row, in catalog order, whose prefab carries T on itself or on any
        /// child, including inactive ones. Rows are never matched by name here.
        /// </summary>
        private static SpawnableSO FindSpawnableWithPrefabComponent<T>()
            where T : Component
        {
            var ss = Resources.Load<SpawnableSettings>("SpawnableSettings");
            if (ss?.spawnables == null)
                return null;
            foreach (var sp in ss.spawnables)
            {
                if (sp == null || sp.prefab == null)
                    continue;
                if (sp.prefab.GetComponentInChildren<T>(true) != null)
                    return sp;
            }

            return null;
        }

        /// <summary>Single-use upgrade trios: require <see cref="Upgrade"/> on prefab.</summary>
        private static SpawnableSO FindSpawnableUpgradeConsumable(params string[] nameHintsInPriorityOrder)
        {
            var ss = Resources.Load<SpawnableSettings>("SpawnableSettings");
            if (ss?.spawnables == null)
                return null;
            foreach (var hint in nameHintsInPriorityOrder)
            {
                if (string.IsNullOrWhiteSpace(hint))
                    continue;
                foreach (var sp in ss.spawnables)
                {
                    if (sp == null || string.IsNullOrEmpty(sp.spawnableName) || sp.prefab == null)
                        continue;
                    if (sp.spawnableName.IndexOf(hint, System.StringComparison.OrdinalIgnoreCase) < 0)
                        continue;
                    if (sp.prefab.GetComponentInChildren<Upgrade>(true) == null)
                        continue;
                    return sp;
                }
            }

            return null;
        }

        /// <summary>
        /// Each case chains lookups with ??, so the first non-null result wins and later lookups
        /// are not run. Null means no catalog row exists, and callers then fall back to off-catalog
        /// prefab discovery or fail. The shorter trailing hints such as "Time", "Box" or "Reel" are
        /// broader substrings, which is why they come after the exact names.
        /// </summary>
        internal static SpawnableSO ResolveSpawnable(PriroTiaSpawnItemKind kind)
        {
            switch (kind)
            {
                case PriroTiaSpawnItemKind.Bat:
                    return FindSpawnableByNameHints("Bat") ?? FindSpawnableWithPrefabComponent<Bat>();

                case PriroTiaSpawnItemKind.Basketball:
                    // No Resources catalog row.
                    return null;

                case PriroTiaSpawnItemKind.Drink:
                    return FindSpawnableByNameHints("Drink") ?? FindSpawnableWithPrefabComponent<Drink>();

                case PriroTiaSpawnItemKind.Microphone:
                    return FindSpawnableByNameHints("Microphone", "Mic")
                           ?? FindSpawnableWithPrefabComponent<Microphone>();

                case PriroTiaSpawnItemKind.ImmunityCross:
                    // The ID 10 row comes first, then names, then the component search.
                    return FindSpawnableById(10)
                           ?? FindSpawnableByNameHints("ImmunityCross", "Immunity Cross", "Immunity", "Cross")
                           ?? FindSpawnableWithPrefabComponent<ImmunityCross>();

                case PriroTiaSpawnItemKind.CoordinatorCamera:
                    // The component search comes before names here, so any prefab containing
                    // Coordinator is chosen before a row that merely has "Camera" in its name.
                    return FindSpawnableWithPrefabComponent<Coordinator>()
                           ?? FindSpawnableByNameHints("Coordinator", "Camera", "Capture");

                case PriroTiaSpawnItemKind.GoldenChip:
                    return FindSpawnableById(17)
                           ?? FindSpawnableWithPrefabComponent<GoldenChip>()
                           ?? FindSpawnableByNameHints("Golden", "Chip", "GoldenChip");

                case PriroTiaSpawnItemKind.DevilsReel:
                    return FindSpawnableById(12)
                           ?? FindSpawnableWithPrefabComponent<DevilsReel>()
                           ?? FindSpawnableByNameHints("Devil", "Reel", "DevilsReel");

                case PriroTiaSpawnItemKind.AngelsReel:
                    return FindSpawnableById(39)
                           ?? FindSpawnableWithPrefabComponent<AngelsReel>()
                           ?? FindSpawnableByNameHints("Angel", "Reel", "AngelsReel");

                case PriroTiaSpawnItemKind.TimeMachine:
                    return FindSpawnableWithPrefabComponent<TimeMachine>()
                           ?? FindSpawnableByNameHints("Time Machine", "TimeMachine", "Time");

                case PriroTiaSpawnItemKind.Taser:
                    return FindSpawnableWithPrefabComponent<Taser>()
                           ?? FindSpawnableByNameHints("Taser");

                case PriroTiaSpawnItemKind.QuotaGun:
                    return FindSpawnableWithPrefabComponent<QuotaGun>()
                           ?? FindSpawnableByNameHints("Quota", "Gun", "QuotaGun");

                case PriroTiaSpawnItemKind.MysteryBox:
                    return FindSpawnableWithPrefabComponent<MysteryBox>()
                           ?? FindSpawnableByNameHints("Mystery", "Box", "MysteryBox");

                case PriroTiaSpawnItemKind.UpgradeStakeholder:
                    return FindSpawnableUpgradeConsumable("Stakeholder", "Stake Holder", "Stake");

                case PriroTiaSpawnItemKind.UpgradeInsurance:
                    return FindSpawnableUpgradeConsumable("Insurance");

                case PriroTiaSpawnItemKind.UpgradeBonusDraw:
                    return FindSpawnableUpgradeConsumable("Bonus Draw", "BonusDraw", "Bonus");

                case PriroTiaSpawnItemKind.UpgradeGamblersConfidence:
                    return FindSpawnableUpgradeConsumable("Gamblers Confidence", "GamblersConfidence", "Gambler");

                case PriroTiaSpawnItemKind.HolyStatue:
                    // This also tries ID 10 first and ends with the ImmunityCross component
                    // search, so when that row exists HolyStatue and ImmunityCross resolve to the
                    // same catalog entry.
                    return FindSpawnableById(10)
                           ?? FindSpawnableByNameHints("Holy Statue", "HolyStatue", "Holy", "Loss Statue")
                           ?? FindSpawnableWithPrefabComponent<ImmunityCross>();

                case PriroTiaSpawnItemKind.SleddingFrog:
                    // Not in Resources catalog.
                    return null;

                case PriroTiaSpawnItemKind.VoiceWand:
                    // Tries ID 35, then the VoiceManipulatorItem component, then names.
                    return FindSpawnableById(35)
                           ?? FindSpawnableWithPrefabComponent<VoiceManipulatorItem>()
                           ?? FindSpawnableByNameHints("Voice Manipulator", "VoiceManipulator", "Voice Wand", "Voice Toy");

                case PriroTiaSpawnItemKind.GachaSphere:
                    // Tries ID 1, then the GachaSphere component, then names starting with
                    // "Cosmetic Item".
                    return FindSpawnableById(1)
                           ?? FindSpawnableWithPrefabComponent<GachaSphere>()
                           ?? FindSpawnableByNameHints("Cosmetic Item", "Cosmetic", "Gacha", "Gacha Sphere", "GachaSphere");

                case PriroTiaSpawnItemKind.Bongo:
                    // Not in Resources catalog.
                    return null;

                case PriroTiaSpawnItemKind.Dice:
                    return null;

                case PriroTiaSpawnItemKind.ChessPiece:
                    return null;

                case PriroTiaSpawnItemKind.BingBong:
                    return null;

                case PriroTiaSpawnItemKind.DebtBag:
                    return null;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Prefers the Item on the same GameObject as the NetworkIdentity, looking for the identity
        /// on the root first and then in any child, even an inactive one. Otherwise it takes an
        /// Item on the root or any child. Returns null when the instance has no Item anywhere.
        /// </summary>
        private static Item ResolvePrimaryItem(GameObject instance)
        {
            var ni = instance.GetComponent<NetworkIdentity>()
                     ?? instance.GetComponentInChildren<NetworkIdentity>(true);
            if (ni != null)
            {
                var feet = ni.GetComponent<Item>();
                if (feet != null)
                    return feet;
            }

            return instance.GetComponent<Item>() ?? instance.GetComponentInChildren<Item>(true);
        }

        /// <summary>
        /// Uses the head transform when the PlayerController has one, so the spawn follows where
        /// the player looks rather than where the body faces.
        /// </summary>
        private static Transform GetFacingTransform(PlayerInventory inv)
        {
            var controller = inv.GetComponent<PlayerController>();
            if (controller != null && controller.head != null)
                return controller.head.transform;
            return inv.transform;
        }

        /// <summary>
        /// Always returns true, because every direction case has a fallback. Pitch is removed by
        /// projecting onto the horizontal plane. Example: a player at the origin facing +Z gives a
        /// candidate point of (0, 0.1, 1.35), and the ray runs from y=3.1 down to y=-7.9. A floor
        /// hit at y=0 moves the point to (0, 0.08, 1.35).
        /// </summary>
        private static bool TryComputeSpawnPose(PlayerInventory inv, out Vector3 worldPos,
            out Quaternion worldRot)
        {
            var facing = GetFacingTransform(inv);
            var fwd = Vector3.ProjectOnPlane(facing.forward, Vector3.up);
            // Looking almost straight up or down leaves a projected length under 0.1 (squared
            // 0.01). In that case the body's forward is used instead, and world +Z as a last
            // resort.
            if (fwd.sqrMagnitude < 0.01f)
                fwd = Vector3.ProjectOnPlane(inv.transform.forward, Vector3.up);
            if (fwd.sqrMagnitude < 0.01f)
                fwd = Vector3.forward;
            fwd.Normalize();

            worldPos = inv.transform.position + fwd * SpawnForwardDistance
                                            + Vector3.up * 0.1f;
            worldRot = Quaternion.LookRotation(fwd, Vector3.up);

            var rayStart = worldPos + Vector3.up * SpawnRaycastUp;
            // The mask ~(1 << 2) skips only layer 2, Unity's built-in Ignore Raycast layer, and
            // trigger colliders are ignored. On a miss the point keeps its 0.1 lift above the
            // player's root height.
            if (Physics.Raycast(rayStart, Vector3.down,
                    out var hit, SpawnRaycastUp + SpawnRaycastDown, ~(1 << 2),
                    QueryTriggerInteraction.Ignore))
            {
                worldPos = hit.point + Vector3.up * GroundLift;
            }

            return true;
        }

        /// <summary>Server only: instantiate + <see cref="NetworkServer.Spawn"/>.</summary>
        internal static bool ServerTrySpawnItemNearPlayer(
            PlayerInventory inv,
            SpawnableSO spawnable,
            out Item spawnedItem,
            out string errorMessage)
        {
            spawnedItem = null;
            errorMessage = null;

            if (!NetworkServer.active)
            {
                errorMessage = "Internal: ServerTrySpawnItemNearPlayer requires an active server.";
                return false;
            }

            if (spawnable.prefab == null)
            {
                errorMessage = "SpawnableSO has no prefab.";
                return false;
            }

            if (inv == null)
            {
                errorMessage = "PlayerInventory was null.";
                return false;
            }

            if (!TryComputeSpawnPose(inv, out var pos, out var rot))
            {
                errorMessage = "Could not compute spawn position.";
                return false;
            }

            var instance = Object.Instantiate(spawnable.prefab, pos, rot);
            var item = ResolvePrimaryItem(instance);
            if (item == null)
            {
                Object.Destroy(instance);
                errorMessage = "Spawnable prefab has no Item usable for pickup.";
                return false;
            }

            // The Rigidbody may sit on the Item's object or on a parent. Zeroing its velocities
            // keeps the prop still at the spawn point.
            var rb = item.GetComponent<Rigidbody>() ?? item.GetComponentInParent<Rigidbody>();
            if (rb != null)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            // Spawning comes last so clients receive the instance with its final pose and zeroed
            // motion.
            NetworkServer.Spawn(instance);
            spawnedItem = item;
            return true;
        }

        /// <summary>Server only: instantiate a non-catalog prefab root (see <see cref="GwyfOffCatalogPrefabDiscovery"/>).</summary>
        internal static bool ServerTrySpawnPrefabNearPlayer(
            PlayerInventory inv,
            GameObject prefabRoot,
            out Item spawnedItem,
            out string errorMessage)
        {
            spawnedItem = null;
            errorMessage = null;

            if (!NetworkServer.active)
            {
                errorMessage = "Internal: ServerTrySpawnPrefabNearPlayer requires an active server.";
                return false;
            }

            if (prefabRoot == null)
            {
                errorMessage = "Prefab root was null.";
                return false;
            }

            if (inv == null)
            {
                errorMessage = "PlayerInventory was null.";
                return false;
            }

            if (!TryComputeSpawnPose(inv, out var pos, out var rot))
            {
                errorMessage = "Could not compute spawn position.";
                return false;
            }

            var instance = Object.Instantiate(prefabRoot, pos, rot);
            var item = ResolvePrimaryItem(instance);
            if (item == null)
            {
                Object.Destroy(instance);
                errorMessage = "Prefab has no Item usable for pickup.";
                return false;
            }

            var rb = item.GetComponent<Rigidbody>() ?? item.GetComponentInParent<Rigidbody>();
            if (rb != null)
            {
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            NetworkServer.Spawn(instance);
            spawnedItem = item;
            return true;
        }

        /// <summary>
        /// Prefer <see cref="SpawnableSettings"/> (Resources) via <see cref="ResolveSpawnable"/>. Otherwise spawn from
        /// <see cref="GwyfOffCatalogPrefabDiscovery"/>. Fails with an error message when neither yields a prefab.
        /// </summary>
        internal static bool TrySpawnPriroTiaKindNearServer(
            PlayerInventory inv,
            PriroTiaSpawnItemKind kind,
            out Item spawnedItem,
            out string errorMessage)
        {
            spawnedItem = null;
            errorMessage = null;

            if (!NetworkServer.active)
            {
                errorMessage = "Internal: TrySpawnPriroTiaKindNearServer requires an active server.";
                return false;
            }

            var sp = ResolveSpawnable(kind);
            if (sp != null)
            {
                if (!ServerTrySpawnItemNearPlayer(inv, sp, out spawnedItem, out errorMessage))
                    return false;
                LogItemSpawnCcState("server/catalog-SO", kind);
                return true;
            }

            var root = GwyfOffCatalogPrefabDiscovery.TryGetPrefabRootForKind(kind);
            if (root == null)
            {
                errorMessage =
                    $"No SpawnableSettings row and no discoverable prefab for {kind}.";
                return false;
            }

            if (!ServerTrySpawnPrefabNearPlayer(inv, root, out spawnedItem, out errorMessage))
                return false;

            LogItemSpawnCcState("server/off-catalog-prefab", kind);
            return true;
        }

        /// <summary>
        /// Spawn by kind: catalog resolve first; else discovered prefab (direct spawn if host-authority, else server request).
        /// </summary>
        internal static bool TrySpawnByKindNearLocalStreamer(
            PriroTiaSpawnItemKind kind,
            out Item spawnedItem,
            out string errorMessage)
        {
            spawnedItem = null;
            errorMessage = null;

            if (!Mirror.NetworkClient.isConnected || Mirror.NetworkClient.localPlayer == null)
            {
                errorMessage = "Not connected or no local player.";
                return false;
            }

            var inv = Mirror.NetworkClient.localPlayer.GetComponent<PlayerInventory>();
            if (inv == null)
            {
                errorMessage = "Local player has no PlayerInventory.";
                return false;
            }

            var catalogSo = ResolveSpawnable(kind);
            if (catalogSo != null)
            {
                return TrySpawnItemNearLocalStreamer(catalogSo, kind, out spawnedItem, out errorMessage);
            }

            if (NetworkServer.active)
            {
                return TrySpawnPriroTiaKindNearServer(inv, kind, out spawnedItem, out errorMessage);
            }

            // Only the kind travels over the network, so the host resolves its own catalog row or
            // prefab.
            if (!PriroTiaItemNetwork.ClientSendItemRequest(kind))
            {
                errorMessage = "Could not send item request to host (network not ready).";
                return false;
            }

            LogItemSpawnCcState("by-kind/off-catalog/client-request-sent", kind);
            return true;
        }

        /// <summary>
        /// Spawns a given catalog row in front of the local player. On a listen-server host it
        /// spawns directly. On a plain client it sends only the kind, so the host resolves the kind
        /// itself and may pick a different row from the one passed in. A true result on a client
        /// leaves spawnedItem null.
        /// </summary>
        public static bool TrySpawnItemNearLocalStreamer(SpawnableSO spawnable, PriroTiaSpawnItemKind kind,
            out Item spawnedItem,
            out string errorMessage)
        {
            spawnedItem = null;
            errorMessage = null;

            if (spawnable == null)
            {
                errorMessage = "SpawnableSO was null.";
                return false;
            }

            if (!Mirror.NetworkClient.isConnected || Mirror.NetworkClient.localPlayer == null)
            {
                errorMessage = "Not connected or no local player.";
                return false;
            }

            var inv = Mirror.NetworkClient.localPlayer.GetComponent<PlayerInventory>();
            if (inv == null)
            {
                errorMessage = "Local player has no PlayerInventory.";
                return false;
            }

            if (NetworkServer.active)
            {
                if (!ServerTrySpawnItemNearPlayer(inv, spawnable, out spawnedItem, out errorMessage))
                    return false;
                LogItemSpawnCcState("local/catalog-SO/host", kind);
                return true;
            }

            if (!PriroTiaItemNetwork.ClientSendItemRequest(kind))
            {
                errorMessage = "Could not send item request to host (network not ready).";
                return false;
            }

            LogItemSpawnCcState("local/catalog-SO/client-request", kind);
            return true;
        }
    }
}
