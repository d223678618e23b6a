/*
 * Stand-in for the HeroController game's enemies and cameras (global namespace): an enemy's
 * health, its hit and death effect components, the initialisable interface, the game's camera
 * holder and the game manager's hero entry.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class HealthManager : MonoBehaviour
{
    public int hp;
    public int initHp;
    public bool isInvincible;

    public bool CheckInvincible() => isInvincible;

    public void HealToMax() => hp = initHp;
}

public partial class EnemyDeathEffects : MonoBehaviour { }

public partial class EnemyHitEffectsRegular : MonoBehaviour { }

public partial class EnemyHitEffectsShade : MonoBehaviour { }

public partial interface IInitialisable
{
    void OnAwake();
    void OnStart();
}

public partial class GameCameras : MonoBehaviour
{
    public static GameCameras instance { get; set; }

    public CameraController cameraController;
    public Camera mainCamera;

    private void Awake() => instance = this;
}
