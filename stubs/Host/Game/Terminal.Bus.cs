/*
 * Stand-in for the in-game terminal's console commands: InitTerminal runs when the terminal starts,
 * each ConsoleCommand registers itself by name, and a typed line whose first word names one runs
 * its action with the line's words and the terminal as context.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Terminal
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public partial class ConsoleEventArgs(string[] args, Terminal context)
    {
        public string[] Args = args;
        public Terminal Context = context;

        public int Length => Args.Length;
        public string this[int i] => Args[i];
    }

    public partial class ConsoleCommand
    {
        public string Command, Description;
        public ConsoleEvent action;

        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false)
        {
            Command = command;
            Description = description;
            this.action = action;
            lock (commands) commands[command] = this;
        }
    }

    public static readonly Dictionary<string, ConsoleCommand> commands = new();

    private void Start() => InitTerminal();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void InitTerminal() { }

    public void AddString(string text) => AddLine(text, Color.white);

    /// <summary>The registered command that the line names runs.</summary>
    private void RunCommand(string command, string[] parameters)
    {
        ConsoleCommand found;
        lock (commands) commands.TryGetValue(command, out found);
        found?.action(new ConsoleEventArgs(new[] { command }.Concat(parameters).ToArray(), this));
    }
}
