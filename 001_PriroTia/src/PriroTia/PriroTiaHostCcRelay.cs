/*
 * Carries host-only effect requests from a Mirror client to the host and carries the host's
 * verdict back. On a client, the first RelayFromClient call for a request id sends an Instant or
 * TimedStart message. Later calls return Retry until OnClientHostCcToClient has stored the host's
 * reply, which TryConsumeResponse then turns into an EffectResponse. On the host,
 * OnServerHostCcFromClient checks the casino gate, runs the effect through
 * PriroTiaHostCcServerExecutor and answers the sending connection. The reader and writer delegates
 * must exist before any send or receive, so each send and register entry point installs them
 * first.
 */
using System;
using System.Collections.Generic;
using ConnectorLib.JSON;
using Mirror;
using UnityEngine;

namespace PriroTia;

/// <summary>
/// Remote CC channel: clients send requests; host executes (or rejects) and replies.
/// Uses Mirror message handlers.
/// </summary>
internal static class PriroTiaHostCcRelay
{
    /// <summary>
    /// Status bytes sent in host replies. TryConsumeResponse maps Ok to success and Conflict to
    /// BadGameState, and treats any other value, Fail included, as a failure.
    /// </summary>
    internal const byte StatusOk = 0;
    internal const byte StatusFail = 1;
    internal const byte StatusConflict = 2;

    /// <summary>
    /// Set once the server handler is registered so that repeat calls skip registration;
    /// UnregisterServerHandlerIfNeeded resets it.
    /// </summary>
    private static bool _serverHandlerInstalled;
    /// <summary>
    /// Client-side replies keyed by request id. OnClientHostCcToClient fills them, and
    /// TryConsumeResponse or ClearPending removes them one entry at a time.
    /// </summary>
    private static readonly Dictionary<uint, (byte Status, string Message)> _pendingResults = new();
    /// <summary>
    /// Request ids that RelayFromClient has already sent, so repeated polls for the same request do
    /// not send it again. An id leaves the set once its reply is consumed.
    /// </summary>
    private static readonly HashSet<uint> _sentRequests = new();

    private static bool RelayLogEnabled =>
        PriroTiaMod.Instance != null && PriroTiaMod.Instance.ConfigLogClientHostCcRelay.Value;

    private static void LogRelay(string line)
    {
        if (!RelayLogEnabled)
        {
            return;
        }

        PriroTiaMod.Instance.Logger.LogMessage($"[PriroTia][HostCcRelay] {line}");
    }

    private static string FormatKind(byte kind)
    {
        return (PriroTiaHostCcKind)kind switch
        {
            PriroTiaHostCcKind.Instant => "Instant",
            PriroTiaHostCcKind.TimedStart => "TimedStart",
            PriroTiaHostCcKind.TimedStop => "TimedStop",
            _ => $"Unknown({kind})",
        };
    }

    /// <summary>
    /// CodeString returns null for codes it does not map, so an effect code of 999 logs as
    /// "effectCode=999" instead of an enum name with its string.
    /// </summary>
    private static string FormatEffect(ushort effectCode)
    {
        PriroTiaHostCcEffectCode e = (PriroTiaHostCcEffectCode)effectCode;
        string s = PriroTiaHostCcServerExecutor.CodeString(e);
        return string.IsNullOrEmpty(s) ? $"effectCode={effectCode}" : $"{e} ({s})";
    }

    /// <summary>
    /// Only server-side connections carry a connectionId here; client-side connections log as -1.
    /// </summary>
    private static int ConnectionLogId(NetworkConnection conn)
    {
        return conn is NetworkConnectionToClient c ? c.connectionId : -1;
    }

    internal static bool TryConsumeResponse(uint requestId, out EffectResponse response)
    {
        // An absent id means the host has not answered yet, and RelayFromClient keeps returning
        // Retry.
        if (!_pendingResults.TryGetValue(requestId, out (byte Status, string Message) r))
        {
            response = null;
            return false;
        }

        // Removing the entry before mapping makes each reply consumable once; a second call for
        // the same id returns false.
        _pendingResults.Remove(requestId);
        // A reply of (Fail, "") becomes a Failure with StandardErrors.Unknown, while (Fail, "need
        // a casino day") passes that text through as the failure message.
        response = r.Status switch
        {
            StatusOk => EffectResponse.Success(requestId),
            StatusConflict => EffectResponse.Failure(requestId, StandardErrors.BadGameState),
            _ => string.IsNullOrEmpty(r.Message)
                ? EffectResponse.Failure(requestId, StandardErrors.Unknown)
                : EffectResponse.Failure(requestId, r.Message),
        };
        return true;
    }

