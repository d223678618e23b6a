/*
 * Pushes the hero in one of four directions by running the game's private recoil routine through
 * reflection. Start maps the effect code to a collision side, looks up HeroController.StartRecoil
 * by name and invokes it to get an IEnumerator. It then runs that enumerator as a coroutine on the
 * mod component. The coroutine handle and wasApplied are kept so Stop can halt the coroutine and
 * cancel horizontal and damage recoil. A missing hero, a refused recoil, a missing method or an
 * exception each become Retry.
 */
using System;
using System.Collections.Generic;
using ConnectorLib.JSON;
using UnityEngine;
using PriroTia;
using System.Collections;
using System.Reflection;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// One class serves four codes; request.code tells Start which direction was chosen.
    /// </summary>
    [Effect(new[] { "knockback_left", "knockback_right", "knockback_up", "knockback_down" })]
    public class Knockback : Effect
    {
        private PriroTiaMod mod;
        private HeroController heroController;
        private bool wasApplied = false;
        // Handle returned by StartCoroutine, kept because StopCoroutine takes this handle rather
        // than the enumerator.
        private Coroutine knockbackCoroutine;

        public Knockback(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
            this.mod = mod;
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                heroController = HeroController.instance;
                if (heroController == null)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // When CanCustomRecoil refuses, the request is retried later instead of being
                // applied.
                if (!heroController.CanCustomRecoil())
                {
                    return EffectResponse.Retry(request.ID);
                }

                GlobalEnums.CollisionSide direction = GetDirectionFromEffectId(request.code);

                // StartRecoil is non-public, so it is found by name. If no such method exists the
                // lookup returns null and the effect retries.
                var startRecoilMethod = typeof(HeroController).GetMethod("StartRecoil", 
                    BindingFlags.NonPublic | BindingFlags.Instance);
                
                if (startRecoilMethod != null)
                {
                    // The arguments must match StartRecoil's parameters in order and type: the
                    // side chosen above, then 0.
                    object[] parameters = { direction, 0 };
                    // Invoking a coroutine method only builds the enumerator. Nothing runs until
                    // it is handed to StartCoroutine on the next line.
                    var coroutine = (IEnumerator)startRecoilMethod.Invoke(heroController, parameters);
                    knockbackCoroutine = mod.StartCoroutine(coroutine);
                    wasApplied = true;
                }
                else
                {
                    PriroTiaMod.Instance.Logger.LogError("Could not find StartRecoil method via reflection");
                    return EffectResponse.Retry(request.ID);
                }

                // The doubled braces in the message survive interpolation as a literal {viewer}
                // placeholder for ShowMsg to fill in.
                string directionText = GetDirectionText(request.code);
                PriroTiaMod.ShowMsg(request.viewer,
                    $"<color=#FF6B6B>{{viewer}}</color> <color=#FFD93D>knocked you</color> <color=#87CEEB>{directionText}</color>!",
                    "");

                PriroTiaMod.LogDebug($"Knockback effect applied! Direction: {request.code}");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Knockback Error: {ex}");
                return EffectResponse.Retry(request.ID);
            }
        }
        
        // Maps effect codes to the game's collision sides: "up" becomes top, "down" becomes
        // bottom, and any other code falls through to other.
        private GlobalEnums.CollisionSide GetDirectionFromEffectId(string effectId)
        {
            switch (effectId)
            {
                case "knockback_left":
                    return GlobalEnums.CollisionSide.left;
                case "knockback_right":
                    return GlobalEnums.CollisionSide.right;
                case "knockback_up":
                    return GlobalEnums.CollisionSide.top;
                case "knockback_down":
                    return GlobalEnums.CollisionSide.bottom;
                default:
                    return GlobalEnums.CollisionSide.other;
            }
        }
        
        private string GetDirectionText(string effectId)
        {
            switch (effectId)
            {
                case "knockback_left":
                    return "left";
                case "knockback_right":
                    return "right";
                case "knockback_up":
                    return "up";
                case "knockback_down":
                    return "down";
                default:
                    return "in some direction";
            }
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                // Only undoes work when Start ran the coroutine; the end message is shown
                // regardless.
                if (wasApplied)
                {
                    if (knockbackCoroutine != null)
                    {
                        mod.StopCoroutine(knockbackCoroutine);
                        knockbackCoroutine = null;
                    }

                    // After halting the coroutine, horizontal and damage recoil are also cancelled
                    // on the cached hero.
                    if (heroController != null)
                    {
                        heroController.CancelRecoilHorizontal();
                        heroController.CancelDamageRecoil();
                    }
                }

                PriroTiaMod.ShowMsg(request.viewer,
                    "<color=#87CEEB>Knockback</color> effect <color=#32CD32>ended</color>!",
                    "");

                PriroTiaMod.LogDebug("Knockback effect ended");
                return EffectResponse.Finished(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogError($"Knockback Stop Error: {ex}");
                return EffectResponse.Finished(request.ID);
            }
        }
    }
}
