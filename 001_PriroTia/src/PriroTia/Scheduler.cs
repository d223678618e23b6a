using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ConnectorLib.JSON;
using PriroTia.Delegates.Effects;

namespace PriroTia;

/// <summary>
/// Runs requests on the game frame. A request waits in a queue until the next Tick; if the game
/// is not ready, or its declared conflicts meet a running timed effect, it is answered with
/// Retry. A started timed effect is ticked every frame, paused while the game is not ready and
/// resumed after, and stopped with a Finished answer when its time is up.
/// </summary>
public partial class Scheduler
{
    private readonly PriroTiaMod m_mod;
    private readonly NetworkClient m_client;
    private readonly ConcurrentQueue<(SimpleJSONRequest request, Effect effect)> m_pending = new();
    private readonly List<TimedEffectState> m_timed = new();

    public Scheduler(PriroTiaMod mod, NetworkClient client)
    {
        m_mod = mod;
        m_client = client;
    }

    /// <summary>Queues a request for the next frame. Safe to call from any thread.</summary>
    public void Enqueue(SimpleJSONRequest request, Effect effect) => m_pending.Enqueue((request, effect));

    /// <summary>
    /// True while a timed effect of this code (or of a "code_..." form) runs for the target: the
    /// player its request names, else the local player, as the effects that ask resolve it.
    /// </summary>
    public bool IsEffectActiveForTarget(string code, string target) =>
        m_timed.Any(s => (s.Request.code == code || (s.Request.code?.StartsWith(code + "_", StringComparison.Ordinal) ?? false))
            && (GameHelpers.GetTargetVoiceUIDFromRequest(s.Request) ?? GameHelpers.GetLocalVoiceUID()) == target);

    internal bool HasConflict(Effect effect, EffectRequest request)
    {
        EffectAttribute mine = effect.GetAttribute(request.code);
        if (mine == null) return false;
        foreach (TimedEffectState state in m_timed)
        {
            if (state.Request.id == request.id) continue;
            if (mine.Unstacked && state.Request.code == request.code) return true;
            EffectAttribute theirs = state.Effect.GetAttribute(state.Request.code);
            if (mine.Conflicts.Contains(state.Request.code) || (theirs != null && mine.Conflicts.Intersect(theirs.Conflicts).Any())) return true;
        }
        return false;
    }

    public void Tick()
    {
        while (m_pending.TryDequeue(out var item)) Run(item.request, item.effect);

        bool ready = m_mod.GameStateManager.IsReady();
        foreach (TimedEffectState state in m_timed.ToArray())
        {
            EffectRequest request = state.Request;
            if (!ready)
            {
                if (state.State != TimedEffectState.EffectState.Running) continue;
                state.State = TimedEffectState.EffectState.Paused;
                Send(Call(() => state.Effect.Pause(request), request) ?? EffectResponse.Paused(request.ID), state);
                continue;
            }
            if (state.State == TimedEffectState.EffectState.Paused)
            {
                state.State = TimedEffectState.EffectState.Running;
                Send(Call(() => state.Effect.Resume(request), request) ?? EffectResponse.Resumed(request.ID), state);
            }

            state.TimeRemaining -= (long)(PriroTiaMod.DeltaTime * 1000f);
            EffectResponse ticked = Call(() => state.Effect.Tick(request), request);
            if (ticked?.status is EffectStatus.Finished or EffectStatus.Failure)
            {
                End(state, ticked, TimedEffectState.EffectState.Aborted);
            }
            else if (state.TimeRemaining <= 0)
            {
                End(state, Call(() => state.Effect.Stop(request), request) ?? EffectResponse.Finished(request.ID), TimedEffectState.EffectState.Ended);
            }
        }
    }

    private void Run(SimpleJSONRequest message, Effect effect)
    {
        if (message is not EffectRequest request)
        {
            if (message.type == RequestType.GameUpdate) m_mod.GameStateManager.UpdateGameState(true);
            return;
        }

        if (request.type == RequestType.Stop)
        {
            TimedEffectState running = m_timed.FirstOrDefault(s => s.Request.id == request.id);
            if (running != null)
                End(running, Call(() => running.Effect.Stop(running.Request), running.Request) ?? EffectResponse.Finished(request.ID), TimedEffectState.EffectState.Ended);
            return;
        }

        if (!m_mod.GameStateManager.IsReady(request.code))
        {
            m_client.Send(EffectResponse.Retry(request.ID));
            return;
        }

        long duration = DurationOf(effect, request);
        EffectResponse response = PriroTiaHostCcRelay.RelayFromClient(request, duration)
            ?? (HasConflict(effect, request) ? EffectResponse.Retry(request.ID) : Call(() => effect.Start(request), request));
        if (response?.status == EffectStatus.Success && duration > 0)
        {
            var state = new TimedEffectState(request, effect, duration);
            m_timed.Add(state);
            response.timeRemaining = duration;
            m_mod.GameStateManager.OnEffectStarted(request.code);
            PriroTiaEffectHud.NotifyTimedStarted(state, response);
            PriroTiaGlobalHudMirror.Announce(request.code, request.id, duration / 1000f);
        }
        else if (response != null) PriroTiaEffectHud.NotifyInstant(request.code, response);
        if (response != null) m_client.Send(response);
    }

    /// <summary>The request's own duration where the app sent one, else the attribute's.</summary>
    private static long DurationOf(Effect effect, EffectRequest request)
    {
        if (request.duration is > 0) return request.duration.Value;
        return (long)((effect.GetAttribute(request.code)?.Duration ?? 0f) * 1000f);
    }

    private void End(TimedEffectState state, EffectResponse response, TimedEffectState.EffectState how)
    {
        state.State = how;
        m_timed.Remove(state);
        m_mod.GameStateManager.OnEffectStopped(state.Request.code);
        PriroTiaEffectHud.NotifyTimedEnded(state.Request.id);
        PriroTiaGlobalHudMirror.AnnounceEnd(state.Request.id);
        Send(response, state);
    }

    private void Send(EffectResponse response, TimedEffectState state)
    {
        response.timeRemaining = Math.Max(0, state.TimeRemaining);
        m_client.Send(response);
    }

    /// <summary>An effect that throws is answered with Failure and the error's message.</summary>
    private static EffectResponse Call(Func<EffectResponse> call, EffectRequest request)
    {
        try
        {
            return call();
        }
        catch (Exception ex)
        {
            PriroTiaMod.mls.LogError($"Effect {request.code} error: {ex}");
            return EffectResponse.Failure(request.ID, ex.Message);
        }
    }
}
