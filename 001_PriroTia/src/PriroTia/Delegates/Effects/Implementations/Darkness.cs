/*
 * Darkens the screen with a 70% black image stretched over a screen-space overlay canvas for a
 * timed effect. Start needs a camera before it builds the overlay: first Camera.main, then the
 * Camera component on the game's camera controller, with Retry while neither exists. The camera is
 * only checked for presence, because an overlay canvas draws over the screen without one. Tick
 * looks for the camera again, rebuilds the overlay if it has been destroyed, and re-enables it if
 * it has been deactivated. While paused, the overlay stays on screen unchanged. Stop destroys the
 * canvas object, which also removes the child overlay.
 */
using System;
using PriroTia.Utilities;
using ConnectorLib.JSON;
using UnityEngine;
using UnityEngine.UI;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("darkness", duration: 20, customDuration: true)]
public class Darkness : Effect
{
    private Camera mainCamera;
    /// <summary>
    /// Child of the canvas object. Stop destroys only the canvas object, which takes this child
    /// with it.
    /// </summary>
    private GameObject darknessOverlay;
    private Canvas canvas;
    private bool wasCreated = false;
    private bool wasApplied = false;
    private bool wasPaused = false;

    public Darkness(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            // A repeated Start while the overlay is already up reports success without building a
            // second canvas.
            if (wasApplied)
            {
                return EffectResponse.Success(request.ID);
            }

            mainCamera = Camera.main;
            if (mainCamera == null)
            {
                var gameCameras = GameCameras.instance;
                if (gameCameras?.cameraController != null)
                {
                    // Fallback when no camera is tagged as main: the camera component on the
                    // game's camera controller object.
                    mainCamera = gameCameras.cameraController.GetComponent<Camera>();
                    if (mainCamera == null)
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                }
                else
                {
                    return EffectResponse.Retry(request.ID);
                }
            }

            CreateDarknessOverlay();
            
            wasApplied = true;
            PriroTiaMod.ShowMsg(request.viewer, 
                "<color=#FF6B6B>{viewer}</color> <color=#FF4500>plunged</color> <color=#FFFFFF>you into</color> <color=#2F2F2F>darkness</color>!");
            PriroTiaMod.LogDebug("Darkness Effect Started!");

            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"Darkness Error: {ex}");
            return EffectResponse.Retry(request.ID);
        }
    }

    public override EffectResponse Tick(EffectRequest request)
    {
        try
        {
            if (!wasApplied)
            {
                return EffectResponse.Finished(request.ID);
            }

            // Searches again in the same order as Start, but does not end the effect if nothing is
            // found.
            if (mainCamera == null)
            {
                mainCamera = Camera.main;
                if (mainCamera == null)
                {
                    var gameCameras = GameCameras.instance;
                    if (gameCameras?.cameraController != null)
                    {
                        mainCamera = gameCameras.cameraController.GetComponent<Camera>();
                    }
                }
            }

            // A destroyed Unity object compares equal to null, so a destroyed overlay gets a new
            // canvas here.
            if (darknessOverlay == null && mainCamera != null)
            {
                CreateDarknessOverlay();
            }

            // Returns before the reactivation checks, so a paused tick neither hides nor
            // re-enables the overlay.
            if (GameStateChecker.ShouldPauseEffects())
            {
                if (!wasPaused)
                {
                    wasPaused = true;
                    PriroTiaMod.LogDebug($"Darkness PAUSED - Game state: {GameStateChecker.GetGameStateDebugInfo()}");
                }
                return EffectResponse.Success(request.ID);
            }
            else
            {
                if (wasPaused)
                {
                    wasPaused = false;
                    PriroTiaMod.LogDebug($"Darkness RESUMED - Game state: {GameStateChecker.GetGameStateDebugInfo()}");
                }
            }

            // activeInHierarchy is false if either the image or its parent canvas is inactive, so
            // both are re-enabled in turn.
            if (darknessOverlay != null && !darknessOverlay.activeInHierarchy)
            {
                darknessOverlay.SetActive(true);
            }
            if (canvas != null && !canvas.gameObject.activeInHierarchy)
            {
                canvas.gameObject.SetActive(true);
            }

            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"Darkness Tick Error: {ex}");
            return EffectResponse.Finished(request.ID);
        }
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        try
        {
            if (wasApplied)
            {
                wasApplied = false;
                // After a successful Start, canvas and darknessOverlay are built together and both
                // references are cleared here. A later Start therefore builds a fresh pair.
                if (darknessOverlay != null)
                {
                    UnityEngine.Object.Destroy(canvas.gameObject);
                    darknessOverlay = null;
                    canvas = null;
                }
            }

            PriroTiaMod.ShowMsg(request.viewer, 
                "<color=#FFD93D>Light</color> <color=#FFFFFF>was</color> <color=#32CD32>restored</color>!");
            PriroTiaMod.LogDebug("Darkness Effect Ended");

            return EffectResponse.Finished(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"Darkness Stop Error: {ex}");
            return EffectResponse.Finished(request.ID);
        }
    }

    private void CreateDarknessOverlay()
    {
        // Checks the overlay reference as well as wasCreated, so an overlay that was destroyed or
        // cleared is built again.
        if (wasCreated && darknessOverlay != null)
            return;

        var canvasGO = new GameObject("DarknessCanvas");
        canvas = canvasGO.AddComponent<Canvas>();
        // Screen-space overlay draws over the whole screen independently of any camera. Sorting
        // order 1000 places it above overlay canvases with a lower order.
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 1000;

        var canvasScaler = canvasGO.AddComponent<CanvasScaler>();
        // Scales relative to 1920×1080, weighting width and height equally. Because the image is
        // stretched to the full rect, it covers the screen at any resolution either way.
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        canvasScaler.referenceResolution = new Vector2(1920, 1080);
        canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        canvasScaler.matchWidthOrHeight = 0.5f;

        darknessOverlay = new GameObject("DarknessOverlay");
        // Passing false keeps the child's local layout values instead of preserving its world
        // position under the new parent.
        darknessOverlay.transform.SetParent(canvasGO.transform, false);

        var image = darknessOverlay.AddComponent<Image>();
        image.color = new Color(0f, 0f, 0f, 0.7f); // 70% opacity black
        
        var rectTransform = darknessOverlay.GetComponent<RectTransform>();
        
        // Anchors at the canvas corners with zero offsets make the image rect exactly match the
        // canvas, which fills the screen.
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
        
        // Marks the overlay as built, so later calls return early while darknessOverlay still
        // exists.
        wasCreated = true;
    }
}
