/*
 * Applies streamer effects to one player on the server: timed buffs, a voice effect, run-upgrade
 * changes or an upgrade reset. On the host, the executor runs directly against the local player. A
 * pure client instead sends a one-byte request. The server handler takes the player from the
 * sending connection's identity and runs the same executor, so a client can only target itself.
 * Serialization has to be installed before sending, and the handler is registered once per server
 * session through a static flag. Failures come back as an error string, which the server logs.
 */
using Mirror;
using UnityEngine;

namespace PriroTia
{
    /// <summary>
    /// Checks the target and then dispatches on the op; each path either returns true after
    /// applying the change or returns false with a message.
    /// </summary>
    internal static class PriroTiaStreamerEffectExecutor
    {
        internal static bool TryExecute(NetworkIdentity id, PriroTiaStreamerEffectOp op, out string error)
        {
            error = null;
            if (id == null)
            {
                error = "Null identity.";
                return false;
            }

            // All changes go through server-side components, so nothing runs on a client that is
            // not also the server.
            if (!NetworkServer.active)
            {
                error = "Not server.";
                return false;
            }

            // Either component may be missing: the buff cases check the buff, and the upgrade
            // helpers check the profile.
            PlayerBuff buff = id.GetComponent<PlayerBuff>();
            PlayerProfile profile = id.GetComponent<PlayerProfile>();

            switch (op)
            {
                case PriroTiaStreamerEffectOp.LuckTipsySurge30s:
                {
                    // The buff has to be the server instance, otherwise ApplyBuff would run on a
                    // copy that the server does not own.
                    if (buff == null || !buff.isServer)
                    {
                        error = "No server PlayerBuff.";
                        return false;
                    }

                    // Positive luck for 30 s; the hangover case applies a negative luck value for
                    // the same length of time.
                    buff.ApplyBuff(PlayerBuffType.Luck, 0.65f, 30f);
                    return true;
                }

                case PriroTiaStreamerEffectOp.LuckTipsyHangover30s:
                {
                    if (buff == null || !buff.isServer)
                    {
                        error = "No server PlayerBuff.";
                        return false;
                    }

                    buff.ApplyBuff(PlayerBuffType.Luck, -0.45f, 30f);
                    return true;
                }

                case PriroTiaStreamerEffectOp.BuffDrinkTipsy15s:
                {
                    if (buff == null || !buff.isServer)
                    {
                        error = "No server PlayerBuff.";
                        return false;
                    }

                    buff.ApplyBuff(PlayerBuffType.Luck, 0.38f, 15f);

                    // Looks on the root object first, then in children, including inactive ones.
                    PlayerVoiceFX voiceFx = id.GetComponent<PlayerVoiceFX>()
                                            ?? id.GetComponentInChildren<PlayerVoiceFX>(true);
                    // A missing voice component does not fail the op, because the luck buff has
                    // already been applied.
                    if (voiceFx != null)
                        voiceFx.CmdStartTimedVoiceFX(
                            VoipManipulationManager.VoipFX.ChipmunkVoice,
                            15f,
                            true);

                    return true;
                }

                case PriroTiaStreamerEffectOp.BuffImmunity15s:
                {
                    if (buff == null || !buff.isServer)
                    {
                        error = "No server PlayerBuff.";
                        return false;
                    }

                    buff.ApplyBuff(PlayerBuffType.Immunity, 1f, 15f);
                    return true;
                }

                case PriroTiaStreamerEffectOp.BuffInspiringMelody15s:
                {
                    if (buff == null || !buff.isServer)
                    {
                        error = "No server PlayerBuff.";
                        return false;
                    }

                    buff.ApplyBuff(PlayerBuffType.Boring, 0.4f, 15f);
                    return true;
                }

                // These five ops share one helper, which switches on the op again to choose the
                // upgrade type and delta.
                case PriroTiaStreamerEffectOp.UpgradeInsurance:
                case PriroTiaStreamerEffectOp.UpgradeBonusDraw:
                case PriroTiaStreamerEffectOp.UpgradeStakeholder:
                case PriroTiaStreamerEffectOp.UpgradeNerfGamblersConfidence:
                case PriroTiaStreamerEffectOp.UpgradeBuffGamblersConfidence:
                    return TryUpgradeOp(op, profile, out error);

                case PriroTiaStreamerEffectOp.UpgradeResetRun:
                    return TryResetUpgradesForProfile(profile, out error);

                // Byte values read from the network that match no enum member end up here, and the
                // raw number is put in the message.
                default:
                    error = $"Unknown op {(byte)op}.";
                    return false;
            }
        }

