/*
 * Stand-in for the egg game's types that the egg effects read and change (global namespace): the
 * world and its getters, the save data, the course's progress manager and points, the egg, its
 * core data, the raw egg, the shell and the narrator. Plain state: every change is held so that it
 * can be read back, and each call that the game would act on is recorded or counted. A full crack
 * leaves the egg in its yolk state; a narrator line ends three seconds of game time after it starts.
 */
using Cinemachine;
using UnityEngine;

public partial class World : MonoBehaviour
{
    public static World instance;

    public EggController egg;
    public RawEggController rawEgg;
    public EggCore eggCore;
    public Narrator narrator;
    public ProgressManager progress;
    internal CinemachinePOV pov;

    private void Awake() => instance = this;

    public EggController GetEgg() => egg;
    public RawEggController GetRawEgg() => rawEgg;
    public EggCore GetEggCore() => eggCore;
    public Narrator GetNarrator() => narrator;
    public ProgressManager GetProgress() => progress;

    public void PlayFoulNarrator() => narrator.Play("foul");
    public void PlayEightBallNarrator() => narrator.Play("eightball");
}

public partial class Persistent : MonoBehaviour
{
    public static Persistent instance;

    public SaveData saveData = new();

    private void Awake() => instance = this;
}

public partial class SaveData
{
    public int progress;
}

/// <summary>The course: its main points, and the progress it sets and saves.</summary>
public partial class ProgressManager : MonoBehaviour
{
    internal List<ProgressPoint> mainPoints = new();
    public int biomeSwaps;

    public void SetProgress(int progress, bool flag) => Persistent.instance.saveData.progress = progress;

    public void SwapBiome() => biomeSwaps++;
}

public partial class ProgressPoint
{
    public int progress;
    public float height;
    public List<ProgressPoint> subPoints = new();

    public int GetProgress() => progress;
    public float GetHeight() => height;
    public int GetLastSubIndex() => subPoints.Count - 1;
    public ProgressPoint GetSub(int index) => subPoints[index];
}

public partial class EggController : MonoBehaviour
{
    public EggCoreData coreData = new();
    public EggShell shell;
    public Vector3 highestPoint, lowestPoint;
    internal float eggJumpForce;
    internal float maxAngularVelocity;
    internal float accelerationSpeed;

    /// <summary>The arguments of the last crack calls.</summary>
    public (Vector3 from, Vector3 to, bool flag)? fullCrack;
    public (Vector3 point, float force)? preCrack;
    public float? semiCrack;
    public int unstuckCount;

    public Vector3 GetPosition() => transform.position;
    public Vector3 GetHighestPoint() => highestPoint;
    public Vector3 GetLowestPoint() => lowestPoint;
    public EggShell GetShell() => shell;

    public void FullCrack(Vector3 from, Vector3 to, bool flag)
    {
        fullCrack = (from, to, flag);
        coreData.yolkState = true;
    }
    public void PreCrack(Vector3 point, float force) => preCrack = (point, force);
    public void SemiCrack(float force) => semiCrack = force;
    public void Unstuck() => unstuckCount++;
}

public partial class EggCoreData
{
    public bool yolkState;
    public float fragility;
    public bool freeze;
    public Rigidbody rigidbody;

    public Rigidbody GetRigidBody() => rigidbody;
}

/// <summary>The egg's core: its narrator actions play a line and say whether they did.</summary>
public partial class EggCore : MonoBehaviour
{
    public bool TryPlayProgressLossNarratorAction() => World.instance.narrator.Play("progressloss");
    public bool TryPlayHugeProgressLossNarratorAction() => World.instance.narrator.Play("hugeprogressloss");
    public bool TryPlayEggFailNarratorAction() => World.instance.narrator.Play("eggfail");
}

public partial class RawEggController : MonoBehaviour
{
    public float fryProgress;
    internal float startRebuildProgress;

    public void Fry(float step) => fryProgress += step;
    public void ResetFry() => fryProgress = 0f;
}

public partial class EggShell : MonoBehaviour
{
}

public partial class Narrator : MonoBehaviour
{
    public bool narratorEnabled;
    public bool active;

    /// <summary>The line playing, null when none, and the game time at which it ends (three seconds on).</summary>
    public string line;
    public float lineEnds;

    public void EnableNarrator(bool value) => narratorEnabled = value;
    public void SetActive(bool value) => active = value;
    public bool IsPlaying() => line != null;

    public bool Play(string name)
    {
        line = name;
        lineEnds = Time.time + 3f;
        return true;
    }

    private void Update()
    {
        if (Time.time >= lineEnds) line = null;
    }
}
