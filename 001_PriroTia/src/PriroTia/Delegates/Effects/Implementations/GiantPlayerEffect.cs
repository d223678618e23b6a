using ConnectorLib.JSON;
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;
using PriroTia.Common;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new string[] { "giant_player" }, 0f, true)]
    public class GiantPlayerEffect : Effect
    {
        private PriroTiaMod _mod;

        public GiantPlayerEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
            _mod = mod;
        }

        // This state is static and shared by all instances, so only one giant effect runs at a
        // time. Further requests get Retry until the restore finishes.
        private static bool _active = false;
        // These are parallel lists: _originalScales[i] is the local scale _scaledObjects[i] had
        // before scaling.
        private static List<Vector3> _originalScales = new List<Vector3>();
        private static List<Transform> _scaledObjects = new List<Transform>();

        public override EffectResponse Start(EffectRequest request)
        {
            if (_active)
                return EffectResponse.Retry(request.ID);

            Character localCharacter = Character.localCharacter;
            if (localCharacter == null || localCharacter.data.dead || localCharacter.data.fullyPassedOut)
                return EffectResponse.Failure(request.ID, StandardErrors.TemporarilyUnavailable);

            _active = true;
            _originalScales.Clear();
            _scaledObjects.Clear();
            
            // Each chosen transform's local scale is multiplied. A transform nested above or below
            // one already chosen is skipped, so sizes do not compound.
            ScaleVisualModelOnly(localCharacter, 4f);
            // This is not awaited. Start reports success immediately, and the restore runs after
            // the delay.
            ResetSizeAfterDelay(localCharacter, request);

            return EffectResponse.Success(request.ID);
        }

        private async Task ResetSizeAfterDelay(Character character, EffectRequest request)
        {
            // The request duration is used as milliseconds and truncated to int.
            await Task.Delay((int)(request.duration ?? 0));

            for (int i = 0; i < _scaledObjects.Count && i < _originalScales.Count; i++)
            {
                // Unity's == treats destroyed transforms as null, so any destroyed since scaling
                // are skipped.
                if (_scaledObjects[i] != null)
                {
                    _scaledObjects[i].localScale = _originalScales[i];
                }
            }

            _active = false;
            _originalScales.Clear();
            _scaledObjects.Clear();
        }

        private void ScaleVisualModelOnly(Character character, float scaleMultiplier)
        {
            // Get all Renderer components (visual meshes/sprites)
            Renderer[] renderers = character.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                // The character's root transform is never scaled, only its descendants.
                if (renderer != null && renderer.transform != character.transform && !OverlapsScaled(renderer.transform))
                {
                    _originalScales.Add(renderer.transform.localScale);
                    _scaledObjects.Add(renderer.transform);
                    renderer.transform.localScale = renderer.transform.localScale * scaleMultiplier;
                    _mod.Logger.LogInfo($"[GiantPlayerEffect] Scaled visual model: {renderer.name}");
                }
            }

            // Get all remaining child transforms
            Transform[] allTransforms = character.GetComponentsInChildren<Transform>();
            foreach (Transform trans in allTransforms)
            {
                // The Contains check stops a transform already scaled through its renderer from
                // being multiplied a second time.
                if (trans != null && trans != character.transform && !_scaledObjects.Contains(trans) && !OverlapsScaled(trans))
                {
                    // Only scale if it's a visual element (not collider, rigidbody, etc.)
                    if (trans.GetComponent<Collider>() == null && 
                        trans.GetComponent<Rigidbody>() == null &&
                        trans.GetComponent<CharacterController>() == null)
                    {
                        _originalScales.Add(trans.localScale);
                        _scaledObjects.Add(trans);
                        trans.localScale = trans.localScale * scaleMultiplier;
                        _mod.Logger.LogInfo($"[GiantPlayerEffect] Scaled accessory: {trans.name}");
                    }
                }
            }

            _mod.Logger.LogInfo($"[GiantPlayerEffect] Scaled {_scaledObjects.Count} visual objects to {scaleMultiplier}x size");
        }

        private static bool OverlapsScaled(Transform trans)
        {
            foreach (Transform scaled in _scaledObjects)
            {
                if (scaled != null && (trans.IsChildOf(scaled) || scaled.IsChildOf(trans)))
                    return true;
            }
            return false;
        }
    }
}
