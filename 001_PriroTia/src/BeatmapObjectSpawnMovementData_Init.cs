/*
 * Runs before BeatmapObjectSpawnMovementData.Init and rewrites its arguments: it multiplies the
 * start jump speed by the configured scale and recomputes the jump value from that scaled speed.
 */
using HarmonyLib;

[HarmonyPatch(typeof(BeatmapObjectSpawnMovementData), nameof(BeatmapObjectSpawnMovementData.Init))]
public class BeatmapObjectSpawnMovementData_Init
{
    public static void Prefix(ref float startNoteJumpMovementSpeed,
                        ref BeatmapObjectSpawnMovementData.NoteJumpValueType noteJumpValueType,
                        float startBpm,
                        ref float noteJumpValue,
                        ref BeatmapObjectSpawnMovementData __instance,
                        ref bool __state)
    {
        // A scale of exactly 1 leaves every argument untouched.
        if (PriroTia.Harmony.Options.njsScale == 1) return;

        noteJumpValueType = BeatmapObjectSpawnMovementData.NoteJumpValueType.NJS;
        startNoteJumpMovementSpeed = startNoteJumpMovementSpeed * PriroTia.Harmony.Options.njsScale;

        float start_note_distance = 24f;

        // Uses the already scaled speed: speed 10 at scale 2 becomes 20, giving 24 / 20 / 2 = 0.6.
        noteJumpValue = start_note_distance / startNoteJumpMovementSpeed / 2;
    }
}
