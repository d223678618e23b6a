/*
 * Stand-in for the PlayMaker library's global components: PlayMakerFSM (a named state machine with
 * its variables; SendEvent keeps each event sent, in order, and runs what the world hung on that
 * event, as the machine's states would) and PlayMakerGUI, whose OnGUI the engine loop calls.
 */
using System.Runtime.CompilerServices;
using HutongGames.PlayMaker;

public partial class PlayMakerFSM : UnityEngine.MonoBehaviour
{
    public string FsmName { get; set; }
    public FsmVariables FsmVariables { get; } = new();

    /// <summary>Every event sent to this machine, oldest first.</summary>
    public List<string> SentEvents { get; } = new();

    /// <summary>What the world's states do on an event.</summary>
    internal readonly Dictionary<string, Action> Transitions = new();

    public void SendEvent(string eventName)
    {
        SentEvents.Add(eventName);
        if (Transitions.TryGetValue(eventName, out Action transition)) transition();
    }
}

public partial class PlayMakerGUI : UnityEngine.MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnGUI() { }
}
