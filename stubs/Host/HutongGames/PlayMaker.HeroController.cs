/*
 * Stand-in for the PlayMaker members the HeroController family calls: a machine's states, the
 * active one and a change of state, a machine looked up by name on an object, and bool variables.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public partial class FsmState
    {
        public string Name { get; set; }
    }

    /// <summary>A machine's states and the active one; a name that isn't a state gives null.</summary>
    public partial class Fsm : Il2CppSystem.Object
    {
        public FsmState[] States { get; set; } = [];
        public string ActiveStateName { get; set; }

        public FsmState GetState(string stateName) => States.FirstOrDefault(s => s.Name == stateName);

        public void SetState(string stateName) => ActiveStateName = GetState(stateName)?.Name ?? ActiveStateName;
    }

    public partial class FsmBool
    {
        public string Name { get; set; }
        public bool value;
        public bool Value { get => value; set => this.value = value; }
    }

    public partial class FsmVariables
    {
        public FsmBool[] BoolVariables { get; set; } = [];

        public FsmBool FindFsmBool(string name) => BoolVariables.FirstOrDefault(v => v.Name == name);
    }
}

public partial class PlayMakerFSM
{
    public Fsm Fsm { get; set; } = new();

    /// <summary>The object's machine of that name; null when it has none.</summary>
    public static PlayMakerFSM FindFsmOnGameObject(GameObject go, string fsmName) =>
        go.GetComponents<PlayMakerFSM>().FirstOrDefault(f => f.FsmName == fsmName);
}
