/*
 * Stand-in for the Photon-networked game's types that BepinControl's RPCCommands, HelperUtils and
 * effects use (global namespace): the game and network managers, the player list, avatars with
 * their health, death head and voice chat, grabbable valuables, extraction points with their haul
 * goal, player upgrades, the mission text, the local player controller and the possession chat.
 * Plain state: every change is held so that it can be read back.
 */
using Photon.Pun;
using UnityEngine;

public partial class GameManager : MonoBehaviour
{
    public static GameManager instance;

    public bool multiplayer;
}

public static partial class SemiFunc
{
    public static bool IsMultiplayer() => GameManager.instance.multiplayer;

    public static string PlayerGetName(PlayerAvatar player) => player.playerName;
}

/// <summary>The game's network manager; its Start begins the session's networking.</summary>
public partial class NetworkManager : MonoBehaviour
{
    private void Start() { }
}

public partial class GameDirector : MonoBehaviour
{
    public static GameDirector instance;

    public List<PlayerAvatar> PlayerList = new();
}

public partial class PlayerAvatar : MonoBehaviour
{
    public string playerName;
    public string steamID;
    internal bool isDisabled;
    internal PlayerVoiceChat voiceChat;
    public PlayerDeathHead playerDeathHead;

    public void Revive(bool effect) => isDisabled = false;

    public void Spawn(Vector3 position, Quaternion rotation, bool flag)
    {
        transform.position = position;
        transform.rotation = rotation;
    }
}

public partial class PlayerHealth : MonoBehaviour
{
    public enum EyeOverrideState { None, Cross }

    internal int health = 100;
    internal int maxHealth = 100;
    public EyeOverrideState eyeOverride;

    public void HealOther(int amount, bool effect) => health = Math.Min(health + amount, maxHealth);

    public void HurtOther(int damage, Vector3 position, bool flag, int source) => health = Math.Max(health - damage, 0);

    public void EyeMaterialOverride(EyeOverrideState state, float time, int order) => eyeOverride = state;

    public void EyeMaterialOverrideRPC(EyeOverrideState state, bool active) => eyeOverride = active ? state : EyeOverrideState.None;
}

public partial class PlayerDeathHead : MonoBehaviour { }

public partial class PlayerVoiceChat : MonoBehaviour
{
    public float overridePitch = 1f;
    public float overridePitchTime;

    public void OverridePitch(float pitch, float a, float b, float duration, float c, float d)
    {
        overridePitch = pitch;
        overridePitchTime = duration;
    }
}

public partial class PhysGrabObject : MonoBehaviour
{
    public void Teleport(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
    }
}

public partial class PhysGrabObjectImpactDetector : MonoBehaviour
{
    /// <summary>Heavy breaks taken, with where each was.</summary>
    public readonly List<Vector3> heavyBreaks = new();

    public void BreakHeavy(Vector3 position, bool flag) => heavyBreaks.Add(position);
}

public partial class ExtractionPoint : MonoBehaviour
{
    public enum State { Idle, Active, Success }

    internal State currentState;
    public int haulGoal;

    private void HaulGoalSet(int value) => haulGoal = value;

    public void HaulGoalSetRPC(int value, PhotonMessageInfo info) => haulGoal = value;
}

public partial class PunManager : MonoBehaviour
{
    /// <summary>Upgrade levels by player Steam id and upgrade.</summary>
    public readonly Dictionary<(string steamID, string upgrade), int> upgrades = new();

    private void Upgrade(string steamID, string upgrade, int value) =>
        upgrades[(steamID, upgrade)] = upgrades.GetValueOrDefault((steamID, upgrade)) + value;

    public void UpgradePlayerEnergy(string steamID, int value) => Upgrade(steamID, "energy", value);
    public void UpgradePlayerHealth(string steamID, int value) => Upgrade(steamID, "health", value);
    public void UpgradeMapPlayerCount(string steamID, int value) => Upgrade(steamID, "map", value);
    public void UpgradePlayerExtraJump(string steamID, int value) => Upgrade(steamID, "jump", value);
    public void UpgradePlayerGrabRange(string steamID, int value) => Upgrade(steamID, "grabrange", value);
    public void UpgradePlayerGrabStrength(string steamID, int value) => Upgrade(steamID, "grabstrength", value);
    public void UpgradePlayerSprintSpeed(string steamID, int value) => Upgrade(steamID, "sprint", value);
    public void UpgradePlayerThrowStrength(string steamID, int value) => Upgrade(steamID, "throw", value);
    public void UpgradePlayerTumbleLaunch(string steamID, int value) => Upgrade(steamID, "tumble", value);
}

public partial class MissionUI : MonoBehaviour
{
    /// <summary>Mission texts shown, last one last.</summary>
    public readonly List<string> texts = new();

    public void MissionText(string text, Color colorMain, Color colorFlash, float time) => texts.Add(text);
}

public partial class ChatManager : MonoBehaviour
{
    public enum PossessChatID { Look }

    public static ChatManager instance;

    /// <summary>Possession lines said, last one last.</summary>
    public readonly List<string> possessed = new();

    public void PossessChatScheduleStart(int order) { }
    public void PossessChat(PossessChatID id, string message, float time, Color color) => possessed.Add(message);
    public void PossessChatScheduleEnd() { }
}

public partial class PlayerController : MonoBehaviour
{
    public float EnergyStart = 40f, EnergyCurrent = 40f;
    public bool Crouching;
    /// <summary>Seconds each override was last given for, and the speeds it set.</summary>
    public float antiGravityTime, crouchDisableTime, inputDisableTime, featherTime, timeScaleTime;
    public float speedMultiplier = 1f, lookSpeedMultiplier = 1f, animationSpeedMultiplier = 1f, timeScale = 1f;

    public void AntiGravity(float time) => antiGravityTime = time;
    public void CrouchDisable(float time) => crouchDisableTime = time;
    public void InputDisable(float time) => inputDisableTime = time;
    public void Feather(float time) => featherTime = time;
    public void OverrideSpeed(float multiplier, float time, float rate) => speedMultiplier = multiplier;
    public void OverrideLookSpeed(float multiplier, float rateIn, float rateOut, float time) => lookSpeedMultiplier = multiplier;
    public void OverrideAnimationSpeed(float multiplier, float rateIn, float rateOut, float time) => animationSpeedMultiplier = multiplier;

    public void OverrideTimeScale(float scale, float time)
    {
        timeScale = scale;
        timeScaleTime = time;
    }
}
