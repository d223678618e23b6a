/* Stand-in for the engine's rigidbody and force modes, as the egg family pushes the egg. */
namespace UnityEngine;

public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

public partial class Rigidbody : Component
{
    /// <summary>The sum of every force added.</summary>
    public Vector3 addedForce;

    public void AddForce(Vector3 force, ForceMode mode) => addedForce += force;
}
