// The start: does Unity's part for one scene. It builds the scene's GameObjects with the project's components,
// sets their [SerializeField] fields as Unity's serializer does with the Inspector's values, plays the frames
// at a fixed rate and moves the player as a player would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// Holds one built scene and the handles that Main reads and moves. Building another Scene empties
/// PlayerLoop's object list, so the objects of an earlier scene stop being played.
/// </summary>
public class Scene
{
    public const int FramesPerSecond = 50;
    public const float FrameTime = 1f / FramesPerSecond;
    /// <summary>
    /// The building goes on this layer. The movement's obstaclesLayerMask is 1 &lt;&lt; 8 = 256.
    /// The attack's layerMask is 1 | 256 = 257, which also covers layer 0, where the player box
    /// stays because a new GameObject's layer is 0.
    /// </summary>
    public const int ObstaclesLayer = 8;

    public readonly GameObject helicopter, player;
    public readonly Transform model, turretGun, bulletMuzzle, searchingWaypointsParent;
    public readonly List<GameObject> waypoints = new List<GameObject>(), searchingWaypoints = new List<GameObject>();
    public readonly FlyingMovementController movement;
    public readonly FlyingObjectAnimations animations;
    public readonly FlyingObjectAttack attack;
    public int frames;

    public float time => frames * FrameTime;

    public Scene()
    {
        // This must run before the first GameObject is made, because each GameObject adds itself
        // to PlayerLoop's list in its constructor. It also sets PlayerLoop's clock back to 0.
        PlayerLoop.NewScene();
        helicopter = new GameObject("Helicopter");
        model = Child("Model", helicopter.transform, Vector3.zero);
        // Model, turret gun and muzzle are chained, so the muzzle sits 1.5 ahead of the gun, and
        // both follow the model's tilt and the helicopter's turns.
        turretGun = Child("Turret gun", model, new Vector3(0, -1.5f, 2));
        bulletMuzzle = Child("Bullet muzzle", turretGun, new Vector3(0, 0, 1.5f));
        Transform detectionPoint = Child("Detection point", helicopter.transform, new Vector3(0, 0, 4));
        Transform followObject = Child("Follow object", helicopter.transform, Vector3.zero);
        // Four searching waypoints sit 12 units out on ±x and ±z. They are children of the
        // helicopter, so they travel with it until something reparents them.
        foreach (var position in new[] { new Vector3(12, 0, 0), new Vector3(0, 0, 12), new Vector3(-12, 0, 0), new Vector3(0, 0, -12) })
        {
            searchingWaypoints.Add(Child("Searching waypoint", helicopter.transform, position).gameObject);
        }
        // The patrol points have no parent: they are the corners of an 80 by 80 square at height
        // 20 in world space.
        foreach (var position in new[] { new Vector3(0, 20, 80), new Vector3(80, 20, 80), new Vector3(80, 20, 0), new Vector3(0, 20, 0) })
        {
            waypoints.Add(Child("Waypoint", null, position).gameObject);
        }
        searchingWaypointsParent = new GameObject("Searching waypoints parent").transform;
        Transform ghostObject = new GameObject("Ghost object").transform;
        // A box 20 × 26 × 10 centred at (0, 13, 45) spans x −10..10, y 0..26 and z 40..50. It
        // therefore stands across the straight line between the waypoints (0, 20, 0) and (0, 20,
        // 80) and rises above their height.
        Box("Building", new Vector3(0, 13, 45), new Vector3(20, 26, 10)).layer = ObstaclesLayer;
        player = Box("Player", new Vector3(-150, 1, -150), new Vector3(1, 2, 1));
        player.tag = "Player";
        // The prefab is inactive, so BulletsOut never counts it, and Instantiate copies that
        // inactive state to each pooled clone.
        var bulletPrefab = new GameObject("Bullet") { tag = "Bullet" };
        bulletPrefab.SetActive(false);

        // The order of these calls is the order in which PlayerLoop sends Start and Update to the
        // components each frame.
        movement = helicopter.AddComponent<FlyingMovementController>();
        animations = helicopter.AddComponent<FlyingObjectAnimations>();
        attack = helicopter.AddComponent<FlyingObjectAttack>();
        helicopter.AddComponent<FlyingObjectStatesController>();
        var pool = helicopter.AddComponent<BulletPooling>();
        // The fields are filled before any frame is played, so each Start, which runs in the first
        // Frame, already sees these values.
        Inspector(movement, ("takeOffSpeed", 5f), ("takeOffDistanceLimit", 20f), ("landingSpeed", 5f), ("movementSpeed", 10f), ("rotationSpeed", 2f),
            ("waypointsList", waypoints), ("searchingWaypointsList", searchingWaypoints), ("searchingWaypointsParent", searchingWaypointsParent),
            ("pointToStartDetection", detectionPoint), ("rangeToDetect", 15f), ("obstaclesLayerMask", (LayerMask)(1 << ObstaclesLayer)),
            ("playerTransform", player.transform), ("followObject", followObject), ("minorXValueForShoot", 0.3f),
            ("size", 20f), ("eightMovementSpeed", 0.5f), ("offsetFollow", 0.3f));
        Inspector(animations, ("helicopterTransform", model), ("frontTiltDegrees", 10f), ("backTiltDegrees", 10f), ("sidesTiltDegrees", 10f));
        Inspector(attack, ("listenerRange", 70f), ("attackRange", 40f), ("rangeToSearch", 30f), ("turrenGunTransform", turretGun),
            ("bulletInstantiationTransform", bulletMuzzle), ("heightOffset", 0.5f), ("layerMask", (LayerMask)(1 | 1 << ObstaclesLayer)),
            ("minmumTurretRotation", 0f), ("maximumTurretRotation", 60f), ("numberOfBulletsPerFire", 3f), ("fireRate", 2f), ("bulletRate", 0.2f),
            ("inaccuracyDegree", 2f), ("ghostObject", ghostObject), ("numberOfBulletsPerFireForEight", 5f), ("fireRateForEight", 1f),
            ("bulletRateForEight", 0.1f), ("turretAngles", 30f));
        Inspector(pool, ("bulletPrefab", bulletPrefab), ("poolSize", 20));
    }

