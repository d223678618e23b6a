/* Stand-in for the beatmap game's note-spawn movement data (global namespace): Init with the
 * parameters that the mod's prefix names, holding what it is given. */
public partial class BeatmapObjectSpawnMovementData
{
    public enum NoteJumpValueType { NJS }

    public float startNoteJumpMovementSpeed;
    public NoteJumpValueType noteJumpValueType;
    public float startBpm;
    public float noteJumpValue;

    public void Init(float startNoteJumpMovementSpeed, NoteJumpValueType noteJumpValueType, float startBpm, float noteJumpValue)
    {
        this.startNoteJumpMovementSpeed = startNoteJumpMovementSpeed;
        this.noteJumpValueType = noteJumpValueType;
        this.startBpm = startBpm;
        this.noteJumpValue = noteJumpValue;
    }
}
