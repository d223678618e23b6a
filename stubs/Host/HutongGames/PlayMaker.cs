/*
 * Stand-in for the PlayMaker library (HutongGames.PlayMaker): an FSM's named int and string
 * variables, and the IntAdd action, whose OnEnter adds `add` to `intVariable`. The global
 * PlayMakerFSM and PlayMakerGUI are in PlayMakerFSM.cs beside this file.
 */
using System.Runtime.CompilerServices;

namespace HutongGames.PlayMaker
{
    public partial class FsmInt
    {
        public string Name { get; set; }
        public int value;
        public int Value { get => value; set => this.value = value; }
    }

    public partial class FsmString
    {
        public string Name { get; set; }
        public string value;
        public string Value { get => value; set => this.value = value; }
    }

    /// <summary>The variables of one FSM; a name that isn't there gives null.</summary>
    public partial class FsmVariables
    {
        public FsmInt[] IntVariables { get; set; } = [];
        public FsmString[] StringVariables { get; set; } = [];

        public FsmInt GetFsmInt(string name) => IntVariables.FirstOrDefault(v => v.Name == name);
        public FsmString GetFsmString(string name) => StringVariables.FirstOrDefault(v => v.Name == name);
    }
}

namespace HutongGames.PlayMaker.Actions
{
    public partial class IntAdd
    {
        public FsmInt intVariable;
        public FsmInt add;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnter() => intVariable.Value += add.Value;
    }
}
