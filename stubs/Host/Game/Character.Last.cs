/*
 * Stand-in for the `Last.*` game's event-script character commands where the code names them by
 * the bare name Character, which is the global Character of another game here.
 */
public partial class Character
{
    public static void RemoveCondition(int id, int conditionType, object owner) =>
        Last.Interpreter.Instructions.External.Character.RemoveCondition(id, conditionType, owner);
}
