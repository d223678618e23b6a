/*
 * Stand-in for the NewMovement game's camera controller (global CameraController, one type with
 * the other games' members): its camera and default field of view, the shake, and the roll, tilt
 * and offset rotations that its rotation pass turns the view by. Plain state.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class CameraController : MonoSingleton<CameraController>
{
    public Camera cam;
    public float defaultFov = 90f;
    public float cameraShaking;
    public float transitionRotationZ;
    public float transitionRotationZSmooth;
    public float tiltRotationZ;
    public float tiltRotationZSmooth;
    public Quaternion rotationOffset = Quaternion.identity;

    public void StopShake() => cameraShaking = 0f;

    /// <summary>The game turns its view by the rotations here; the stand-in has no view, so they stay as they are.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyRotations() { }
}
