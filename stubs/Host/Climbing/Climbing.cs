/*
 * Stand-in for the climbing game's own types (global namespace, and Peak.Afflictions) that the
 * Character/CharacterAfflictions family of effects reads and changes: the characters with their
 * data, references, ghost, body parts, afflictions, movement, items and balloons; the bee swarm,
 * scoutmaster, tornado and its spawner, the vine, shaky rock, scorpion and tumbleweed hazards, the
 * wind-chill zone and storm visuals, the day-night manager and the on-screen notifications. Character and Player are shared with the survival
 * game's stand-ins. Plain state: every change is held so that it can be read back.
 */
using Peak.Afflictions;
using Photon.Pun;
using UnityEngine;

public partial class Character
{
    public static Character localCharacter;
    public static Character observedCharacter;
    public static readonly List<Character> AllCharacters = new();

    public readonly CharacterData data = new();
    public readonly CharacterRefs refs = new();
    public Player player;
    public PlayerGhost Ghost;
    public string characterName;
    /// <summary>The body parts' rigidbodies.</summary>
    public readonly Dictionary<BodypartType, Rigidbody> bodyparts = new();
    /// <summary>Seconds of the last fall (RPCA_Fall).</summary>
    public float fallSeconds;

    public PhotonView photonView => GetComponent<PhotonView>();
    public Vector3 Center => transform.position;
    public Vector3 Head => transform.Find("Head")?.position ?? transform.position;

    public void RPCA_Fall(float seconds) => fallSeconds = seconds;

    private Rigidbody GetBodypartRig(BodypartType part) => bodyparts.GetValueOrDefault(part);

    /// <summary>Brings the character back at the position: no longer dead or passed out.</summary>
    [PunRPC]
    public void RPCA_ReviveAtPosition(Vector3 position, bool applyStatus, int reviverID)
    {
        data.dead = data.fullyPassedOut = data.passedOut = false;
        transform.position = position;
    }
}

public partial class CharacterData
{
    public bool dead, fullyPassedOut, passedOut;
    public bool isClimbing, isRopeClimbing, isVineClimbing;
    public Vector3 lookDirection_Flat = Vector3.forward;
    public Item currentItem;
}

public partial class CharacterRefs
{
    public CharacterAfflictions afflictions;
    public CharacterAnimations animations;
    public CharacterItems items;
}

public partial class PlayerGhost : MonoBehaviour
{
    public Character m_target;
}

public partial class CharacterAnimations : MonoBehaviour
{
    /// <summary>Every emote played, oldest first.</summary>
    public readonly List<string> emotes = new();

    private void PlayEmote(string emoteName) => emotes.Add(emoteName);
}

public enum BodypartType { Hip, Torso, Arm_L, Arm_R }

public partial class CharacterAfflictions : MonoBehaviour
{
    public enum STATUSTYPE { Injury, Hunger, Cold, Poison, Crab, Curse, Drowsy, Weight, Hot }

    public readonly float[] currentStatuses = new float[Enum.GetValues<STATUSTYPE>().Length];
    public readonly float[] statusCaps = Enum.GetValues<STATUSTYPE>().Select(_ => 1f).ToArray();
    public List<Affliction> afflictionList = new();
    /// <summary>The players the afflictions were pushed to, oldest first.</summary>
    public readonly List<Photon.Realtime.Player> pushedTo = new();

    public float GetCurrentStatus(STATUSTYPE statusType) => currentStatuses[(int)statusType];
    public float GetStatusCap(STATUSTYPE statusType) => statusCaps[(int)statusType];

    public bool AddStatus(STATUSTYPE statusType, float amount, bool fromRPC = false, bool playEffects = true)
    {
        currentStatuses[(int)statusType] += amount;
        return true;
    }

    public void ClearAllStatus(bool excludeCurse) => Array.Clear(currentStatuses);

    public void PushAfflictions(Photon.Realtime.Player receiver) => pushedTo.Add(receiver);
}

namespace Peak.Afflictions
{
    public partial class Affliction
    {
        public enum AfflictionType { InfiniteStamina, FasterBoi, Glowing, Exhaustion, Chaos, AdjustStatus, AdjustStatusOverTime, ClearAllStatus }

        public AfflictionType afflictionType;
        public float totalTime;
        public Character character;

        public static Affliction CreateBlankAffliction(AfflictionType afflictionType) => new() { afflictionType = afflictionType };
    }
}

public partial class CharacterMovement : MonoBehaviour
{
    public float movementModifier = 1f, sprintMultiplier = 1f;
    public float jumpImpulse = 1f, jumpGravity = 1f, maxGravity = 1f, gravityCurveSpeed = 1f;
}

/// <summary>A value that may be absent.</summary>
public partial struct Option<T>
{
    public bool IsSome;
    public T Value;
}

public partial class Item : MonoBehaviour { }

public partial class ItemSlot
{
    /// <summary>The prefab of the item in the slot; none when empty.</summary>
    public Item prefab;

    public bool IsEmpty() => prefab == null;
    public string GetPrefabName() => prefab?.name;
}

public partial class Player
{
    public ItemSlot[] itemSlots = [new(), new(), new()];
    public ItemSlot backpackSlot = new();

    /// <summary>The item slots by index, the backpack slot after them.</summary>
    public ItemSlot GetItemSlot(byte slotID) => slotID < itemSlots.Length ? itemSlots[slotID] : slotID == itemSlots.Length ? backpackSlot : null;
}

public partial class CharacterItems : MonoBehaviour
{
    public Option<byte> currentSelectedSlot;

    public PhotonView photonView => GetComponent<PhotonView>();
    private Character character => GetComponent<Character>();

