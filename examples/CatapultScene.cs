/*
 * Builds the catapult scene in code, then drives it and reads it back. Build creates cameras,
 * managers, ground, a projectile prefab, the catapult's arm hierarchy, two enemy prefabs, the
 * score label and a brick castle. It fills private inspector fields through Program.Set, which
 * finds a field by name and sets it by reflection. Command turns typed words into one frame of
 * mouse or touch input or a camera switch, and Print reports the live objects it finds by type.
 * The public fields are filled only by Build, so Build must run before Command or Print.
 */
using System.Globalization;
using System.IO;
using DallaVo.Catapult.Managers;
using DallaVo.Catapult.Views;
using TMPro;
using UnityEngine;

/// <summary>
/// The catapult scene as its Unity scene would hold it. The catapult stands at (0, 0, -40) facing
/// +z; enemies spawn along z = 20 and walk towards the line z = -13; a full drag's shot lands near
/// z = -16.5; the brick castle stands at (-10, 0, -28). Art is blank placeholders.
/// </summary>
public class CatapultScene : IExampleScene
{
    /// <summary>The parts that commands and tests reach.</summary>
    public CameraManager cameraManager;
    /// <summary>
    /// Like the other public fields here, this is null until Build sets it.
    /// </summary>
    public CatapultController catapult;
    public TextMeshProUGUI scoreLabel;
    public BlockTarget castle;
    public MeshFilter castleMesh;
    public GameObject[] enemyPrefabs;

