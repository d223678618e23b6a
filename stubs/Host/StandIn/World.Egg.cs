/*
 * Stand-in for a loaded egg game: the egg whole with some fragility, its rigidbody and shell, the
 * raw egg unfried, the narrator idle, the course's points at rising heights (each with two
 * sub-points) with the save at a middle one, and the camera's lens at 60.
 */
using Cinemachine;
using UnityEngine;

namespace StandIn;

public static partial class World
{
    private static void LoadEgg()
    {
        global::World world = new GameObject("World").AddComponent<global::World>();
        new GameObject("Persistent").AddComponent<Persistent>().saveData.progress = 10;

        world.egg = new GameObject("Egg").AddComponent<EggController>();
        world.egg.coreData = new EggCoreData { fragility = 2.5f, rigidbody = world.egg.gameObject.AddComponent<Rigidbody>() };
        world.egg.shell = new GameObject("EggShell").AddComponent<EggShell>();
        world.egg.highestPoint = new Vector3(0, 1, 0);
        world.egg.eggJumpForce = 10f;
        world.egg.maxAngularVelocity = 10f;
        world.egg.accelerationSpeed = 6f;
        world.rawEgg = new GameObject("RawEgg").AddComponent<RawEggController>();
        world.eggCore = world.egg.gameObject.AddComponent<EggCore>();
        world.narrator = new GameObject("Narrator").AddComponent<Narrator>();

        world.progress = new GameObject("Progress").AddComponent<ProgressManager>();
        for (int i = 0; i < 4; i++)
        {
            var point = new ProgressPoint { progress = i * 10, height = i * 100 };
            point.subPoints.Add(new ProgressPoint { progress = i * 10, height = i * 100 });
            point.subPoints.Add(new ProgressPoint { progress = i * 10 + 5, height = i * 100 + 50 });
            world.progress.mainPoints.Add(point);
        }

        var camera = new GameObject("VirtualCamera").AddComponent<CinemachineVirtualCamera>();
        camera.m_Lens.FieldOfView = 60f;
        world.pov = camera.gameObject.AddComponent<CinemachinePOV>();
        world.pov.VirtualCamera = camera;
    }
}