    /// <summary>The held item is destroyed.</summary>
    [PunRPC]
    public void DestroyHeldItemRpc()
    {
        if (character.data.currentItem != null) UnityEngine.Object.Destroy(character.data.currentItem.gameObject);
        character.data.currentItem = null;
    }

    /// <summary>The slot's item lies in the world at the position; the slot is empty.</summary>
    [PunRPC]
    public void DropItemFromSlotRPC(byte slotID, Vector3 spawnPosition)
    {
        ItemSlot slot = character.player.GetItemSlot(slotID);
        if (slot == null || slot.IsEmpty()) return;
        UnityEngine.Object.Instantiate(slot.prefab.gameObject, spawnPosition, Quaternion.identity, null);
        slot.prefab = null;
    }

    private void DropAllItems(bool includeBackpack)
    {
        for (byte i = 0; i < character.player.itemSlots.Length + (includeBackpack ? 1 : 0); i++)
            DropItemFromSlotRPC(i, transform.position);
    }
}

public partial class CharacterBalloons : MonoBehaviour
{
    public List<TiedBalloon> tiedBalloons = new();

    private void TieNewBalloon(int colorIndex)
    {
        TiedBalloon balloon = new GameObject("Balloon").AddComponent<TiedBalloon>();
        balloon.balloons = this;
        balloon.colorIndex = colorIndex;
        tiedBalloons.Add(balloon);
    }
}

public partial class TiedBalloon : MonoBehaviour
{
    public CharacterBalloons balloons;
    public int colorIndex;

    public void Pop()
    {
        balloons.tiedBalloons.Remove(this);
        UnityEngine.Object.Destroy(gameObject);
    }
}

public partial class BeeSwarm : MonoBehaviour
{
    /// <summary>Seconds of anger, 0 while calm.</summary>
    public float angrySeconds;

    private void GetAngry(float seconds) => angrySeconds = seconds;
}

public partial class Scoutmaster : MonoBehaviour
{
    public Character currentTarget;
    public float forcedChaseSeconds;

    private void SetCurrentTarget(Character setCurrentTarget, float forceForTime)
    {
        currentTarget = setCurrentTarget;
        forcedChaseSeconds = forceForTime;
    }
}

public partial class Tornado : MonoBehaviour
{
    /// <summary>The view of the spawner that set the tornado up.</summary>
    public int spawnerViewID;

    [PunRPC]
    public void RPCA_InitTornado(int spawnerViewID) => this.spawnerViewID = spawnerViewID;
}

public partial class TornadoSpawner : MonoBehaviour { }

public partial class VinePlane : MonoBehaviour
{
    public enum VineType { Normal }

    public VineType vineType;
    public bool liveEdit;
    /// <summary>Times the vine was blasted out.</summary>
    public int blasts;

    public void Blast() => blasts++;
}

public partial class ShakyRock : MonoBehaviour
{
    /// <summary>Times the rock was shaken.</summary>
    public int shakes;

    [PunRPC]
    private void ShakeRock() => shakes++;
}

public partial class Scorpion : MonoBehaviour
{
    private enum MobState { Sleeping, Walking }

    public Character forcedTarget;
    public bool sleeping, forceNoMovement;
    public float aggroDistance;
    private MobState _mobState;
    /// <summary>Times the sleeping state was applied.</summary>
    public int sleepingUpdates;

    public void SetForcedTarget(Character target) => forcedTarget = target;

    public void UpdateSleeping() => sleepingUpdates++;
}

public partial class TumbleWeed : MonoBehaviour { }

public static partial class PlayerHandler
{
    public static bool TryGetCharacter(int actorNumber, out Character character)
    {
        character = Character.AllCharacters.FirstOrDefault(c => c.photonView?.Owner?.ActorNumber == actorNumber);
        return character != null;
    }
}

public static partial class GameNotifications
{
    /// <summary>Every notice shown, oldest first.</summary>
    public static readonly List<string> shown = new();

    public static void Show(string message) => shown.Add(message);
}

public partial class WindChillZone : MonoBehaviour
{
    public static WindChillZone instance;

    public Bounds windZoneBounds;
    public bool observedCharacterInsideBounds;
    public bool windActive;
    public float windIntensity, windForce;
    public bool windMovesItems, useIntensityCurve;
    public AnimationCurve windIntensityCurve;
    public Vector2 windTimeRangeOn, windTimeRangeOff;
    public float lightVolumeSampleThreshold_lower, lightVolumeSampleThreshold_margin;
    public CharacterAfflictions.STATUSTYPE statusType;
    public float statusApplicationPerSecond;
    public Vector3 currentWindDirection;
    /// <summary>Seconds until the wind next turns on or off.</summary>
    private float untilSwitch;

    /// <summary>The wind turns on or off, blowing that way, for that long.</summary>
    [PunRPC]
    private void RPCA_ToggleWind(bool set, Vector3 windDir, float length)
    {
        windActive = set;
        currentWindDirection = windDir;
        untilSwitch = length;
    }
}

public partial class StormVisual : MonoBehaviour
{
    public enum StormType { Snow, Rain, Wind }

    public StormType stormType;
    public WindChillZone zone;
}

public partial class StormAudio : MonoBehaviour
{
    public StormVisual stormVisual, rainVisual, windVisual;
}

public partial class CharacterAnimations
{
    public StormAudio stormAudio;
}

public partial class DayNightManager : MonoBehaviour
{
    public static DayNightManager instance;

    public float rainstormWindFactor, snowstormWindFactor;
}

/// <summary>The bug that clings to a character.</summary>
public partial class BugfixOnYou : MonoBehaviour
{
    /// <summary>The view of the character it clings to; 0 while it clings to none.</summary>
    public int attachedViewID;

    [PunRPC]
    public void AttachBug(int targetViewID) => attachedViewID = targetViewID;
}
