/* Stand-in for the first-person controller of Unity's standard assets as the game extends it: the active controller, whether it may move, and its walk and run speeds. */
namespace UnityStandardAssets.Characters.FirstPerson;

public partial class FirstPersonController : UnityEngine.MonoBehaviour
{
    public static FirstPersonController Active;

    public bool CanMove = true;
    public float m_WalkSpeed;
    public float m_RunSpeed;
    public float _actualWalkSpeed;
    public float _actualRunSpeed;
}