    static Transform Child(string name, Transform parent, Vector3 localPosition)
    {
        var transform = new GameObject(name).transform;
        transform.SetParent(parent, false);
        transform.localPosition = localPosition;
        return transform;
    }

    static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        var box = new GameObject(name);
        box.transform.position = position;
        box.AddComponent<BoxCollider>().size = size;
        return box;
    }

    static void Inspector(Component component, params (string field, object value)[] values)
    {
        foreach (var (field, value) in values)
        {
            // GetField looks only at private instance fields declared on the component's own
            // class. A misspelt name makes it return null, and SetValue then throws.
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        }
    }

    /// <summary>
    /// Counts only active objects tagged Bullet, so the inactive prefab and the pooled bullets that
    /// are still waiting are left out.
    /// </summary>
    public int BulletsOut => GameObject.FindGameObjectsWithTag("Bullet").Length;

    // Plays the frames for that many game seconds, calling eachFrame before each one.
    public void Run(float seconds, Action eachFrame = null)
    {
        // Counting resumes from the frames already played. Rounding keeps a float quotient that is
        // a hair off from losing a frame, so Run(117) plays 117 / 0.02 = 5850 frames.
        for (int end = frames + (int)Math.Round(seconds / FrameTime); frames < end; frames++)
        {
            // eachFrame runs before PlayerLoop.Frame, so a player move made in it is already seen
            // by that frame's Update calls.
            eachFrame?.Invoke();
            PlayerLoop.Frame(FrameTime);
        }
    }

    // Walks the player toward a point at a walking speed; true once he stands there.
    public bool Walk(Vector3 to)
    {
        const float speed = 5;
        Vector3 way = new Vector3(to.x, player.transform.position.y, to.z) - player.transform.position;
        // At 5 units per second, one frame moves at most 0.1. When the rest of the way is no
        // longer than that, the player lands exactly on the target.
        player.transform.position += way.magnitude <= speed * FrameTime ? way : way.normalized * speed * FrameTime;
        // The distance is measured before the move, so this is true on the frame of the final
        // step; for example, with 0.05 left the player moves 0.05 and true is returned.
        return way.magnitude <= speed * FrameTime;
    }
}

