/*
 * Lets a connected client ask the server to spawn an item near that client's player. The client
 * sends a one-byte item kind. The server handler, registered once while the server is active,
 * finds the connection's PlayerInventory and passes it to GwyfItemSpawnHelper. Nothing is sent
 * back, so the client never learns the outcome.
 */
using Mirror;
using UnityEngine;

namespace PriroTia;

/// <summary>
/// Item spawns must mutate server authority on a connected host. Clients send a small message; the server spawns items.
/// </summary>
internal static class PriroTiaItemNetwork
{
    private static bool _serverHandlerInstalled;

    internal static void InstallSerialization()
    {
        // The item kind travels as a single byte and is cast back to the enum on read.
        Writer<PriroTiaItemGiveRequest>.write = (w, v) => w.WriteByte((byte)v.Kind);
        Reader<PriroTiaItemGiveRequest>.read = r => new PriroTiaItemGiveRequest { Kind = (PriroTiaSpawnItemKind)r.ReadByte() };
    }

    internal static void RegisterServerHandlerIfNeeded()
    {
        InstallSerialization();
        // While the server is inactive this returns without setting the flag, so a later call can
        // still register.
        if (_serverHandlerInstalled || !NetworkServer.active)
        {
            return;
        }

        NetworkServer.ReplaceHandler<PriroTiaItemGiveRequest>(OnServerItemGiveRequest);
        _serverHandlerInstalled = true;
        PriroTiaMod.Instance.Logger.LogInfo("PriroTia: registered server item-give handler (non-host clients can request items).");
    }

    internal static void UnregisterServerHandlerIfNeeded()
    {
        if (!_serverHandlerInstalled)
        {
            return;
        }

        NetworkServer.UnregisterHandler<PriroTiaItemGiveRequest>();
        _serverHandlerInstalled = false;
    }

    private static void OnServerItemGiveRequest(NetworkConnectionToClient conn, PriroTiaItemGiveRequest msg)
    {
        // Requests from connections without a player object are dropped silently.
        if (conn?.identity == null)
        {
            return;
        }

        PlayerInventory inv = conn.identity.GetComponent<PlayerInventory>();
        if (inv == null)
        {
            return;
        }

        // Failures are only logged, and only when the helper returned a message; the client is not
        // told.
        if (!GwyfItemSpawnHelper.TrySpawnPriroTiaKindNearServer(inv, msg.Kind, out _, out string err))
        {
            if (!string.IsNullOrEmpty(err))
            {
                PriroTiaMod.Instance.Logger.LogWarning($"PriroTia: item request failed ({msg.Kind}): {err}");
            }
        }
        else
        {
            GameStateManager.LogPriroTia($"Item (network): spawned kind {msg.Kind} near conn {conn.connectionId}.");
        }
    }

    /// <summary>Sends one item request from a connected client to the server.</summary>
    internal static bool ClientSendItemRequest(PriroTiaSpawnItemKind kind)
    {
        InstallSerialization();
        // A true result means only that the message was sent; the spawn result is never reported
        // back.
        if (!Mirror.NetworkClient.isConnected)
        {
            return false;
        }

        NetworkConnection c = Mirror.NetworkClient.connection;
        if (c == null)
        {
            return false;
        }

        Mirror.NetworkClient.Send(new PriroTiaItemGiveRequest { Kind = kind });
        return true;
    }
}
