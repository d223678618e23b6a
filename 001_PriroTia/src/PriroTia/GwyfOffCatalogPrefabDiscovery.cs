/*
 * Finds a networked prefab root for dev item kinds that the shop catalog does not spawn. For each
 * kind it chains lookups with ??, so the first non-null result wins. The order is Mirror's
 * registered spawn prefabs, then a prefab reference held in a serialized field of a live scene
 * component, then any loaded prefab asset that is not placed in a scene. Every hit passes through
 * GetNetworkIdentitySpawnRoot, so callers get the object that carries the NetworkIdentity rather
 * than a child. Nothing is cached, and each call repeats the search.
 */
using System;
using System.Reflection;
using Mirror;
using UnityEngine;

namespace PriroTia;

/// <summary>
/// Scene / serialized prefab discovery for dev spawns outside <see cref="ServerShopManager"/>.
/// Generic by behaviour type; does not depend on catalog index offsets.
/// </summary>
internal static class GwyfOffCatalogPrefabDiscovery
{
    /// <summary>Maps a catalog dev key to a networked spawn root, or null if unknown in this build.</summary>
    internal static GameObject TryGetPrefabRootForKind(PriroTiaSpawnItemKind kind)
    {
        // Kinds with no case here return null, which callers read as not available.
        switch (kind)
        {
            case PriroTiaSpawnItemKind.SleddingFrog:
                // The registered spawn prefab is tried first because Mirror clients can spawn only
                // objects whose prefab they have registered. The loaded-asset scan is the last
                // resort.
                return TryMirrorSpawnPrefabWithComponent<SleddingFrog>() ?? TryLoadedPrefabPrototype<SleddingFrog>();
            case PriroTiaSpawnItemKind.Basketball:
                // Basketball and DebtBag have a middle step that reads the prefab reference held
                // by a scoreboard or machine in the scene. That step is reached only when the
                // spawn list has no match.
                return TryMirrorSpawnPrefabWithComponent<Basketball>()
                    ?? TrySerializeFieldComponentPrefab<BasketballScoreboard>("basketballPrefab")
                    ?? TryLoadedPrefabPrototype<Basketball>();
            case PriroTiaSpawnItemKind.Bongo:
                return TryMirrorSpawnPrefabWithComponent<Bongo>() ?? TryLoadedPrefabPrototype<Bongo>();
            case PriroTiaSpawnItemKind.Dice:
                return TryMirrorSpawnPrefabWithComponent<Dice>() ?? TryLoadedPrefabPrototype<Dice>();
            case PriroTiaSpawnItemKind.ChessPiece:
                return TryMirrorSpawnPrefabWithComponent<ChessPiece>() ?? TryLoadedPrefabPrototype<ChessPiece>();
            case PriroTiaSpawnItemKind.BingBong:
                // Bing Bong is matched by Plush object name rather than by a component type of its
                // own.
                return TryBingBongPlushPrefab();
            case PriroTiaSpawnItemKind.DebtBag:
                return TryMirrorSpawnPrefabWithComponent<DebtBag>()
                    ?? TrySerializeFieldComponentPrefab<DebtBagMachine>("debtBagPrefab")
                    ?? TryLoadedPrefabPrototype<DebtBag>();
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns the first spawn-list entry that has a T on itself or on any descendant, inactive
    /// ones included. The list order therefore decides between several matches. Returns null when
    /// there is no NetworkManager or no spawn list.
    /// </summary>
    private static GameObject TryMirrorSpawnPrefabWithComponent<T>() where T : Component
    {
        var netManager = Mirror.NetworkManager.singleton;
        if (netManager?.spawnPrefabs == null)
        {
            return null;
        }

        foreach (var listEntry in netManager.spawnPrefabs)
        {
            // A destroyed or missing entry in the serialized list converts to false through
            // Unity's bool operator and is skipped.
            if (!listEntry)
            {
                continue;
            }

            var hit = listEntry.GetComponentInChildren<T>(true);
            if (!hit)
            {
                continue;
            }

            return GetNetworkIdentitySpawnRoot(listEntry, hit);
        }

        return null;
    }

    /// <summary>
    /// Picks the object to spawn in this order: the list entry itself if it carries a
    /// NetworkIdentity, otherwise the nearest NetworkIdentity on the matched component or above it,
    /// otherwise the top of the component's hierarchy. Example: if the entry has no identity but
    /// the matched child holds one, that child is returned.
    /// </summary>
    private static GameObject GetNetworkIdentitySpawnRoot(GameObject listEntry, Component hit)
    {
        var id = listEntry.GetComponent<NetworkIdentity>();
        if (id)
        {
            return listEntry;
        }

        var upIdentity = hit.GetComponentInParent<NetworkIdentity>();
        if (upIdentity)
        {
            return upIdentity.gameObject;
        }

        return hit.transform.root.gameObject;
    }

    /// <summary>Avoids UnityEngine.Object implicit null issues with private serialized fields typed as UnityEngine.Object.</summary>
    private static GameObject TrySerializeFieldComponentPrefab<TBehaviour>(string fieldName) where TBehaviour : Component
    {
        // The field is looked up by name on TBehaviour itself. With these flags, .NET reflection
        // does not return private fields declared on a base class, so such a field yields null
        // here.
        var field = typeof(TBehaviour).GetField(
            fieldName,
            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        if (field == null)
        {
            return null;
        }

        // Searches only components in loaded scenes, inactive ones included. Prefab assets are not
        // returned by this call.
        var all = UnityEngine.Object.FindObjectsByType<TBehaviour>(
            FindObjectsInactive.Include,
            FindObjectsSortMode.None);
        foreach (var inst in all)
        {
            if (!inst)
            {
                continue;
            }

            var val = field.GetValue(inst);
            // The first instance whose field holds a live Component wins. Values of any other type
            // and destroyed references are skipped.
            if (val is not Component c || !c)
            {
                continue;
            }

            // c belongs to the referenced prefab, so its own GameObject serves as both the entry
            // and the starting point for the identity search.
            return GetNetworkIdentitySpawnRoot(c.gameObject, c);
        }

        return null;
    }

    private static GameObject TryLoadedPrefabPrototype<T>() where T : Component
    {
        // Returns every loaded T, including assets that are not placed in any scene.
        var proto = Resources.FindObjectsOfTypeAll<T>();
        foreach (var comp in proto)
        {
            if (!comp)
            {
                continue;
            }

            var go = comp.gameObject;
            // Scene instances have a valid scene. Skipping them keeps spawned copies from being
            // used as the prototype and leaves only prefab assets.
            if (go.scene.IsValid())
            {
                continue;
            }

            return GetNetworkIdentitySpawnRoot(go, comp);
        }

        return null;
    }

    /// <summary>
    /// Bing Bong is a <see cref="Plush"/> prefab (not <see cref="SleddingFrog"/>), same network root as sledding frog.
    /// </summary>
    private static GameObject TryBingBongPlushPrefab()
    {
        // Runs two passes with the same rule: the spawn list first, then loaded Plush assets
        // outside any scene. A plush matches when its own object name contains bing or bong in any
        // letter case. For example, a name such as BongPlush matches on its second word.
        var netManager = Mirror.NetworkManager.singleton;
        if (netManager?.spawnPrefabs != null)
        {
            foreach (var listEntry in netManager.spawnPrefabs)
            {
                if (!listEntry)
                {
                    continue;
                }

                var plushes = listEntry.GetComponentsInChildren<Plush>(true);
                foreach (var p in plushes)
                {
                    // Sledding frog plushes are excluded even when their name matches.
                    if (!p || p is SleddingFrog)
                    {
                        continue;
                    }

                    var pn = p.gameObject.name;
                    if (pn.IndexOf("bing", StringComparison.OrdinalIgnoreCase) >= 0
                        || pn.IndexOf("bong", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return GetNetworkIdentitySpawnRoot(listEntry, p);
                    }
                }
            }
        }

        var all = Resources.FindObjectsOfTypeAll<Plush>();
        foreach (var p in all)
        {
            if (!p || p is SleddingFrog)
            {
                continue;
            }

            // Scene instances are skipped for the same reason as in TryLoadedPrefabPrototype.
            if (p.gameObject.scene.IsValid())
            {
                continue;
            }

            var pn = p.gameObject.name;
            if (pn.IndexOf("bing", StringComparison.OrdinalIgnoreCase) >= 0
                || pn.IndexOf("bong", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return GetNetworkIdentitySpawnRoot(p.gameObject, p);
            }
        }

        return null;
    }
}
