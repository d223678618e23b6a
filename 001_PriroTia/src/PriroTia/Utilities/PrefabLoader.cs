/*
 * Preloads named objects from other scenes. Each scene with registered entries is loaded
 * additively, together with an asset bundle, and the requested objects are copied out, kept across
 * scene loads and deactivated; the scene is then unloaded. addPreload registers entries,
 * checkPreload starts the loading coroutine once and reports whether it has finished, and
 * getPrefab hands out the stored copies. PriroTiaMod.Preload holds the shared state: 0 means
 * not started, 1 means loading and 2 means done. asyncops maps each scene to its load and unload
 * operations and drives the progress wait in preloadObjects.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using HutongGames.PlayMaker;

namespace PriroTia.Utilities;

/// <summary>
/// Describes one object to copy out of a scene; obj stays null until GetObjects finds and copies
/// it.
/// </summary>
public class PreloadInfo
{
    public string key;
    public string scene;
    public string name;
    public string bundle;
    public GameObject obj;

    public PreloadInfo(string key, string scene, string name, string bundle)
    {
        this.key = key;
        this.scene = scene;
        this.name = name;
        // The bundle field becomes a file path built from bundlePrefix, the given name and
        // bundleSuffix.
        this.bundle = PrefabLoader.bundlePrefix + bundle + PrefabLoader.bundleSuffix;
        this.obj = null;
    }
}
    
public static class PrefabLoader {
    public static List<PreloadInfo> preloads = new();
    public static List<AsyncOperation> ops = new();

    /// <summary>
    /// Item1 is the scene's load operation and Item2 its unload operation; Item2 stays null until
    /// UnloadScene starts the unload.
    /// </summary>
    public static Dictionary<string, (AsyncOperation, AsyncOperation)> asyncops = new();

    public static string bundlePrefix = "";
    public static string bundleSuffix = ".bundle";

    public static void addPreload(string key, string scene, string name)
    {
        // The bundle name is the lowercased scene name, so all entries of one scene share one
        // bundle file.
        preloads.Add(new(key, scene, name, scene.ToLower()));
    }
        
    public static bool checkPreload()
    {
        // Returns false while loading has not started or is still running, and true only after
        // preloadObjects sets preload to 2. Only the first call starts the coroutine.
        if (PriroTiaMod.Preload == 0)
        {
            PriroTiaMod.Instance.StartCoroutine(preloadObjects());
            PriroTiaMod.Preload++;
            return false;
        }
        else if (PriroTiaMod.Preload == 1)
        {
            return false;
        }
        return true;
    }
        
    public static GameObject getPrefab(string key)
    {
        // Returns the first entry with this key, or null if no entry exists or if its object was
        // not found or is not loaded yet.
        var preload = preloads.Where(t => t.key == key).ToList();
        if (preload.Count > 0)
        {
            return preload[0].obj;
        }
        else
        {
            return null;
        }
    }
        
    private static IEnumerator LoadScene(AsyncOperation op, List<PreloadInfo> loading, AssetBundle myAssetBundle)
    {
        // Waits for the additive load to finish before reading the scene's root objects.
        yield return op;            
        ops.Remove(op);
        if (!SceneManager.GetSceneByName(loading[0].scene).isLoaded)
        {
            PriroTiaMod.Instance.Logger.LogError("Scene " + loading[0].scene + " could not be loaded for preloading");
            asyncops.Remove(loading[0].scene);
            if (myAssetBundle != null)
                myAssetBundle.Unload(false);
            yield break;
        }
        yield return GetObjects(loading[0].scene, loading);

        yield return null;

        int countdown;
        // Waits up to 30 frames for the scene to report loaded; if countdown reaches 0, it never
        // did.
        for (countdown = 30; countdown > 0 && !SceneManager.GetSceneByName(loading[0].scene).isLoaded; countdown--)
            yield return null;
                
        if (countdown > 0)
            UnloadScene(loading[0].scene, myAssetBundle);
        else
        {
            // If the scene never reported loaded, its asyncops entry is dropped so the progress
            // wait no longer counts it, and only the bundle is unloaded.
            asyncops.Remove(loading[0].scene);
            if (myAssetBundle != null)
            { 
                myAssetBundle.Unload(false);
            }
        }
    }
        
    private static void UnloadScene(string sceneName, AssetBundle myAssetBundle)
    {
        PriroTiaMod.Instance.Logger.LogInfo("Unloading scene " + sceneName);
        try
        {
            var op = SceneManager.UnloadSceneAsync(sceneName);
            ops.Add(op);                
            // Keeps the finished load operation and adds the unload one, so this scene's progress
            // can rise past one half.
            asyncops[sceneName] = (asyncops[sceneName].Item1, op);
            op.completed += _ => ops.Remove(op);
        }
        catch(Exception)
        {
            // If UnloadSceneAsync throws, the scene is removed from asyncops so progress no longer
            // waits on it.
            asyncops.Remove(sceneName);
        }
            
        // Unload(false) releases the bundle's data but keeps objects already loaded from it.
        if (myAssetBundle != null)
            myAssetBundle.Unload(false);
    }
        
    public static void preloadScene(string scene, string bundle)
    {
        PriroTiaMod.Instance.Logger.LogInfo("Preloading scene " + scene);
        var loading = preloads.Where(t => t.scene == scene).ToList();
        var myAssetBundle = AssetBundle.LoadFromFile(bundle);
        // Additive mode loads the scene beside the current one instead of replacing it.
        AsyncOperation op = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
        PriroTiaMod.Instance.StartCoroutine(LoadScene(op, loading, myAssetBundle));
        // This entry is written before LoadScene resumes from its first yield, so it exists by the
        // time UnloadScene reads it.
        asyncops[scene] = (op, null);
        ops.Add(op);
    }
        
    public static IEnumerator preloadObjects()
    {
        var scenes = preloads.GroupBy(t => t.scene).Select(t => t.Key).ToList();
        float progress = 0f;

        foreach (var scene in scenes)
        {
            // Every entry of a scene has the same bundle path, so the first entry supplies it.
            var myLoadedAssetBundle = preloads.Where(t => t.scene == scene).First();
            preloadScene(scene, myLoadedAssetBundle.bundle);
            // Starts one scene load per frame.
            yield return null;
        }

        while (progress < 1.0f && asyncops.Count > 0)
        {
            // Each scene counts its load and its unload progress at half weight each, so a scene
            // fully loaded but not yet unloading contributes 0.5. The wait ends when the average
            // reaches 1 or no scenes remain.
            progress = asyncops.Values.Select(x => (x.Item1?.progress ?? 0f) * 0.5f + (x.Item2?.progress ?? 0f) * 0.5f).Average();
            yield return null;
        }
        PriroTiaMod.Preload = 2;
    }
        
    private static IEnumerator GetObjects(string sceneName, List<PreloadInfo> loading)
    {
        Scene scene = SceneManager.GetSceneByName(sceneName);
             
        var roots = scene.GetRootGameObjects();
            
        foreach (var root in roots)
        {
            // Deactivating the roots keeps the scene's own objects from running while the copies
            // are taken.
            root.SetActive(false);
        }
            
        foreach (var name in loading)
        {
            GameObject item = null;
            PriroTiaMod.Instance.Logger.LogInfo("Preloading object " + name.name);
            try
            {
                // A name such as "Root/Child/Leaf" matches a root named "Root", and then
                // Transform.Find looks up "Child/Leaf" beneath it.
                var nameparts = name.name.Split('/');
                item = roots.FirstOrDefault(t => t.name == nameparts[0]);

                if (item != null && nameparts.Length > 1)
                {
                    nameparts = nameparts.Where((source, index) => index != 0).ToArray();
                    var search = String.Join("/", nameparts);

                    var child = item.transform.Find(search);
                    item = child == null ? null : child.gameObject;
                }
            }
            catch (Exception)
            {
                PriroTiaMod.Instance.Logger.LogError("Invalid object name " + name.name + " when preloading scene " + sceneName);
                continue;
            }

            if (item == null)
                PriroTiaMod.Instance.Logger.LogError("Object " + name.name + " not found when preloading scene " + sceneName);
            else
            {
                // The copy is kept, not the scene object, because the scene is unloaded
                // afterwards. DontDestroyOnLoad keeps the copy across scene changes, and
                // SetActive(false) leaves it dormant until it is used.
                item = GameObject.Instantiate(item);
                GameObject.DontDestroyOnLoad(item);
                item.SetActive(false);
                name.obj = item;

                PriroTiaMod.Instance.Logger.LogInfo($"Created prefab reference {name.name} {item}");
            }
        }
        yield break;
    }
}
