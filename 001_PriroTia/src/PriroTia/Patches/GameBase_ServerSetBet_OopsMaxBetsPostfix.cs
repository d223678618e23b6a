/*
 * After the server records a bet, passes the game instance to
 * CasinoOopsMaxBetsGate.AfterServerSetBet.
 */
using HarmonyLib;

namespace PriroTia.Patches;

[HarmonyPatch(typeof(GameBase), "ServerSetBet")]
internal static class GameBase_ServerSetBet_OopsMaxBetsPostfix
{
    private static void Postfix(GameBase __instance)
    {
        CasinoOopsMaxBetsGate.AfterServerSetBet(__instance);
    }
}
