/*
 * Stand-in for the HeroController game's hero (global namespace): the hero's body, speeds, held
 * and read input, states, conveyor, noclip, quickening, recoil and death. Plain state; the
 * methods the mod patches are kept out of line so that the patches reach them. The world's
 * frame driver (StandIn/World.HeroController.cs) calls them as the game's own loop would.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using GlobalEnums;
using UnityEngine;

public partial class HeroController : MonoBehaviour
{
    public static HeroController instance { get; set; }

    public PlayerData playerData;
    public HeroControllerStates cState = new();

    public Rigidbody2D Body { get; set; }

    public float WALK_SPEED;
    public float RUN_SPEED;
    public float DASH_SPEED;
    public float DEFAULT_GRAVITY;

    /// <summary>What the player holds: a stick or keys (-1..1 each way), run and dash.</summary>
    public float heldHorizontal;
    public float heldVertical;
    public bool heldRun;
    public bool heldDash;

    /// <summary>The input as this frame's input pass has read it.</summary>
    public float move_input;
    public float vertical_input;

    public float conveyorSpeed;
    public bool noClip;
    public bool quickening;
    public bool canCustomRecoil = true;

    /// <summary>Each recoil started, oldest first, with its damage.</summary>
    public readonly List<(CollisionSide side, int damage)> recoils = new();

    /// <summary>Each death started, oldest first.</summary>
    public readonly List<(bool nonLethal, bool frostDeath)> deaths = new();

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void LookForInput() => vertical_input = heldVertical;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void UpdateMoveInput() => move_input = heldHorizontal;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetWalkSpeed() => WALK_SPEED;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetRunSpeed() => RUN_SPEED;

    /// <summary>The body moves at the dash speed the way the hero faces.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dash() => Body.velocity = new Vector2(cState.facingRight ? DASH_SPEED : -DASH_SPEED, 0f);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetGravity() => Body.gravityScale = DEFAULT_GRAVITY;

    public void SetConveyorSpeed(float speed) => conveyorSpeed = speed;

    public void ConveyorReset()
    {
        conveyorSpeed = 0f;
        cState.onConveyor = false;
        cState.inConveyorZone = false;
    }

    public void ToggleNoClip() => noClip = !noClip;

    public void ActivateQuickening() => quickening = true;

    public bool CanCustomRecoil() => canCustomRecoil;

    public void CancelRecoilHorizontal() => cState.recoilingLeft = cState.recoilingRight = false;

    public void CancelDamageRecoil() => cState.recoiling = false;

    /// <summary>Records the recoil and holds its state for one frame.</summary>
    private IEnumerator StartRecoil(CollisionSide side, int damage)
    {
        recoils.Add((side, damage));
        cState.recoiling = true;
        cState.recoilingLeft = side == CollisionSide.right;
        cState.recoilingRight = side == CollisionSide.left;
        yield return null;
        CancelRecoilHorizontal();
        CancelDamageRecoil();
    }

    /// <summary>Records the death and marks the hero dead.</summary>
    private IEnumerator Die(bool nonLethal, bool frostDeath)
    {
        deaths.Add((nonLethal, frostDeath));
        cState.dead = true;
        yield break;
    }
}

public partial class HeroControllerStates
{
    public bool facingRight = true;
    public bool onConveyor;
    public bool inConveyorZone;
    public bool recoiling;
    public bool recoilingLeft;
    public bool recoilingRight;
    public bool dead;
}

namespace GlobalEnums
{
    public enum CollisionSide { top, left, right, bottom, other }
}