    /// <summary>Makes the scene's objects, components and inspector values.</summary>
    public void Build()
    {
        // A fixed seed, so that the example's enemies come the same way every time.
        Random.InitState(7);
        // One material shared by the projectile, the castle mesh, the bricks and the debug cube;
        // enemy models copy it instead.
        var blank = new Material(null);

        var cameraOne = Make("Camera One", null, new Vector3(0f, 12f, -52f)).AddComponent<Camera>();
        cameraOne.transform.localEulerAngles = new Vector3(20f, 0f, 0f);
        var cameraTwo = Make("Camera Two", null, new Vector3(22f, 14f, -48f)).AddComponent<Camera>();
        cameraTwo.transform.localEulerAngles = new Vector3(25f, -30f, 0f);
        // Camera two starts disabled, so camera one is the one showing after Build.
        cameraTwo.enabled = false;
        this.cameraManager = Make("CameraManager", null, Vector3.zero).AddComponent<CameraManager>();
        // Program.Set looks the field up by this exact name; a misspelt name makes GetField return
        // null and SetValue throw a NullReferenceException.
        Program.Set(this.cameraManager, "cameraOne", cameraOne);
        Program.Set(this.cameraManager, "cameraTwo", cameraTwo);

        // The 300 matches the 300-pixel drag over which the catapult's power runs.
        Program.Set(Make("InputManager", null, Vector3.zero).AddComponent<InputManager>(), "joystickLength", 300f);
        Make("EnvironmentManager", null, Vector3.zero).AddComponent<EnvironmentManager>();
        // A 10-high box centred at y = -5 has its top at y = 0, the ground level that enemies and
        // bricks rest on; it spans -200..200 in x and z.
        Make("Ground", null, new Vector3(0f, -5f, 0f)).AddComponent<BoxCollider>().size = new Vector3(400f, 10f, 400f);

        // The projectile leaves the arm's tip, 4 above the ground, at 45 degrees upwards.
        var explosion = Engine.Prefab("Explosion");
        // The explosion prefab's AutoDestroy gets a delay of 2.
        Program.Set(explosion.AddComponent<AutoDestroy>(), "delay", 2f);
        var projectilePrefab = Engine.Prefab("Projectile");
        projectilePrefab.layer = 10;
        // Projectiles start kinematic, and Print lists only non-kinematic ones as in flight.
        projectilePrefab.AddComponent<Rigidbody>().isKinematic = true;
        projectilePrefab.AddComponent<SphereCollider>().radius = 0.5f;
        projectilePrefab.AddComponent<MeshRenderer>().sharedMaterial = blank;
        Program.Set(projectilePrefab.AddComponent<Projectile>(), "explosionParticles", explosion);

        // The arm sits 1 above the base and the point 3 above the arm, so the tip is at y = 4;
        // turning the point -45 degrees about x tips its forward axis from +z upwards.
        var catapultObject = Make("Catapult", null, new Vector3(0f, 0f, -40f));
        var arm = Make("Arm", catapultObject.transform, new Vector3(0f, 1f, 0f));
        var point = Make("ProjectilePoint", arm.transform, new Vector3(0f, 3f, 0f));
        point.transform.localEulerAngles = new Vector3(-45f, 0f, 0f);
        // The guide sits just above the ground, 1 ahead of the catapult's base.
        var guide = Make("Guide", catapultObject.transform, new Vector3(0f, 0.1f, 1f));
        this.catapult = catapultObject.AddComponent<CatapultController>();
        Program.Set(this.catapult, "minimumArmExtension", Vector3.zero);
        Program.Set(this.catapult, "maximumArmExtension", new Vector3(-70f, 0f, 0f));
        Program.Set(this.catapult, "yawDegreeLimit", 30f);
        // Power runs 5000..80000 over a 300-pixel drag: past the 25000 threshold from 80 pixels.
        Program.Set(this.catapult, "minimumPower", 5000f);
        // As a straight line, power = 5000 + 75000 × drag / 300, so 80 pixels give 5000 + 20000 =
        // 25000 and the full 300 pixels give 80000.
        Program.Set(this.catapult, "maximumPower", 80000f);
        // These four fields link the prefab and the children built above to the controller.
        Program.Set(this.catapult, "projectilePrefab", projectilePrefab);
        Program.Set(this.catapult, "catapultArm", arm.transform);
        Program.Set(this.catapult, "projectileTransform", point.transform);
        Program.Set(this.catapult, "guide", guide.transform);

        // The Grunt has size 1 and the Brute size 1.5, each with its own colour.
        this.enemyPrefabs = new[]
        {
            Enemy("Grunt", 1f, new Color(0.8f, 0.2f, 0.2f), blank),
            Enemy("Brute", 1.5f, new Color(0.4f, 0.1f, 0.5f), blank)
        };
        var enemyManager = Make("EnemyManager", null, Vector3.zero).AddComponent<EnemyManager>();
        Program.Set(enemyManager, "spawnRate", 1.5f);
        Program.Set(enemyManager, "maxEnemies", 20);
        // The spawn point is at y = 1, the height at which the Grunt's body stands on the ground
        // (see Enemy).
        Program.Set(enemyManager, "spawnArea", Make("SpawnArea", null, new Vector3(0f, 1f, 20f)).transform);
        Program.Set(enemyManager, "enemyPrefabs", this.enemyPrefabs);

        var canvas = Make("Canvas", null, Vector3.zero);
        this.scoreLabel = Make("ScoreText", canvas.transform, Vector3.zero).AddComponent<TextMeshProUGUI>();
        // ScoreText gets the same label through its text field; Print reads scoreLabel.text for
        // the score.
        Program.Set(this.scoreLabel.gameObject.AddComponent<ScoreText>(), "text", this.scoreLabel);

        this.BuildCastle(blank);
    }

    /// <summary>
    /// press X Y, drag X Y and release move the mouse, touch X Y and lift the first finger (a touch
    /// begins, then moves), each for one frame; camera 1|2 switches.
    /// </summary>
    public bool Command(string[] words)
    {
        // Read before the switch from the current input: a touch that has not ended makes the next
        // "touch" a Moved one and lets "lift" act; otherwise "touch" begins a new touch and "lift"
        // is refused.
        bool touching = Input.touchCount > 0 && Input.GetTouch(0).phase != TouchPhase.Ended;
        switch (words[0])
        {
            case "press":
            case "drag":
            case "touch":
                // Too few words return false, which Program.Run reports as an unknown command
                // without running a frame.
                if (words.Length < 3)
                {
                    return false;
                }
                // Parsed with the invariant culture so "12.5" reads the same on every machine; a
                // word that is not a number throws a FormatException out of Command.
                var point = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
                if (words[0] == "touch")
                {
                    Input.SetTouches(new Touch { position = point, phase = touching ? TouchPhase.Moved : TouchPhase.Began });
                }
                else
                {
                    // "press" and "drag" make the same call, setting the mouse to the point with
                    // the button held.
                    Input.SetMouse(point, true);
                }
                break;
            case "release":
                // Release keeps the last mouse position and only lets the button go.
                Input.SetMouse(Input.mousePosition, false);
                break;
            case "lift":
                if (!touching)
                {
                    return false;
                }
                // The touch ends where it last was.
                Input.SetTouches(new Touch { position = Input.GetTouch(0).position, phase = TouchPhase.Ended });
                break;
            case "camera":
                // Only "camera 2" passes true; "camera 1", any other word or no word pass false.
                this.cameraManager.TogglePerspectiveCamera(words.Length > 1 && words[1] == "2");
                break;
            default:
                return false;
        }
        // Every accepted command runs exactly one frame; refused ones return before it.
        Engine.Frame();
        return true;
    }

