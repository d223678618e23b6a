/*
 * Turns the view upside down for a timed effect and puts it back afterwards. Start saves the
 * original scales of the camera controller and the main camera, and the main camera's rotation.
 * Each Tick then rebuilds the flip from those saved values by negating Y scale and adding a 180°
 * turn about Z. Stop writes the saved values back. Start must succeed before Tick runs, since both
 * FlipCamera and RestoreCamera read the saved originals. While the game state calls for a pause,
 * Tick restores the normal view and calls Pause instead of flipping.
 */
using System;
using PriroTia.Utilities;
using UnityEngine;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("cameffect_upsidedown", duration: 20, customDuration: true)]
public class CameraFlip : Effect
{
    private CameraController? cameraController;
    private Camera? mainCamera;
    /// <summary>
    /// The originals are captured once, and every flip is computed from them rather than from the
    /// current transform, so repeated ticks don't compound. A Y scale of 1 becomes -1 on every tick
    /// instead of toggling back to 1.
    /// </summary>
    private Vector3 originalControllerScale;
    private Vector3 originalCameraScale;
    private Quaternion originalCameraRotation;
    /// <summary>
    /// Set by FlipCamera and cleared by RestoreCamera, so Tick restores only when a flip is
    /// actually applied.
    /// </summary>
    private bool m_flipped = false;

    public CameraFlip(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    /// <summary>The scheduler ticks no paused effect: a flipped view is put back here through Tick, whose
    /// pause branch calls this again once the view is back.</summary>
    public override EffectResponse Pause(EffectRequest request)
    {
        if (m_flipped) Tick(request);
        return base.Pause(request);
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            cameraController = GameCameras.instance?.cameraController;
            mainCamera = GameCameras.instance?.mainCamera;

            // Both cameras are needed before anything is saved. Retry leaves the request open
            // instead of saving nothing.
            if (cameraController == null || mainCamera == null)
            {
                return EffectResponse.Retry(request.ID);
            }

            originalControllerScale = cameraController.transform.localScale;
            originalCameraScale = mainCamera.transform.localScale;
            originalCameraRotation = mainCamera.transform.rotation;

            // Start applies no flip; the first unpaused Tick does.
            m_flipped = false;
            
            PriroTiaMod.ShowMsg(request.viewer, 
                "<color=#FF6B6B>{viewer}</color> <color=#FF4500>flipped</color> <color=#FFFFFF>your</color> <color=#FFD93D>camera upside down</color>!");

            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.LogDebug($"Camera effect error: {ex}");
            return EffectResponse.Retry(request.ID);
        }
    }

    public override EffectResponse Tick(EffectRequest request)
    {
        try
        {
            // On a paused tick the normal view is restored before pausing. The next unpaused tick
            // flips again from the saved originals, so nothing drifts.
            if (GameStateChecker.ShouldPauseEffects())
            {
                if (m_flipped)
                {
                    RestoreCamera();
                }
                Pause(request);
                return null;
            }

            FlipCamera();
        }
        catch (Exception ex)
        {
            PriroTiaMod.LogDebug($"Camera effect tick error: {ex}");
        }

        return null;
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        try
        {
            // RestoreCamera checks each target itself, so Stop still completes if a camera object
            // has been destroyed.
            RestoreCamera();
            
            PriroTiaMod.ShowMsg(request.viewer, 
                "<color=#FFD93D>Normal camera</color> <color=#FFFFFF>was</color> <color=#32CD32>restored</color>!");
            
            Mod.Logger.LogMessage("Camera upside-down effect ended");
        }
        catch (Exception ex)
        {
            PriroTiaMod.LogDebug($"Camera effect stop error: {ex}");
        }

        return EffectResponse.Finished(request.ID);
    }

    /// <summary>
    /// Writes the flipped state onto the controller, the main camera and the controller's cam.
    /// Unity's bool check on an object is false once it has been destroyed, which is why the
    /// cameras are tested before use.
    /// </summary>
    private void FlipCamera()
    {
        m_flipped = true;

        cameraController.transform.localScale = new Vector3(
            originalControllerScale.x,
            -originalControllerScale.y,
            originalControllerScale.z);

        if (mainCamera)
        {
            mainCamera.transform.localScale = new Vector3(
                originalCameraScale.x,
                -originalCameraScale.y,
                originalCameraScale.z);
            
            // Quaternion multiplication applies the right operand first, so the saved rotation is
            // kept and the 180° Z turn is applied on top of it.
            mainCamera.transform.rotation = Quaternion.Euler(0f, 0f, 180f) * originalCameraRotation;
        }

        if (cameraController.cam)
        {
            // The controller's cam gets the main camera's saved scale and rotation, not values
            // captured from its own transform.
            cameraController.cam.transform.localScale = new Vector3(
                originalCameraScale.x,
                -originalCameraScale.y,
                originalCameraScale.z);
            
            cameraController.cam.transform.rotation = Quaternion.Euler(0f, 0f, 180f) * originalCameraRotation;
        }
    }

    private void RestoreCamera()
    {
        // Cleared first, so the flag reads false even if one of the writes below throws.
        m_flipped = false;

        if (cameraController)
        {
            cameraController.transform.localScale = originalControllerScale;
        }

        if (mainCamera)
        {
            mainCamera.transform.localScale = originalCameraScale;
            mainCamera.transform.rotation = originalCameraRotation;
        }

        if (cameraController?.cam)
        {
            cameraController.cam.transform.localScale = originalCameraScale;
            cameraController.cam.transform.rotation = originalCameraRotation;
        }
    }
}