        /// <summary>
        /// Улучшения в рамках забега: <see cref="UpgradeManager.ChangeUpgradeData"/>.
        /// </summary>
        private static bool TryUpgradeOp(PriroTiaStreamerEffectOp op, PlayerProfile profile, out string error)
        {
            error = null;
            // A steam id of 0 is treated as having no id, because upgrades are keyed by steam id.
            if (profile == null || profile.steamId == 0u)
            {
                error = "No PlayerProfile / steam id.";
                return false;
            }

            UpgradeManager um = Extensions.NetworkSingleton<UpgradeManager>.Instance;
            if (um == null)
            {
                error = "No UpgradeManager.";
                return false;
            }

            // All upgrade changes below are keyed by this id, not by the connection.
            ulong sid = profile.steamId;
            switch (op)
            {
                case PriroTiaStreamerEffectOp.UpgradeInsurance:
                {
                    um.ChangeUpgradeData(sid, PlayerUpgradeType.Insurance, 0.1f);
                    return true;
                }

                case PriroTiaStreamerEffectOp.UpgradeBonusDraw:
                {
                    um.ChangeUpgradeData(sid, PlayerUpgradeType.BonusDraw, 0.06f);
                    return true;
                }

                case PriroTiaStreamerEffectOp.UpgradeStakeholder:
                {
                    um.ChangeUpgradeData(sid, PlayerUpgradeType.Stakeholder, 0.18f);
                    return true;
                }

                case PriroTiaStreamerEffectOp.UpgradeNerfGamblersConfidence:
                {
                    float cur = um.GetUpgradeData(sid, PlayerUpgradeType.GamblersConfidence);
                    // The current value is read first. Example: at 0.5 the result 0.4 is at or
                    // above 0.35 and is applied, while at 0.44 the result 0.34 would fall below,
                    // so it is refused with no change.
                    if (cur - 0.1f < 0.35f)
                    {
                        error = "Gamblers Confidence already near floor.";
                        return false;
                    }

                    um.ChangeUpgradeData(sid, PlayerUpgradeType.GamblersConfidence, -0.1f);
                    return true;
                }

                case PriroTiaStreamerEffectOp.UpgradeBuffGamblersConfidence:
                {
                    um.ChangeUpgradeData(sid, PlayerUpgradeType.GamblersConfidence, 0.12f);
                    return true;
                }
            }

            // Reached only when an op outside the five upgrade cases is passed; TryExecute never
            // does this.
            error = "Not an upgrade op.";
            return false;
        }

        /// <summary>
        /// Обнуление забег-улучшений игрока до значений нового <see cref="PlayerUpgradeData"/>.
        /// </summary>
        private static bool TryResetUpgradesForProfile(PlayerProfile profile, out string error)
        {
            error = null;
            if (profile == null || profile.steamId == 0u)
            {
                error = "No PlayerProfile / steam id.";
                return false;
            }

            UpgradeManager um = Extensions.NetworkSingleton<UpgradeManager>.Instance;
            if (um == null)
            {
                error = "No UpgradeManager.";
                return false;
            }

            ulong sid = profile.steamId;

            // A fresh PlayerUpgradeData provides the default values, and its Upgrades keys decide
            // which upgrade types are checked and reset.
            var defaults = new PlayerUpgradeData();
            // If the values already match, the reset is refused with an error, so the caller sees
            // a failure rather than a silent success.
            if (RunUpgradesMatchDefaults(um, sid, defaults))
            {
                error = "Run upgrades are already at default values.";
                GameStateManager.LogPriroTia($"Upgrades: skip reset for steamId {sid} — already at run defaults (single streamer).");
                return false;
            }

            foreach (System.Collections.Generic.KeyValuePair<PlayerUpgradeType, float> kv in defaults.Upgrades)
            {
                // All values are set first; the zero-delta pass below then runs ChangeUpgradeData
                // for each key with the values left unchanged.
                um.SetUpgradeData(sid, kv.Key, kv.Value);
            }

            foreach (PlayerUpgradeType key in defaults.Upgrades.Keys)
            {
                // A delta of 0 leaves each value as set, so any processing ChangeUpgradeData does
                // is applied to the reset values.
                um.ChangeUpgradeData(sid, key, 0f);
            }

            GameStateManager.LogPriroTia($"Upgrades: reset to defaults for steamId {sid} (single streamer).");
            return true;
        }