    /// <summary>Prints the score, the enemies, the projectiles in flight and the castle's bricks.</summary>
    public void Print(TextWriter output)
    {
        output.WriteLine("score: " + this.scoreLabel.text);
        // Alive and dead enemies are both counted, so a dead one is listed for as long as its
        // object is found.
        var enemies = Object.FindObjectsOfType<EnemyController>();
        int alive = System.Array.FindAll(enemies, e => e.IsAlive()).Length;
        output.WriteLine("enemies: " + alive + " alive, " + (enemies.Length - alive) + " dead");
        foreach (var enemy in enemies)
        {
            // The head is picked out by the name "Head" given to it in Enemy.
            var head = System.Array.Find(enemy.GetComponentsInChildren<Rigidbody>(), r => r.name == "Head");
            output.WriteLine(enemy.IsAlive()
                ? "  " + enemy.name + " walking at " + enemy.transform.position
                : "  " + enemy.name + " dead, thrown: head at " + head.transform.position);
        }
        foreach (var projectile in Object.FindObjectsOfType<Projectile>())
        {
            // A kinematic projectile, as the prefab starts, is not counted as in flight.
            if (!projectile.GetComponent<Rigidbody>().isKinematic)
            {
                output.WriteLine("projectile in flight at " + projectile.transform.position);
            }
        }
        var bricks = Object.FindObjectsOfType<Brick>();
        // A brick counts as standing while kinematic, as the prefab makes it, and as loose once it
        // is not.
        var loose = System.Array.FindAll(bricks, b => !b.GetComponent<Rigidbody>().isKinematic);
        // A loose brick counts as on the ground when its collider's bottom is below 0.01, just
        // over the ground's top at y = 0.
        int grounded = System.Array.FindAll(loose, b => b.GetComponent<Collider>().bounds.min.y < 0.01f).Length;
        output.WriteLine("bricks standing: " + (bricks.Length - loose.Length));
        // The loose line appears only once any brick is loose.
        if (loose.Length > 0)
        {
            output.WriteLine("bricks loose: " + loose.Length + ", " + grounded + " on the ground");
        }
    }