    /// <summary>
    /// Drops a stored reply without reading it and does nothing if none is stored; _sentRequests is
    /// left unchanged.
    /// </summary>
    internal static void ClearPending(uint requestId)
    {
        _pendingResults.Remove(requestId);
    }

    internal static void InstallSerialization()
    {
        // Each writer and its reader must agree field by field and in the same order; changing one
        // side alone shifts every later field in the stream.
        Writer<PriroTiaHostCcFromClient>.write = (w, v) =>
        {
            w.WriteByte(v.Kind);
            // The ushort effect code travels as a four-byte uint. The reader narrows it with a
            // checked cast, so a value above 65535 throws OverflowException instead of wrapping.
            w.WriteUInt(v.EffectCode);
            w.WriteUInt(v.RequestId);
            w.WriteFloat(v.DurationSeconds);
        };
        Reader<PriroTiaHostCcFromClient>.read = r => new PriroTiaHostCcFromClient
        {
            Kind = r.ReadByte(),
            EffectCode = checked((ushort)r.ReadUInt()),
            RequestId = r.ReadUInt(),
            DurationSeconds = r.ReadFloat(),
        };

        Writer<PriroTiaHostCcToClient>.write = (w, v) =>
        {
            w.WriteUInt(v.RequestId);
            w.WriteByte(v.Status);
            // A null message is written as an empty string.
            w.WriteString(v.Message ?? string.Empty);
        };
        Reader<PriroTiaHostCcToClient>.read = r => new PriroTiaHostCcToClient
        {
            RequestId = r.ReadUInt(),
            Status = r.ReadByte(),
            Message = r.ReadString(),
        };

        Writer<PriroTiaGlobalTimedHudMsg>.write = (w, v) =>
        {
            w.WriteUInt(v.RequestId);
            w.WriteUInt(v.EffectCode);
            w.WriteFloat(v.DurationSeconds);
        };
        Reader<PriroTiaGlobalTimedHudMsg>.read = r => new PriroTiaGlobalTimedHudMsg
        {
            RequestId = r.ReadUInt(),
            EffectCode = checked((ushort)r.ReadUInt()),
            DurationSeconds = r.ReadFloat(),
        };

        // Also installs the global timed HUD serializers, so one call prepares both channels.
        PriroTiaGlobalHudMirrorNetwork.InstallSerialization();
    }

    internal static void RegisterServerHandlerIfNeeded()
    {
        // Serialization is installed even when no handler gets registered; assigning the static
        // delegates again is harmless.
        InstallSerialization();
        // While the server is inactive this returns without setting the flag, so a later call can
        // still register.
        if (_serverHandlerInstalled || !NetworkServer.active)
        {
            return;
        }

        // ReplaceHandler overwrites any handler already registered for this message type instead
        // of adding a second one.
        NetworkServer.ReplaceHandler<PriroTiaHostCcFromClient>(OnServerHostCcFromClient);
        _serverHandlerInstalled = true;
        PriroTiaMod.Instance.Logger.LogInfo("PriroTia: registered host CC relay (client → host).");
    }

    internal static void UnregisterServerHandlerIfNeeded()
    {
        if (!_serverHandlerInstalled)
        {
            return;
        }

        NetworkServer.UnregisterHandler<PriroTiaHostCcFromClient>();
        _serverHandlerInstalled = false;
    }

