namespace BepinControl.Server;

/// <summary>
/// /cc — lets a player check and change their PriroTia link.
///
///   /cc          → same as /cc help
///   /cc status   → whether this player has a PriroTia link
///   /cc link     → a code for the CC account to claim
///   /cc unlink   → remove the link
///
/// The subcommand is forwarded to the server, which handles it.
/// </summary>
internal static class CCCommand
{
    private const string Name = "cc";
    private const string Description = "PriroTia: link | unlink | status";

    private static bool _registered;

    /// <summary>
    /// Registered once, and only on a client. A dedicated server has no
    /// terminal, so /cc is not registered there.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void Register()
    {
        if (ServerMode.IsDedicatedServer) return;
        if (_registered) return;

        // Locate the constructor defensively rather than binding to a
        // signature that may differ between game builds.
        var ctor = FindCommandCtor();
        if (ctor == null)
        {
            Mod.mls.LogError("PriroTia: Terminal.ConsoleCommand has no constructor this build recognises; /cc is unavailable.");
            return;
        }
        ctor.Invoke(BuildArgs(ctor));

        // This is set only after the constructor call returns, so a missing constructor or a throw
        // lets a later InitTerminal try again.
        _registered = true;
        Mod.mls.LogInfo("PriroTia: /cc registered");
    }

    private static System.Reflection.ConstructorInfo FindCommandCtor()
    {
        System.Reflection.ConstructorInfo best = null;
        foreach (var c in typeof(Terminal.ConsoleCommand).GetConstructors())
        {
            var ps = c.GetParameters();
            if (ps.Length < 3) continue;
            if (ps[0].ParameterType != typeof(string)) continue;
            if (ps[1].ParameterType != typeof(string)) continue;
            if (ps[2].ParameterType != typeof(Terminal.ConsoleEvent)) continue;
            // Among matching constructors, the one with the fewest parameters wins, so the fewest
            // trailing arguments have to be made up.
            if (best == null || ps.Length < best.GetParameters().Length) best = c;
        }
        return best;
    }

    private static object[] BuildArgs(System.Reflection.ConstructorInfo ctor)
    {
        var ps = ctor.GetParameters();
        var args = new object[ps.Length];
        args[0] = Name;
        args[1] = Description;
        args[2] = (Terminal.ConsoleEvent)Run;
        for (int i = 3; i < ps.Length; i++)
            args[i] = ps[i].HasDefaultValue ? ps[i].DefaultValue : (ps[i].ParameterType.IsValueType ? System.Activator.CreateInstance(ps[i].ParameterType) : null);
        return args;
    }

    private static void Run(Terminal.ConsoleEventArgs args)
    {
        try
        {
            // With no server peer there is nothing to forward to, so nothing is sent.
            if (ZNet.instance?.GetServerPeer() == null)
            {
                Reply(args, "PriroTia: only available on a server running the PriroTia mod.");
                return;
            }

            // args[0] is the command name itself, so a bare "/cc" sends "/cc help". Only the first
            // word after it is forwarded, and any further words are dropped.
            string sub = args.Length > 1 ? args[1] : "help";
            CCNet.SendCommand($"/cc {sub}");
            // The terminal only acknowledges that it was sent.
            Reply(args, $"PriroTia: sent '{sub}' to the server.");
        }
        catch (System.Exception e)
        {
            Mod.mls.LogError($"PriroTia: /cc failed: {e}");
        }
    }

    private static void Reply(Terminal.ConsoleEventArgs args, string message)
    {
        // A failed reply is swallowed so it never turns a sent command into a logged failure.
        try { args.Context?.AddString(message); }
        catch { }
    }

    /// <summary>
    /// Registers /cc when the terminal initialises.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(Terminal), "InitTerminal")]
    private static class RegisterOnInit
    {
        private static void Postfix()
        {
            try { CCCommand.Register(); }
            catch (System.Exception e) { Mod.mls.LogError($"PriroTia: could not register /cc: {e}"); }
        }
    }
}