// Prints a line that comes again and again in a row (some Debug.Log lines come every frame) once, with a count.
class FoldingWriter : TextWriter
{
    readonly TextWriter output;
    string pending;
    int repeats;

    public FoldingWriter(TextWriter output) => this.output = output;

    public override Encoding Encoding => output.Encoding;

    /// <summary>
    /// A line equal to the held one only raises the count. A different line first writes out the
    /// held one and then becomes the held line.
    /// </summary>
    public override void WriteLine(string line)
    {
        if (line != pending)
        {
            Flush();
            pending = line;
        }
        repeats++;
    }

    /// <summary>
    /// Writes the held line, adding (xN) when it came N &gt; 1 times in a row, so three equal lines
    /// give "line (x3)". The last line reaches the output only through this.
    /// </summary>
    public override void Flush()
    {
        if (pending != null)
        {
            output.WriteLine(repeats > 1 ? $"{pending} (x{repeats})" : pending);
        }
        pending = null;
        repeats = 0;
    }
}

public static class Program
{
    public static void Main()
    {
        // Set before the scene is built, so every Console line, Debug.Log included, passes through
        // the folding.
        Console.SetOut(new FoldingWriter(Console.Out));
        var scene = new Scene();
        Transform helicopter = scene.helicopter.transform, player = scene.player.transform, searchingWaypoint = scene.searchingWaypoints[0].transform;
        player.position = new Vector3(0, 1, 170);
        Vector3 spot = Vector3.zero;
        float underSince = 0;
        int phase = 0;
        // The game's own calls at the end: tilt the helicopter's model each way and back.
        var gameCalls = new Dictionary<int, Action> { [112] = scene.animations.StartLeftTilt, [113] = scene.animations.StopTilts,
            [114] = scene.animations.StartRightTilt, [115] = scene.animations.StopTilts };
        scene.Run(117, () =>
        {
            if (scene.frames % Scene.FramesPerSecond == 0)
            {
                Console.WriteLine($"t={scene.time:F0}s helicopter {helicopter.position} heading {helicopter.eulerAngles.y:F0} model tilt {scene.model.eulerAngles.x:F0}/{scene.model.eulerAngles.z:F0} player {player.position} bullets out {scene.BulletsOut}");
                if (gameCalls.TryGetValue(scene.frames / Scene.FramesPerSecond, out Action call))
                {
                    Console.WriteLine("Game: " + call.Method.Name);
                    call();
                }
            }
            // Far away, then walking in until heard, into attack range, under the helicopter (where the search began), then away again.
            bool searching = searchingWaypoint.parent == scene.searchingWaypointsParent;
            Vector3 searchCenter = Vector3.zero;
            scene.searchingWaypoints.ForEach(w => searchCenter += w.transform.position / scene.searchingWaypoints.Count);
            if (phase == 0 && scene.time >= 40)
            {
                phase = 1;
                Console.WriteLine("Player: walks toward the helicopter");
            }
            else if (phase == 1 && scene.Walk(searching ? searchCenter : helicopter.position) && searching)
            {
                phase = 2;
                underSince = scene.time;
                spot = player.position;
                Console.WriteLine("Player: stands under the helicopter");
            }
            else if (phase == 2 && scene.time >= underSince + 8)
            {
                phase = 3;
                Console.WriteLine("Game: StopEverything");
                scene.movement.StopEverything();
                Console.WriteLine($"Searching waypoints: under {searchingWaypoint.parent.gameObject.name}, the first at local {searchingWaypoint.localPosition}");
            }
            else if (phase == 3 && scene.time >= underSince + 12)
            {
                phase = 4;
                Console.WriteLine("Player: walks away");
            }
            else if (phase == 4 && scene.Walk(spot + new Vector3(0, 0, 30)))
            {
                phase = 5;
                Console.WriteLine("Player: stands still");
            }
        });
        // Writes out the line that FoldingWriter is still holding.
        Console.Out.Flush();
    }
}