    private static void OnServerHostCcFromClient(NetworkConnectionToClient conn, PriroTiaHostCcFromClient msg)
    {
        if (conn == null)
        {
            return;
        }

        LogRelay(
            $"Host received: connId={ConnectionLogId(conn)} kind={FormatKind(msg.Kind)} {FormatEffect(msg.EffectCode)} requestId={msg.RequestId} durationSeconds={msg.DurationSeconds:F2}");

        // Only starting kinds pass the casino gate; TimedStop skips it, so a stop request is never
        // refused for game state.
        if (msg.Kind is (byte)PriroTiaHostCcKind.Instant or (byte)PriroTiaHostCcKind.TimedStart)
        {
            string codeForGate = PriroTiaHostCcServerExecutor.CodeString((PriroTiaHostCcEffectCode)msg.EffectCode);
            // The request is rejected only when the code needs active casino play, a
            // GameStateManager exists and that manager reports it is not ready; with no
            // GameStateManager the request proceeds.
            if (GameStateManager.RequiresActiveCasinoPlay(codeForGate) &&
                PriroTiaMod.Instance?.GameStateManager is { } casinoGate && !casinoGate.IsStrictCasinoGamblingReady())
            {
                conn.Send(new PriroTiaHostCcToClient
                {
                    RequestId = msg.RequestId,
                    Status = PriroTiaHostCcRelay.StatusFail,
                    Message = "This effect is not available in the current game state (need an active casino day / timer).",
                });
                return;
            }
        }

        // The reply defaults to Fail with an empty message, so a kind byte that matches no case
        // below is answered as a failure, which the client reads as StandardErrors.Unknown.
        PriroTiaHostCcToClient reply = new()
        {
            RequestId = msg.RequestId,
            Status = StatusFail,
            Message = string.Empty,
        };

        switch ((PriroTiaHostCcKind)msg.Kind)
        {
            case PriroTiaHostCcKind.Instant:
            {
                EffectResponse er = PriroTiaHostCcServerExecutor.TryInstant((PriroTiaHostCcEffectCode)msg.EffectCode, msg.RequestId);
                reply.Status = er.status == EffectStatus.Success ? StatusOk : StatusFail;
                // A failing executor response forwards its message; a success sends an empty one.
                reply.Message = er.status == EffectStatus.Success ? string.Empty : er.message ?? string.Empty;
                break;
            }
            case PriroTiaHostCcKind.TimedStart:
            {
                PriroTiaHostCcEffectCode code = (PriroTiaHostCcEffectCode)msg.EffectCode;
                if (!PriroTiaHostCcServerExecutor.TryTimedStart(code, msg.RequestId, msg.DurationSeconds, out bool conflict))
                {
                    // A conflict gets its own status so that the client answers BadGameState
                    // instead of a plain failure.
                    reply.Status = conflict ? StatusConflict : StatusFail;
                }
                else
                {
                    // Only reply OK after the host accepted.
                    reply.Status = StatusOk;
                    // The HUD broadcast runs only after the session was registered. It receives
                    // the requesting connection together with the request id, code and duration.
                    PriroTiaGlobalTimedHud.ServerBroadcast(msg.RequestId, code, msg.DurationSeconds, conn);
                }

                break;
            }
            case PriroTiaHostCcKind.TimedStop:
                // The stop is acknowledged with Ok whether or not a session with that id existed.
                PriroTiaHostCcServerExecutor.TimedStop(msg.RequestId);
                reply.Status = StatusOk;
                break;
        }

        // Each path that reaches this line answers the sending connection once, keyed by the
        // client's request id.
        conn.Send(reply);
    }

    internal static bool ClientSendInstant(PriroTiaHostCcEffectCode code, uint requestId)
    {
        // Mirror needs the writer delegate in place to encode the message, so serializers are
        // installed before the send.
        InstallSerialization();
        // Returns false when there is no connection; RelayFromClient then leaves the request
        // unmarked and tries again on its next poll.
        if (!Mirror.NetworkClient.isConnected)
        {
            return false;
        }

        NetworkConnection c = Mirror.NetworkClient.connection;
        if (c == null)
        {
            return false;
        }

        PriroTiaHostCcFromClient m = new()
        {
            Kind = (byte)PriroTiaHostCcKind.Instant,
            EffectCode = (ushort)code,
            RequestId = requestId,
            DurationSeconds = 0f,
        };
        LogRelay(
            $"Client sending: connId={ConnectionLogId(c)} kind=Instant {FormatEffect(m.EffectCode)} requestId={requestId}");
        Mirror.NetworkClient.Send(m);
        return true;
    }

    internal static bool ClientSendTimedStart(PriroTiaHostCcEffectCode code, uint requestId, float durationSeconds)
    {
        InstallSerialization();
        if (!Mirror.NetworkClient.isConnected)
        {
            return false;
        }

        NetworkConnection c = Mirror.NetworkClient.connection;
        if (c == null)
        {
            return false;
        }

        PriroTiaHostCcFromClient m = new()
        {
            Kind = (byte)PriroTiaHostCcKind.TimedStart,
            EffectCode = (ushort)code,
            RequestId = requestId,
            DurationSeconds = durationSeconds,
        };
        LogRelay(
            $"Client sending: connId={ConnectionLogId(c)} kind=TimedStart {FormatEffect(m.EffectCode)} requestId={requestId} durationSeconds={durationSeconds:F2}");
        Mirror.NetworkClient.Send(m);
        return true;
    }

