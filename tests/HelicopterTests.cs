/*
 * Drives the helicopter through take-off, patrol, obstacle climb, stopping, tilts, chase, attacks,
 * search and shooting by running the scene for set seconds. Each test then checks transforms,
 * logged state changes and bullet counts. xUnit builds a new instance for every test, so each one
 * gets a fresh scene and an empty log. Helpers turn directions into compass headings and angles,
 * place the player once take-off is over, and record the order in which points are passed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Each job through the example's scene, with its real components and the engine stand-in's frames.
public class HelicopterTests
{
    readonly Scene scene = new Scene();
    /// <summary>
    /// Console output is captured here, and assertions search the whole text, so a transition
    /// printed at any earlier moment of the test counts.
    /// </summary>
    readonly StringWriter log = new StringWriter();
    Transform Helicopter => scene.helicopter.transform;

    public HelicopterTests() => Console.SetOut(log);

    /// <summary>
    /// The dot product is clamped because rounding can push it just past ±1, where Acos gives NaN;
    /// (1,0,0) and (0,0,1) give dot 0, so 90 degrees.
    /// </summary>
    static float Angle(Vector3 a, Vector3 b) => Mathf.Rad2Deg * (float)Math.Acos(Mathf.Clamp(Vector3.Dot(a.normalized, b.normalized), -1, 1));

    /// <summary>
    /// Atan2(x, z) measures clockwise from +z, like Unity's yaw; adding 360 before the modulo maps
    /// (-1,0,0), which gives -90, to 270, the range eulerAngles.y reports.
    /// </summary>
    static float Heading(Vector3 direction) => (Mathf.Rad2Deg * (float)Math.Atan2(direction.x, direction.z) + 360) % 360;

    // The take-off, then the player placed at that offset from the helicopter.
    void PlacePlayer(Vector3 offset)
    {
        // 4.5 seconds is past the end of take-off, which the take-off test sees finished by 4.4
        // seconds.
        scene.Run(4.5f);
        scene.player.transform.position = Helicopter.position + offset;
    }

    // The indexes of the points that the helicopter comes within reach of, in order, each once in a row.
    List<int> Visits(List<GameObject> points, float seconds, float reach = 10)
    {
        var visits = new List<int>();
        scene.Run(seconds, () =>
        {
            // FindIndex returns the first match, so where reaches overlap the lower index wins.
            int near = points.FindIndex(p => Vector3.Distance(p.transform.position, Helicopter.position) <= reach);
            // A point is added only when it differs from the last entry, so frames near 3, 3, 0,
            // 0, 1 record [3, 0, 1].
            if (near >= 0 && (visits.Count == 0 || visits[^1] != near))
            {
                visits.Add(near);
            }
        });
        return visits;
    }

    [Fact]
    public void TakeOffClimbsWithTheBackTiltThenLevelsAndHandsOverToTheStates()
    {
        scene.waypoints[0].transform.position = new Vector3(80, 20, 0);
        scene.Run(2);
        Assert.Equal(10, Helicopter.position.y, 0.2f);
        // Unity reports angles in [0, 360), so 350 is a tilt of -10 degrees about x.
        Assert.Equal(350, scene.model.eulerAngles.x, 0.01f);
        Assert.DoesNotContain("State", log.ToString());
        scene.Run(2.4f);
        Assert.Equal(20, Helicopter.position.y, 0.2f);
        Assert.Equal(0, scene.model.eulerAngles.x, 0.1f);
        Assert.Contains("State: none -> flight", log.ToString());
    }

    [Fact]
    public void PatrolFliesToEachWaypointInTurnWithTheFrontTiltThenBackToTheFirst()
    {
        // The two runs are recorded separately and joined; the expected 3, 0, 1, 2, 3, 0 starts at
        // waypoint 3 and wraps back to 0.
        List<int> visits = Visits(scene.waypoints, 17);
        Assert.Equal(10, scene.model.eulerAngles.x, 0.01f);
        Assert.Equal(Heading(scene.waypoints[1].transform.position - Helicopter.position), Helicopter.eulerAngles.y, 1f);
        visits.AddRange(Visits(scene.waypoints, 35));
        Assert.Equal(new[] { 3, 0, 1, 2, 3, 0 }, visits);
    }

    [Fact]
    public void ObstacleAvoidanceClimbsOverTheBuildingThenComesBackDown()
    {
        float heightOverBuilding = 0;
        scene.Run(13, () =>
        {
            // Only heights while z lies between 40 and 50 are kept, so the maximum is the height
            // over the building, expected about 6 above the cruise height of 20.
            if (Helicopter.position.z > 40 && Helicopter.position.z < 50)
            {
                heightOverBuilding = Math.Max(heightOverBuilding, Helicopter.position.y);
            }
        });
        Assert.InRange(heightOverBuilding, 26, 26.5f);
        Assert.Equal(20, Helicopter.position.y, 0.2f);
        Assert.True(Helicopter.position.z > 60);
    }

    [Fact]
    public void StopEverythingHaltsTheHelicopterAndPutsTheSearchingWaypointsBack()
    {
        // Local positions are saved before any frame so they can be compared once the waypoints
        // are back under the helicopter.
        Vector3[] localPositions = scene.searchingWaypoints.Select(w => w.transform.localPosition).ToArray();
        scene.Run(6.5f);
        Assert.InRange(Helicopter.position.y, 20.5f, 25);
        scene.movement.StopEverything();
        Vector3 climbing = Helicopter.position;
        scene.Run(2);
        // Formatted strings are compared, so equality holds to the printed precision.
        Assert.Equal(climbing.ToString(), Helicopter.position.ToString());
        // A player 19 straight below is the same placement the search test uses to start a search.
        scene.player.transform.position = Helicopter.position + Vector3.down * 19;
        scene.Run(5);
        Assert.Equal(scene.searchingWaypointsParent, scene.searchingWaypoints[0].transform.parent);
        scene.movement.StopEverything();
        Vector3 stoppedAt = Helicopter.position;
        scene.Run(2);
        // Precision 3 means within 0.0005 of where it stopped.
        Assert.Equal(0, Vector3.Distance(stoppedAt, Helicopter.position), 3);
        Assert.All(scene.searchingWaypoints, w => Assert.Equal(Helicopter, w.transform.parent));
        Assert.Equal(localPositions, scene.searchingWaypoints.Select(w => w.transform.localPosition));
    }

    [Fact]
    public void TiltsReachTheirDegreesAndStopTiltsLevelsTheModel()
    {
        scene.Run(4.5f);
        scene.movement.StopEverything();
        // Each entry pairs a start call with the expected model x and z; 350 again means -10.
        var tilts = new (Action start, float x, float z)[]
        {
            (scene.animations.StartFrontTilt, 10, 0), (scene.animations.StartBackTilt, 350, 0),
            (scene.animations.StartLeftTilt, 0, 10), (scene.animations.StartRightTilt, 0, 350),
        };
        foreach (var (start, x, z) in tilts)
        {
            start();
            scene.Run(0.5f);
            // The expected y comes from the helicopter, since the model's yaw follows it.
            Assert.Equal(new Vector3(x, Helicopter.eulerAngles.y, z).ToString(), scene.model.eulerAngles.ToString());
            scene.animations.StopTilts();
            scene.Run(0.5f);
            Assert.Equal(new Vector3(0, Helicopter.eulerAngles.y, 0).ToString(), scene.model.eulerAngles.ToString());
        }
        // One way, then the other, then back: the short way from the last tilt.
        for (int pair = 0; pair < 4; pair += 2)
        {
            // Entries 0 and 1 are front and back, 2 and 3 left and right, so each pass starts one
            // tilt of a pair and then its opposite.
            tilts[pair].start();
            scene.Run(0.5f);
            tilts[pair + 1].start();
            scene.Run(0.5f);
            scene.animations.StopTilts();
            scene.Run(0.5f);
            Assert.Equal(new Vector3(0, Helicopter.eulerAngles.y, 0).ToString(), scene.model.eulerAngles.ToString());
        }
    }

    [Fact]
    public void ChaseTurnsLevelTowardTheHeardPlayerAndFliesAtHim()
    {
        // The horizontal offset here is 65, against 30 in the attack tests, and it is this
        // placement that leads to chase.
        PlacePlayer(new Vector3(-65, -19, 0));
        float distance = Vector3.Distance(Helicopter.position, scene.player.transform.position);
        scene.Run(2.5f);
        Assert.Contains("flight -> chase", log.ToString());
        Assert.Equal(Heading(scene.player.transform.position - Helicopter.position), Helicopter.eulerAngles.y, 1f);
        Assert.Equal(0, Helicopter.eulerAngles.x, 0.01f);
        Assert.True(Vector3.Distance(Helicopter.position, scene.player.transform.position) < distance - 5);
        Vector3 from = Helicopter.position;
        scene.Run(0.5f);
        // 5 units in half a second is a chase speed of 10 units per second.
        Assert.Equal(5, Vector3.Distance(from, Helicopter.position), 0.1f);
    }

    [Fact]
    public void PlayerHeardBehindTheBuildingIsNotChasedAndThePatrolGoesOn()
    {
        // The player is 60 along +z, past the building; the heading must stay 0 (+z) and the
        // helicopter must keep moving forward.
        PlacePlayer(new Vector3(0, -19, 60));
        float z = Helicopter.position.z;
        scene.Run(1.5f);
        Assert.DoesNotContain("chase", log.ToString());
        Assert.Equal(0, Helicopter.eulerAngles.y, 0.01f);
        Assert.True(Helicopter.position.z > z + 10);
    }

    [Fact]
    public void NormalAttackHoversFacingThePlayerAndFiresBurstsAtHim()
    {
        PlacePlayer(new Vector3(-30, -19, 0));
        scene.Run(1);
        Assert.Contains("flight -> attack", log.ToString());
        Vector3 hover = Helicopter.position, player = scene.player.transform.position;
        // Three bullets after the first second and six after three seconds.
        Assert.Equal(3, scene.BulletsOut);
        scene.Run(2);
        Assert.Equal(6, scene.BulletsOut);
        Assert.Equal(0, Vector3.Distance(hover, Helicopter.position), 3);
        Assert.Equal(Heading(player - Helicopter.position), Helicopter.eulerAngles.y, 1f);
        // Positive local x pitches the turret down toward the player.
        Assert.InRange(scene.turretGun.localEulerAngles.x, 1, 60);
        Assert.All(GameObject.FindGameObjectsWithTag("Bullet"), b => Assert.InRange(Angle(b.transform.forward, player - b.transform.position), 0, 4));
    }

    [Fact]
    public void EightAttackFliesAFigureEightAroundThePlayerAndFiresInItsWindow()
    {
        PlacePlayer(new Vector3(-30, -19, 0));
        scene.Run(1);
        // Moving the player 200 away and then back makes a second attack start; the split count of
        // 3 below means two "flight -> attack" lines.
        scene.player.transform.position += new Vector3(-200, 0, 0);
        scene.Run(1);
        scene.player.transform.position = Helicopter.position + new Vector3(-30, -19, 0);
        scene.Run(6);
        int bullets = scene.BulletsOut;
        Vector3 last = Helicopter.position;
        float y = last.y, size = 20;
        scene.Run(12, () =>
        {
            Vector3 around = Helicopter.position - scene.player.transform.position, step = Helicopter.position - last;
            Assert.Equal(y, Helicopter.position.y, 0.01f);
            // The path relative to the player must fit x² = z²(1 − z²/size²) to within 0.5; with
            // size 20, z = 10 gives x² = 75, so x ≈ 8.66, and z = 0 or ±20 gives x = 0.
            Assert.Equal(around.x * around.x, around.z * around.z * (1 - around.z * around.z / (size * size)), 0.5f);
            // Frames with no movement are skipped, since the angle to a zero step is meaningless.
            Assert.True(step.magnitude == 0 || Angle(Helicopter.forward, step) < 35);
            last = Helicopter.position;
        });
        Assert.Equal(3, log.ToString().Split("flight -> attack").Length);
        Assert.DoesNotContain("search", log.ToString());
        // Exactly ten more bullets are fired during the 12 seconds of the eight.
        Assert.Equal(bullets + 10, scene.BulletsOut);
    }

    [Fact]
    public void SearchFliesAroundTheStillSearchingWaypointsThenPutsThemBack()
    {
        PlacePlayer(Vector3.down * 19);
        scene.Run(0.1f);
        Vector3[] world = scene.searchingWaypoints.Select(w => w.transform.position).ToArray();
        Assert.Contains("flight -> search", log.ToString());
        List<int> visits = Visits(scene.searchingWaypoints, 10);
        // World positions stay unchanged while the helicopter flies the loop, so the waypoints no
        // longer move with it.
        Assert.Equal(world, scene.searchingWaypoints.Select(w => w.transform.position));
        Assert.Equal(new[] { 0, 1, 2, 3, 0 }, visits.Take(5));
        // Moving the player far away ends the search, and the waypoints are put back under the
        // helicopter.
        scene.player.transform.position += new Vector3(-200, 0, 0);
        scene.Run(0.1f);
        Assert.Contains("search -> flight", log.ToString());
        Assert.All(scene.searchingWaypoints, w => Assert.Equal(Helicopter, w.transform.parent));
    }

    [Fact]
    public void EachShotTakesAPooledBulletAtTheMuzzleUntilNoneIsLeft()
    {
        scene.Run(0.1f);
        Vector3 target = scene.player.transform.position;
        scene.attack.Shoot(target);
        GameObject bullet = GameObject.FindGameObjectsWithTag("Bullet").Single();
        // The bullet starts exactly at the muzzle.
        Assert.Equal(scene.bulletMuzzle.position.ToString(), bullet.transform.position.ToString());
        Assert.InRange(Angle(bullet.transform.forward, target - bullet.transform.position), 0, 4);
        // Twenty more calls make 21 shots, yet the count stays at 20, so the last shot finds no
        // bullet left.
        for (int shot = 1; shot < 21; shot++)
        {
            scene.attack.Shoot(target);
        }
        Assert.Equal(20, scene.BulletsOut);
    }
}