        private static bool RunUpgradesMatchDefaults(
            UpgradeManager um,
            ulong steamId,
            PlayerUpgradeData defaults)
        {
            foreach (System.Collections.Generic.KeyValuePair<PlayerUpgradeType, float> kv in defaults.Upgrades)
            {
                float cur = um.GetUpgradeData(steamId, kv.Key);
                // One key differing by more than 0.0005 is enough to count as not at defaults; an
                // empty Upgrades set counts as a match.
                if (Mathf.Abs(cur - kv.Value) > 0.0005f)
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Отдельный от хоста ConnectorLib сообщение: клиент → сервер, только эффект на себя (без steam id в пакете).
    /// </summary>
    internal static class PriroTiaStreamerEffectNetwork
    {
        /// <summary>
        /// Set only by a successful registration and cleared by unregistration, so the handler is
        /// installed at most once per server session.
        /// </summary>
        private static bool _serverHandlerInstalled;

        internal static void InstallSerialization()
        {
            // Only the op byte goes on the wire; the server works out the target player from the
            // connection.
            Writer<PriroTiaStreamerEffectRequest>.write = static (w, v) => w.WriteByte((byte)v.Op);
            Reader<PriroTiaStreamerEffectRequest>.read = static r => new PriroTiaStreamerEffectRequest
            {
                Op = (PriroTiaStreamerEffectOp)r.ReadByte()
            };
        }

        internal static void RegisterServerHandlerIfNeeded()
        {
            // Serialization is reassigned on every call, even when the handler is already
            // installed or no server is running.
            InstallSerialization();
            if (_serverHandlerInstalled || !NetworkServer.active)
                return;

            // ReplaceHandler overrides any earlier handler for this message type, and
            // requireAuthentication keeps messages from unauthenticated connections away from it.
            NetworkServer.ReplaceHandler<PriroTiaStreamerEffectRequest>(
                OnServerStreamerEffectRequest,
                requireAuthentication: true);
            _serverHandlerInstalled = true;
            PriroTiaMod.Instance.Logger.LogInfo(
                "PriroTia: registered client-effect handler (client → host, single connection).");
        }

        internal static void UnregisterServerHandlerIfNeeded()
        {
            if (!_serverHandlerInstalled)
                return;
            NetworkServer.UnregisterHandler<PriroTiaStreamerEffectRequest>();
            // Clearing the flag lets a later server session register the handler again.
            _serverHandlerInstalled = false;
        }

        private static void OnServerStreamerEffectRequest(
            NetworkConnectionToClient conn,
            PriroTiaStreamerEffectRequest msg)
        {
            // A connection with no spawned player yet has no identity to apply effects to, so the
            // request is dropped without a log.
            if (conn?.identity == null)
                return;

            // The target is always the sender's own player identity, never one named in the
            // message.
            if (!PriroTiaStreamerEffectExecutor.TryExecute(conn.identity, msg.Op, out string err))
            {
                if (!string.IsNullOrEmpty(err))
                {
                    PriroTiaMod.Instance.Logger.LogWarning(
                        $"PriroTia: client effect {msg.Op} failed: {err}");
                }

                return;
            }

            GameStateManager.LogPriroTia(
                $"Client effect {msg.Op} applied for conn {conn.connectionId}.");
        }


        /// <summary>
        /// Хост: применить на своём персонаже. Клиент: запрос на сервер (без steam id — это же один стример).
        /// </summary>
        internal static bool TryRunForLocalStreamer(
            PriroTiaStreamerEffectOp op,
            out string error)
        {
            error = null;

            // Both the host and client paths need the local player: the host to apply the effect,
            // the client to have a player for the server to resolve.
            if (!Mirror.NetworkClient.isConnected || Mirror.NetworkClient.localPlayer == null)
            {
                error = "Not connected or no local player.";
                return false;
            }

            NetworkIdentity id = Mirror.NetworkClient.localPlayer.GetComponent<NetworkIdentity>();
            if (id == null)
            {
                error = "Local player has no NetworkIdentity.";
                return false;
            }

            // The host applies the effect directly with the same executor, so its error is
            // returned to the caller.
            if (NetworkServer.active)
            {
                // Хост (Server / Host): тот же executor, без Cmd с другого клиента.
                if (!PriroTiaStreamerEffectExecutor.TryExecute(id, op, out error))
                    return false;
                return true;
            }

            // Makes sure the writer exists before Send, even if the load-time bootstrap has not
            // run.
            InstallSerialization();

            if (Mirror.NetworkClient.connection == null)
            {
                error = "No client connection.";
                return false;
            }

            var req = new PriroTiaStreamerEffectRequest {Op = op};
            // On a client, true only means the request was sent; a failure on the server shows up
            // only in the server log.
            Mirror.NetworkClient.Send(req);
            return true;
        }

        /// <summary>Отправка на сервер для локального клиента (сервер сам определяет игрока).</summary>
        internal static bool ClientSend(PriroTiaStreamerEffectOp op)
        {
            // The error text is discarded, so callers of this method see only success or failure.
            return TryRunForLocalStreamer(op, out _);
        }
    }
}
