using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using ConnectorLib.JSON;
using PriroTia.Common;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect(new string[] { "force_emote" }, 0f, true)]
public class ForceEmoteEffect(PriroTiaMod mod, NetworkClient client) : Effect(mod, client)
{
    // One of these is picked uniformly at random for each request.
    private static readonly string[] Emotes = new string[2] { "A_Scout_Emote_BackFlip", "A_Scout_Emote_PlayDead" };

    public override EffectResponse Start(EffectRequest request)
    {
        Character localCharacter = Character.localCharacter;
        if (localCharacter == null || localCharacter.data.dead || localCharacter.data.fullyPassedOut)
            return EffectResponse.Failure(request.ID, StandardErrors.TemporarilyUnavailable);

        // Climbing of any kind refuses the emote and returns a custom message, not a standard
        // error.
        if (localCharacter.data.isClimbing || localCharacter.data.isRopeClimbing || localCharacter.data.isVineClimbing)
            return EffectResponse.Failure(request.ID, "Cannot emote while climbing.");

        if (localCharacter.refs?.animations == null)
            return EffectResponse.Failure(request.ID, StandardErrors.EffectUnavailable);

        // The integer overload of Random.Range excludes its maximum, so this yields index 0 or 1.
        string emote = Emotes[UnityEngine.Random.Range(0, Emotes.Length)];

        try
        {
            // PlayEmote is found by reflection, including non-public members. If it is absent, the
            // request fails cleanly, and exceptions from Invoke are caught below.
            MethodInfo method = localCharacter.refs.animations.GetType().GetMethod("PlayEmote", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
                return EffectResponse.Failure(request.ID, StandardErrors.EffectUnavailable);

            method.Invoke(localCharacter.refs.animations, new object[] { emote });
            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogWarning("[ForceEmoteEffect] Failed to play emote " + emote + ": " + ex.Message);
            return EffectResponse.Failure(request.ID, StandardErrors.EffectUnavailable);
        }
    }
}
