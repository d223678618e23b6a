/* Stand-in for the engine's two-component vector. */
namespace UnityEngine;

public partial struct Vector2(float x, float y)
{
    public float x = x, y = y;
}
