using HutongGames.PlayMaker;
using UnityEngine;

namespace PriroTia;

/// <summary>
/// The room-drafting game's PlayMaker machines by name, the stats logger that the Awake prefix
/// keeps, the draft timer's countdown, and the on-screen notices of the later effects.
/// </summary>
public partial class PriroTiaMod
{
    public static StatsLogger StatsLogger;

    private static float s_draftSecond;

    /// <summary>The live PlayMaker machine of that name; null when there is none.</summary>
    public static PlayMakerFSM getScript(string name)
    {
        foreach (PlayMakerFSM fsm in UnityEngine.Object.FindObjectsOfType<PlayMakerFSM>())
            if (fsm.FsmName == name) return fsm;
        return null;
    }

    /// <summary>The machine's int variable; null when the machine or the variable is missing.</summary>
    public static FsmInt getVariableInt(PlayMakerFSM fsm, string name) => fsm?.FsmVariables.GetFsmInt(name);

    /// <summary>The machine's string variable; null when the machine or the variable is missing.</summary>
    public static FsmString getVariableString(PlayMakerFSM fsm, string name) => fsm?.FsmVariables.GetFsmString(name);

    /// <summary>Logs the variables of the machine of that name, if there is one.</summary>
    public static void dumpScript(string name)
    {
        PlayMakerFSM fsm = getScript(name);
        if (fsm == null) return;
        foreach (FsmInt v in fsm.FsmVariables.IntVariables) LogDebug($"{name}: {v.Name} = {v.Value}");
        foreach (FsmString v in fsm.FsmVariables.StringVariables) LogDebug($"{name}: {v.Name} = {v.Value}");
    }

    /// <summary>
    /// The notice of the later effects: its text may carry {op}, which the label drawing fills with
    /// the label's alpha. The key is not read.
    /// </summary>
    public static void ShowMsg(string viewer, string msg, string key = null) => Harmony.Patches.ShowMsg(viewer, msg);

    /// <summary>Counts the redrafts' timer down by one each second.</summary>
    private static void TickDraftTimer()
    {
        if (Harmony.Patches.drafttimer <= 0)
        {
            s_draftSecond = 0f;
            return;
        }
        s_draftSecond += Time.deltaTime;
        if (s_draftSecond < 1f) return;
        s_draftSecond -= 1f;
        Harmony.Patches.drafttimer--;
    }
}
