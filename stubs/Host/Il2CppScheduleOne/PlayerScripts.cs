/*
 * Stand-in for the player of the game under Il2CppScheduleOne: the player (host, vehicle, arrest,
 * pursuit, scale, gravity, visibility, statuses), its health, movement, camera and cash.
 */
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Tools;
using Il2CppScheduleOne.Vehicles;
using UnityEngine;

namespace Il2CppScheduleOne.PlayerScripts
{
    public enum EPursuitLevel { None, Low, Medium, High, Lethal }

    public partial class PlayerCrimeData
    {
        public EPursuitLevel CurrentPursuitLevel { get; set; }
    }

    public partial class Player : MonoBehaviour
    {
        /// <summary>The player of this game.</summary>
        public static Player Local { get; set; }

        public bool IsHost { get; set; } = true;
        public string PlayerCode { get; set; }
        public LandVehicle CurrentVehicle { get; set; }
        public PlayerCrimeData CrimeData { get; set; } = new();
        public bool IsArrested { get; set; }
        public float GravityMultiplier { get; private set; } = 1f;
        public bool Visible { get; private set; } = true;
        public bool Disoriented { get; set; }
        public bool Paranoid { get; set; }
        public bool Schizophrenic { get; set; }
        public bool Seizure { get; set; }
        public bool Slippery { get; set; }
        public bool Sneaky { get; set; }

        /// <summary>The names of the statuses applied to the player.</summary>
        public List<string> Statuses { get; } = new();

        public void Arrest_Client() => IsArrested = true;

        public void SetGravityMultiplier(float multiplier) => GravityMultiplier = multiplier;

        public void SetScale(float scale, float lerpTime) => transform.localScale = Vector3.one * scale;

        public void SetVisible(bool visible, bool network) => Visible = visible;
    }

    public partial class PlayerMovement : PlayerSingleton<PlayerMovement>
    {
        private readonly List<string> m_sprintBlockers = new();

        public static bool SprintingRequiresStamina { get; set; } = true;
        public static float JumpMultiplier { get; set; } = 1f;

        public bool ForceSprint { get; set; }
        public bool CanMove { get; set; } = true;
        public bool CanJump { get; set; } = true;
        public FloatStack MoveSpeedMultiplierStack { get; set; } = new();
        public IReadOnlyList<string> SprintBlockers => m_sprintBlockers;

        public void AddSprintBlocker(string label) => m_sprintBlockers.Add(label);

        public void RemoveSprintBlocker(string label) => m_sprintBlockers.Remove(label);
    }

    public partial class PlayerCamera : PlayerSingleton<PlayerCamera>
    {
        private float? m_fovBeforeOverride;

        public Camera Camera;

        /// <summary>Where the player looks: the rotation the camera is given each frame.</summary>
        public Quaternion LookRotation = Quaternion.identity;

        public void LateUpdate()
        {
            if (Camera != null) Camera.transform.rotation = LookRotation;
        }

        public void OverrideFOV(float fov, float lerpTime)
        {
            m_fovBeforeOverride ??= Camera.fieldOfView;
            Camera.fieldOfView = fov;
        }

        public void StopFOVOverride(float lerpTime)
        {
            if (m_fovBeforeOverride != null) Camera.fieldOfView = m_fovBeforeOverride.Value;
            m_fovBeforeOverride = null;
        }
    }

    public partial class CashInstance
    {
        public float Quantity { get; set; }
    }

    public partial class CashSlot
    {
        public CashInstance ItemInstance { get; } = new();
    }

    public partial class PlayerInventory : PlayerSingleton<PlayerInventory>
    {
        public CashSlot cashSlot = new();
    }
}

namespace Il2CppScheduleOne.PlayerScripts.Health
{
    public partial class PlayerHealth : MonoBehaviour
    {
        public bool IsAlive { get; set; } = true;
        public float CurrentHealth { get; set; } = 100f;

        public void SetHealth(float health) => CurrentHealth = health;

        public void TakeDamage(float damage, bool flinch, bool effects) => CurrentHealth -= damage;

        public void SendDie()
        {
            CurrentHealth = 0f;
            IsAlive = false;
        }
    }
}
