/*
 * Drives the catapult game end to end. Each test gets a freshly built CatapultScene that has run
 * one frame, then feeds it text commands, advances time with Engine.Frame or Engine.Run, and
 * checks objects, components, Engine.Log entries and saved PlayerPrefs. Shoot chains press, drag
 * and release, and RunUntilLanded steps frames while a Projectile exists. Haptic checks switch
 * HapticFeedback.enabled on first and count log lines matched on their exact text. The last tests
 * check the library helpers the game rests on: enum name lookup, the identifier regex, remapping,
 * mesh containment and deep-link JSON.
 */
using System;
using DallaVo;
using DallaVo.Catapult.Managers;
using DallaVo.Catapult.Views;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>
/// The catapult game through the scene that the example builds, then the rules
/// they rest on.
/// </summary>
public class CatapultTests : SceneTest
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test builds and uses its own
    /// scene.
    /// </summary>
    private readonly CatapultScene scene = new CatapultScene();

    public CatapultTests()
    {
        this.scene.Build();
        Engine.Frame();
    }

    private void Do(string line)
    {
        // The line is split on single spaces, so words must be one space apart. A false return,
        // for an unknown or malformed command, fails the test at once.
        Assert.True(this.scene.Command(line.Split(' ')));
    }

    // Presses at (500, 500), drags to the point and lets go.
    private void Shoot(string to)
    {
        // The tests use "500 200" for a full upward drag of 300 pixels and "500 440" for a 60
        // pixel drag that stays below the firing threshold.
        this.Do("press 500 500");
        this.Do("drag " + to);
        this.Do("release");
    }

    private static int Count(string entry)
    {
        // Entries must match in full. A test that counts only what follows some step clears
        // Engine.Log first, as the castle test does.
        return Engine.Log.FindAll(e => e == entry).Count;
    }

    private EnemyController Spawn(Vector3 position, Vector3 facing)
    {
        // Always the first prefab. LookRotation with world up makes the enemy face along the given
        // direction, so -Vector3.forward turns it towards -z.
        var enemy = UnityEngine.Object.Instantiate(this.scene.enemyPrefabs[0], position, Quaternion.LookRotation(facing, Vector3.up));
        return enemy.GetComponent<EnemyController>();
    }

    private static void RunUntilLanded()
    {
        // Stops as soon as no Projectile remains, or after 200 frames, so a shot that never lands
        // cannot hang the test.
        for (int i = 0; i < 200 && UnityEngine.Object.FindObjectOfType<Projectile>() != null; i++)
        {
            Engine.Frame();
        }
    }

    [Fact]
    public void DragTurnsTheCatapultAwayAndSetsPowerArmAndGuide()
    {
        // A finger this time: the touch begins, then moves.
        this.Do("touch 500 500");
        // The finger moves 150 pixels to the right of where it started.
        this.Do("touch 650 500");

        // Half a joystick to the right: the catapult faces left, the arm is half back and the
        // guide half long.
        var catapult = this.scene.catapult.transform;
        Assert.True(Vector3.Distance(catapult.forward, -Vector3.right) < 1e-3f);
        // A local x angle of 325 is -35 degrees, because eulerAngles wraps angles into 0 to 360.
        Assert.Equal(325f, catapult.GetChild(0).localEulerAngles.x, 1);
        Assert.Equal(25.005, catapult.GetChild(1).localScale.z, 0.001);

        // A new touch far from where the last one moved starts with no velocity.
        this.Do("lift");
        var velocities = new System.Collections.Generic.List<Vector2>();
        // InputManager.OnTouchVelocityUpdate is reached through the type, so it is static. The
        // handler is removed before asserting so it cannot go on recording in later tests.
        InputManager.UpdatedTouchVelocityAction record = velocities.Add;
        InputManager.OnTouchVelocityUpdate += record;
        this.Do("touch 100 100");
        InputManager.OnTouchVelocityUpdate -= record;
        // Exactly one update must arrive. Vector2 equality compares fields exactly, so the
        // velocity must be exactly zero.
        Assert.Equal(Vector2.zero, Assert.Single(velocities));
    }

    [Fact]
    public void StrongReleaseSwingsTheArmBackAndFiresThePowerAlongTheArm()
    {
        HapticFeedback.enabled = true;
        this.Shoot("500 200");
        // A tenth of a second lets the arm swing and let go of the projectile.
        Engine.Run(0.1f);

        var projectile = UnityEngine.Object.FindObjectOfType<Projectile>();
        var body = projectile.GetComponent<Rigidbody>();
        // Once detached from the catapult and no longer kinematic, the projectile is moved by
        // physics.
        Assert.Null(projectile.transform.parent);
        Assert.False(body.isKinematic);
        // 80000 x 0.02 x 0.02 = 32 units/s at 45 degrees: 22.63 forwards, while gravity pulls down.
        Assert.Equal(22.63f, body.velocity.z, 2);
        // The drag was straight up, so there is no sideways speed.
        Assert.Equal(0f, body.velocity.x, 3);
        Assert.Equal(0f, this.scene.catapult.transform.GetChild(0).localEulerAngles.x, 1);
        Assert.Equal(1, Count("haptic: impact Medium"));
    }

    [Fact]
    public void ReleaseBelowThresholdDropsTheProjectile()
    {
        HapticFeedback.enabled = true;
        // 60 pixels: power 20000, short of 25000.
        this.Shoot("500 440");
        // Half a second is enough for the dropped projectile to be gone, and no Medium impact may
        // have been logged.
        Engine.Run(0.5f);

        Assert.Null(UnityEngine.Object.FindObjectOfType<Projectile>());
        Assert.Equal(0, Count("haptic: impact Medium"));
    }

    [Fact]
    public void ImpactKillsAndThrowsEnemiesInRangeAndLeavesParticles()
    {
        // Walking towards the catapult, it meets the shot where it lands, near z = -16.5.
        var near = this.Spawn(new Vector3(3f, 1f, -9f), -Vector3.forward);
        // 30 units to the side, well outside the blast range of a shot landing near x = 3.
        var far = this.Spawn(new Vector3(30f, 1f, -16f), Vector3.right);
        this.Shoot("500 200");
        RunUntilLanded();
        // An extra 0.2 s after landing lets the thrown bodies rise.
        Engine.Run(0.2f);

        Assert.False(near.IsAlive());
        Assert.True(far.IsAlive());
        var head = Array.Find(near.GetComponentsInChildren<Rigidbody>(), r => r.name == "Head");
        // The enemy was spawned at y = 1, so a head above 3 shows the impact threw it upwards.
        Assert.True(head.transform.position.y > 3f);
        Assert.Null(UnityEngine.Object.FindObjectOfType<Projectile>());
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<AutoDestroy>());

        // The particle object carries AutoDestroy and must be gone within two more seconds.
        Engine.Run(2f);
        Assert.Null(UnityEngine.Object.FindObjectOfType<AutoDestroy>());
    }

    [Fact]
    public void EnemiesSpawnWalkAndGoLimpWhiteAndAwayWhenKilled()
    {
        // By 2.9 s exactly one enemy has spawned and walked below z = 19.
        Engine.Run(2.9f);
        var enemy = Assert.Single(UnityEngine.Object.FindObjectsOfType<EnemyController>());
        Assert.True(enemy.transform.position.z < 19f);
        Assert.Equal(0.5f, enemy.GetComponentInChildren<Animator>().GetFloat("Speed_f"));

        enemy.KillEnemy();
        // After 1.1 s the killed enemy is white, its Animator is off and its root Rigidbody has
        // been removed.
        Engine.Run(1.1f);
        Assert.Equal(Color.white.ToString(), enemy.GetComponentInChildren<Renderer>().sharedMaterial.color.ToString());
        Assert.False(enemy.GetComponentInChildren<Animator>().enabled);
        Assert.Null(enemy.GetComponent<Rigidbody>());
        // The prefab's shared material keeps its colour, so the kill changed a per-instance copy
        // and not the asset.
        Assert.NotEqual(Color.white.ToString(), this.scene.enemyPrefabs[0].GetComponentInChildren<Renderer>().sharedMaterial.color.ToString());

        // The enemy still exists 29.9 s after the kill (1.1 + 28.8) and is gone at 30.1 s, so it
        // is removed about 30 s after dying. As with Unity objects, a destroyed one compares equal
        // to null.
        Engine.Run(28.8f);
        Assert.True(enemy != null);
        Engine.Run(0.2f);
        Assert.True(enemy == null);
    }

    [Fact]
    public void EachKillScoresOneShownAndSaved()
    {
        // KillEnemy is called directly, with no shot. Each kill adds one to both the label and the
        // "PlayerScore" pref.
        this.Spawn(new Vector3(0f, 1f, 0f), -Vector3.forward).KillEnemy();
        this.Spawn(new Vector3(5f, 1f, 0f), -Vector3.forward).KillEnemy();

        Assert.Equal("2", this.scene.scoreLabel.text);
        Assert.Equal(2, PlayerPrefs.GetInt("PlayerScore"));
    }

    [Fact]
    public void EnemyScoresOnceHoweverOftenItIsHit()
    {
        var enemy = this.Spawn(new Vector3(0f, 1f, 0f), -Vector3.forward);
        enemy.KillEnemy();
        // A second kill in the same frame and a third after a frame both leave the score at 1.
        enemy.KillEnemy();
        Engine.Frame();
        enemy.KillEnemy();

        Assert.Equal("1", this.scene.scoreLabel.text);
    }

    [Fact]
    public void ScoreSurvivesARestart()
    {
        this.Spawn(new Vector3(0f, 1f, 0f), -Vector3.forward).KillEnemy();

        // After Engine.Reset a new scene is built, and its label must show the score saved before
        // the reset.
        Engine.Reset();
        var again = new CatapultScene();
        again.Build();
        Engine.Frame();

        Assert.Equal("1", again.scoreLabel.text);
    }

    [Fact]
    public void SecondCameraTakesOverAndAimingFollowsIt()
    {
        this.Do("press 500 500");
        this.Do("drag 500 200");
        // The direction is read while the drag is still held, before release.
        var first = this.scene.catapult.transform.forward;
        this.Do("release");
        this.Do("camera 2");
        this.Do("press 500 500");
        this.Do("drag 500 200");
        var second = this.scene.catapult.transform.forward;

        var cameras = UnityEngine.Object.FindObjectsOfType<Camera>();
        // The cameras are taken in the order FindObjectsOfType returns them: index 0 is the first
        // camera, index 1 the one that "camera 2" enabled.
        Assert.False(cameras[0].enabled);
        Assert.True(cameras[1].enabled);
        Assert.True(Vector3.Distance(first, Vector3.forward) < 1e-3f);
        // The second camera is turned 30 degrees to the left; the controller adds its rotation's
        // y component, which turns the catapult about 28 degrees to the left with it.
        Assert.True(second.x < -0.4f && second.x > -0.6f);
    }

    [Fact]
    public void GravityIsFiveTimesStronger()
    {
        // Normal gravity of -9.81 times five gives -49.05.
        Assert.Equal(-49.05f, Physics.gravity.y, 3);

        // The scene loaded again sets the same gravity.
        new GameObject("EnvironmentManager").AddComponent<EnvironmentManager>();
        // If the second EnvironmentManager multiplied the current value, gravity would be -245.25.
        // It must stay at -49.05.
        Assert.Equal(-49.05f, Physics.gravity.y, 3);
    }

    [Fact]
    public void CastleIsFilledWithBricksThatPulseWhenHit()
    {
        var bricks = UnityEngine.Object.FindObjectsOfType<Brick>();
        // The 64 bricks must all lie inside a 4 by 4 by 4 box: x from -12 to -8, y from 0 to 4, z
        // from -30 to -26.
        Assert.Equal(64, bricks.Length);
        foreach (var brick in bricks)
        {
            var p = brick.transform.position;
            Assert.True(p.x > -12f && p.x < -8f && p.y > 0f && p.y < 4f && p.z > -30f && p.z < -26f);
        }
        var cubes = UnityEngine.Object.FindObjectsOfType<DebugCube>();
        // A 9 × 9 × 9 grid gives 729 debug cubes. Exactly 64 of them have a green channel of 1,
        // one for each brick.
        Assert.Equal(9 * 9 * 9, cubes.Length);
        Assert.Equal(64, Array.FindAll(cubes, c => c.GetComponent<MeshRenderer>().sharedMaterial.color.g == 1f).Length);
        Assert.False(this.scene.castleMesh.gameObject.activeSelf);

        // Aimed to the left and a little short of a full drag, the shot lands on the castle.
        HapticFeedback.enabled = true;
        this.Shoot("664 303");
        // Holding a drag also logs Light impacts, so the log is cleared after the shot and only
        // the landing's entries are counted.
        Engine.Log.Clear();
        RunUntilLanded();
        Assert.Equal(1, Count("haptic: impact Light"));

        // The shot frees the bricks, and they fall.
        Engine.Run(2f);
        float height = 0f;
        foreach (var brick in bricks)
        {
            Assert.False(brick.GetComponent<Rigidbody>().isKinematic);
            height += brick.transform.position.y;
        }
        // The bricks start between y = 0 and 4. An average height under 1 after two seconds shows
        // they fell.
        Assert.True(height / bricks.Length < 1f);
    }

    [Fact]
    public void HapticsPulseWhileHeldAndStopOnRelease()
    {
        HapticFeedback.enabled = true;
        this.Do("press 500 500");
        this.Do("drag 500 200");
        // One second of holding gives pulses at 0.8 s and 1.0 s, hence two.
        Engine.Run(1f);
        this.Do("release");
        // Pulses at 0.8 s, then every 0.2 s while dragged; none once released.
        Assert.Equal(2, Count("haptic: impact Light"));
        Engine.Run(5f);
        // Five more seconds after release add none.
        Assert.Equal(2, Count("haptic: impact Light"));
    }

    [Fact]
    public void LibraryAttributesAndHelpers()
    {
        int index;
        Assert.True(new EnumerationStringAttribute(typeof(HapticFeedback.ImpactStyle)).TryGetIndex("Medium", out index));
        // "Medium" is at index 1 in HapticFeedback.ImpactStyle.
        Assert.Equal(1, index);
        var identifier = new IdentifierStringAttribute();
        // The regex rejects "castle_01-b" and accepts "castle 01".
        Assert.DoesNotMatch(identifier.Regex, "castle_01-b");
        Assert.Matches(identifier.Regex, "castle 01");
        // 5 lies halfway through 0 to 10, so it maps halfway through 100 to 200, giving 150.
        Assert.Equal(150f, MathTools.Remap(5f, 0f, 10f, 100f, 200f));
        var mesh = this.scene.castleMesh.mesh;
        // The castle mesh contains the point at y = 3 but not the one at y = 5, with x and z
        // unchanged.
        Assert.True(mesh.IsPointInside(new Vector3(1f, 3f, -1f)));
        Assert.False(mesh.IsPointInside(new Vector3(1f, 5f, -1f)));
        // The snake_case JSON keys fill the properties; the missing passthrough stays null.
        var link = JsonConvert.DeserializeObject<SingularLinkParams>("{\"deeplink\":\"game://castle\",\"is_deferred\":true}");
        Assert.Equal("game://castle", link.Deeplink);
        Assert.Null(link.Passthrough);
        Assert.True(link.IsDeferred);
    }

    [Fact]
    public void EnumerationNamesMatchCaseInsensitivelyOnlyWhenAsked()
    {
        int index;
        // The second constructor argument switches on case-insensitive matching, so "mEDIUM" finds
        // index 1. Without it, "medium" is not found.
        Assert.True(new EnumerationStringAttribute(typeof(HapticFeedback.ImpactStyle), true).TryGetIndex("mEDIUM", out index));
        Assert.Equal(1, index);
        Assert.False(new EnumerationStringAttribute(typeof(HapticFeedback.ImpactStyle)).TryGetIndex("medium", out index));
    }
}