    /// <summary>
    /// Unlike the start methods, this reports nothing back when the client is not connected.
    /// </summary>
    internal static void ClientSendTimedStop(uint requestId)
    {
        InstallSerialization();
        if (!Mirror.NetworkClient.isConnected)
        {
            return;
        }

        NetworkConnection c = Mirror.NetworkClient.connection;
        if (c == null)
        {
            return;
        }

        PriroTiaHostCcFromClient m = new()
        {
            Kind = (byte)PriroTiaHostCcKind.TimedStop,
            EffectCode = 0,
            RequestId = requestId,
            DurationSeconds = 0f,
        };
        LogRelay($"Client sending: connId={ConnectionLogId(c)} kind=TimedStop requestId={requestId}");
        Mirror.NetworkClient.Send(m);
    }

    private static void OnClientHostCcToClient(PriroTiaHostCcToClient msg)
    {
        // A later reply for the same id overwrites an earlier unread one, and a null message is
        // stored as empty.
        _pendingResults[msg.RequestId] = (msg.Status, msg.Message ?? string.Empty);
    }

    internal static void RegisterClientResponseHandlerIfNeeded()
    {
        InstallSerialization();
        // ReplaceHandler lets this run on every connect without stacking duplicate handlers.
        Mirror.NetworkClient.ReplaceHandler<PriroTiaHostCcToClient>(OnClientHostCcToClient);
    }

    internal static void UnregisterClientResponseHandlerIfNeeded()
    {
        Mirror.NetworkClient.UnregisterHandler<PriroTiaHostCcToClient>();
    }

    /// <summary>
    /// On a client, a host-only code is sent to the host once (timed with its seconds) and answered
    /// Retry until the host's reply has come, then with that reply. Null where this game runs the
    /// code itself.
    /// </summary>
    internal static EffectResponse RelayFromClient(EffectRequest request, long durationMs)
    {
        // Returns null, leaving the effect to local code, when running as the host, for codes
        // outside the host-only set, and for host-only codes that TryMapCode does not know.
        if (NetworkServer.active || !NeedsRelayHost(request.code) || !TryMapCode(request.code, out PriroTiaHostCcEffectCode code))
        {
            return null;
        }

        // The duration is converted from milliseconds to seconds, so 15000 ms becomes 15f, and a
        // duration of zero or less sends an Instant. The id joins _sentRequests only if the send
        // succeeded.
        if (!_sentRequests.Contains(request.id)
            && (durationMs > 0 ? ClientSendTimedStart(code, request.id, durationMs / 1000f) : ClientSendInstant(code, request.id)))
        {
            _sentRequests.Add(request.id);
        }

        // A reply stored since the last poll is returned now; otherwise the caller gets Retry.
        if (!TryConsumeResponse(request.id, out EffectResponse response))
        {
            return EffectResponse.Retry(request.id);
        }

        // Clearing the sent mark lets the same id be sent again if it is reused.
        _sentRequests.Remove(request.id);
        return response;
    }

    internal static bool NeedsRelayHost(string code)
    {
        return PriroTiaHostOnlyEffectCodes.CodesSet.Contains(code);
    }

    internal static bool TryMapCode(string code, out PriroTiaHostCcEffectCode effectCode)
    {
        // Reverse of PriroTiaHostCcServerExecutor.CodeString for the seven host-only codes;
        // unmatched strings yield None and false.
        switch (code)
        {
            case "add_day_time":
                effectCode = PriroTiaHostCcEffectCode.AddDayTime;
                return true;
            case "remove_day_time":
                effectCode = PriroTiaHostCcEffectCode.RemoveDayTime;
                return true;
            case "grant_auxiliary_money":
                effectCode = PriroTiaHostCcEffectCode.GrantAuxiliaryMoney;
                return true;
            case "casino_house_crush":
                effectCode = PriroTiaHostCcEffectCode.CasinoHouseCrush;
                return true;
            case "casino_hot_table":
                effectCode = PriroTiaHostCcEffectCode.CasinoHotTable;
                return true;
            case "casino_maxbet_surge":
                effectCode = PriroTiaHostCcEffectCode.CasinoMaxBetSurge;
                return true;
            case "casino_oops_max_bets":
                effectCode = PriroTiaHostCcEffectCode.CasinoOopsMaxBets;
                return true;
            default:
                effectCode = PriroTiaHostCcEffectCode.None;
                return false;
        }
    }
}