    // A closed cube 4 wide and 4 high whose front faces look outwards; BlockTarget fills it with
    // bricks of size 1 and colours a debug cube at every grid point.
    private void BuildCastle(Material blank)
    {
        var castleObject = Make("Castle", null, new Vector3(-10f, 0f, -28f));
        var meshObject = Make("CastleMesh", castleObject.transform, Vector3.zero);
        var mesh = new Mesh();
        mesh.name = "Castle";
        var corners = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            // Each bit of i picks one axis: bit 0 gives x -2 or 2, bit 1 gives y 0 or 4, bit 2
            // gives z -2 or 2; for example i = 5 (binary 101) gives (2, 0, 2) and i = 6 gives (-2,
            // 4, 2).
            corners[i] = new Vector3((i & 1) == 0 ? -2f : 2f, (i & 2) == 0 ? 0f : 4f, (i & 4) == 0 ? -2f : 2f);
        }
        mesh.vertices = corners;
        // Two triangles per face, six faces, 36 indices, in the face order z = -2, z = 2, x = -2,
        // x = 2, y = 0, y = 4.
        mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7 };
        // Bounds come from the eight corners: -2..2 in x and z, 0..4 in y, in the castle's local
        // space.
        mesh.RecalculateBounds();
        this.castleMesh = meshObject.AddComponent<MeshFilter>();
        this.castleMesh.mesh = mesh;
        var meshCollider = meshObject.AddComponent<MeshCollider>();
        // The collider uses the same mesh as the filter.
        meshCollider.sharedMesh = mesh;
        meshObject.AddComponent<MeshRenderer>().sharedMaterial = blank;

        var brick = Engine.Prefab("Brick");
        brick.layer = 11;
        // Bricks start kinematic, so Print counts them as standing until that changes.
        brick.AddComponent<Rigidbody>().isKinematic = true;
        brick.AddComponent<BoxCollider>();
        brick.AddComponent<MeshRenderer>().sharedMaterial = blank;
        brick.AddComponent<Brick>();
        var debugCube = Engine.Prefab("DebugCube");
        var cube = debugCube.AddComponent<DebugCube>();
        var cubeRenderer = debugCube.AddComponent<MeshRenderer>();
        cubeRenderer.sharedMaterial = blank;
        Program.Set(cube, "renderer", cubeRenderer);
        // Green at 0.3 alpha for active cubes, red at 0.1 alpha for inactive ones.
        Program.Set(cube, "activeColour", new Color(0f, 1f, 0f, 0.3f));
        Program.Set(cube, "inactiveColour", new Color(1f, 0f, 0f, 0.1f));

        this.castle = castleObject.AddComponent<BlockTarget>();
        Program.Set(this.castle, "meshToBlockify", this.castleMesh);
        Program.Set(this.castle, "meshCollider", meshCollider);
        Program.Set(this.castle, "brickPrefab", brick);
        Program.Set(this.castle, "debugCubePrefab", debugCube);
        // Debug cubes and bricks each get their own parent under the castle object.
        Program.Set(this.castle, "debugCubeParent", Make("DebugCubes", castleObject.transform, Vector3.zero).transform);
        Program.Set(this.castle, "brickParent", Make("Bricks", castleObject.transform, Vector3.zero).transform);
        Program.Set(this.castle, "blockScale", 1);
    }

    // An enemy 2 x size high, with a head and hip joint that go limp when it dies. Spawned at y = 1,
    // the Grunt (size 1) stands on the ground at y = 0; the ground pushes a bigger one up onto it.
    private static GameObject Enemy(string name, float size, Color colour, Material blank)
    {
        var enemy = Engine.Prefab(name);
        enemy.AddComponent<Rigidbody>().mass = 70f;
        // The Grunt's box is 1 × 2 × 1 and the Brute's 1.5 × 3 × 1.5.
        enemy.AddComponent<BoxCollider>().size = new Vector3(size, 2f * size, size);
        var model = Make("Model", enemy.transform, Vector3.zero);
        model.AddComponent<Animator>();
        // A copy of the blank material, so setting this colour leaves the shared one unchanged.
        var material = new Material(blank);
        material.color = colour;
        model.AddComponent<MeshRenderer>().sharedMaterial = material;
        // With size 1 the head's centre is 0.7 up with radius 0.3, reaching 1.0, the box's top;
        // for the Brute 1.05 + 0.45 = 1.5, again the top.
        var head = Make("Head", enemy.transform, new Vector3(0f, 0.7f * size, 0f));
        head.AddComponent<Rigidbody>().mass = 5f;
        head.AddComponent<SphereCollider>().radius = 0.3f * size;
        // For the Grunt the hips span -0.6..0, the lower part of its box, which spans -1..1
        // locally.
        var hips = Make("Hips", enemy.transform, new Vector3(0f, -0.3f * size, 0f));
        hips.AddComponent<Rigidbody>().mass = 5f;
        hips.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 0.4f) * size;
        enemy.AddComponent<EnemyController>();
        return enemy;
    }

    /// <summary>
    /// With a null parent the object is made at the scene root, where its local position is its
    /// world position.
    /// </summary>
    private static GameObject Make(string name, Transform parent, Vector3 localPosition)
    {
        var made = new GameObject(name);
        // Passing false keeps the local values as given, and the position is set after parenting
        // so that it is relative to the parent.
        made.transform.SetParent(parent, false);
        made.transform.localPosition = localPosition;
        return made;
    }
}
