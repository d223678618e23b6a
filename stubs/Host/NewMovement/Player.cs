/*
 * Stand-in for the NewMovement game's own types (global namespace) that the mod's NewMovement
 * family reads and changes: the singleton base set on wake, the player (health and its max-health
 * inputs, jump power, flags, ground, jumps, launches, slides and dashes), the fist's punch (punches
 * and parries), projectiles, enemies (flags and speed), the points balance, HUD messages and money
 * texts. Plain state: every change is held so that it can be read back.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>A behaviour of which one is current: the last one woken.</summary>
public partial class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T Instance { get; set; }

    protected virtual void Awake() => Instance = (T)this;
}

public partial class GroundProperties
{
    public bool canJump = true;
}

public partial class HudFlash
{
    public int flashes;

    public void Flash(float amount) => flashes++;
}

public partial class NewMovement : MonoSingleton<NewMovement>
{
    public int hp = 100;
    public bool dead;
    public float antiHp;
    public int difficulty;
    public int sameCheckpointRestarts;
    public HudFlash hpFlash = new();
    public float jumpPower = 90f;
    public bool modNoJump;
    public bool modNoDashSlide;
    public GroundProperties groundProperties;
    public CameraController cc;
    public int jumps;
    public int slides;
    public int dashes;
    public readonly List<Vector3> launches = new();

    /// <summary>The engine calls it every frame; the player's own movement is not stood in.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }

    public void GetHurt(int damage) => hp -= damage;

    public void GetHealth(int health, bool silent) => hp += health;

    public void Jump() => jumps++;

    public void Launch(Vector3 direction, float multiplier, bool ignoreMass) => launches.Add(direction);

    private void StartSlide() => slides++;

    private void TryDash() => dashes++;
}

public partial class Projectile : MonoBehaviour
{
    public bool friendly;
    public bool parried;
    public bool exploded;

    public void Explode() => exploded = true;
}

public partial class Punch : MonoBehaviour
{
    public int punches;
    public readonly List<Projectile> parries = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PunchStart() => punches++;

    private void ParryProjectile(Projectile projectile)
    {
        projectile.parried = true;
        parries.Add(projectile);
    }
}

public partial class FistControl : MonoSingleton<FistControl>
{
    public Punch currentPunch;
}

public partial class EnemyIdentifier : MonoBehaviour
{
    public bool dead;
    public bool isBoss;
    public bool healthBuff;
    public bool speedBuff;
    public bool blessed;
    public bool exploded;
    public float totalSpeedModifier = 1f;

    public void Explode() => exploded = true;

    public void BuffAll() => healthBuff = true;

    public void Bless() => blessed = true;

    public void Unbless() => blessed = false;
}

public static partial class GameProgressSaver
{
    public static int money;

    public static int GetMoney() => money;

    public static void AddMoney(int amount) => money += amount;
}

public partial class HudMessageReceiver : MonoSingleton<HudMessageReceiver>
{
    public readonly List<string> messages = new();

    public void SendHudMessage(string text, string input, string text2, int delay, bool silent, bool option1, bool option2) =>
        messages.Add(text);
}

/// <summary>Shows the points balance as of its last refresh.</summary>
public partial class MoneyText : MonoBehaviour
{
    public int shown;

    public void UpdateMoney() => shown = GameProgressSaver.GetMoney();
}
