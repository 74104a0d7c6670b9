/*
 * Turns a mesh into a grid of bricks at startup. Blockify samples points on a regular lattice
 * covering the mesh's scaled bounds and asks IsInCollider whether each point lies inside
 * meshCollider. It places a brick at every inside point and leaves a coloured DebugCube at every
 * point. IsInCollider decides by the parity of ray hits, using Cast_Till to count repeated hits
 * along a segment. The created bricks are collected in currentBricks.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BlockTarget : MonoBehaviour
{

    [SerializeField]
    private List<Brick> currentBricks = new List<Brick>();

    [SerializeField]
    MeshFilter meshToBlockify;

    [SerializeField]
    MeshCollider meshCollider;

    [SerializeField]
    GameObject brickPrefab;

    [SerializeField]
    GameObject debugCubePrefab;

    [SerializeField]
    Transform debugCubeParent;
    [SerializeField]
    Transform brickParent;

    [SerializeField]
    int blockScale;

    void Start()
    {
        Blockify();

    }

    void Blockify()
    {     

        Mesh mesh = meshToBlockify.mesh;
        Vector3 scaleOffset = new Vector3(5, 5, 5);
        // Scaled bounds size per axis, padded by 5 units: bounds 10 wide at localScale 1 give 15
        // along x.
        Vector3 scale = new Vector3(mesh.bounds.size.x * meshToBlockify.transform.localScale.x, mesh.bounds.size.y * meshToBlockify.transform.localScale.y, mesh.bounds.size.z * meshToBlockify.transform.localScale.z)  + scaleOffset;
        // Bounds centre is scaled by localScale but not rotated before being added to the
        // transform position.
        Vector3 offset = new Vector3(mesh.bounds.center.x * meshToBlockify.transform.localScale.x, mesh.bounds.center.y * meshToBlockify.transform.localScale.y, mesh.bounds.center.z * meshToBlockify.transform.localScale.z);
        Vector3 worldPosition = meshToBlockify.transform.position + offset;

        // The counters step by blockScale, which must be positive or the loops never finish; with
        // scale.x 15 and blockScale 2, x runs 0, 2, …, 14, giving eight columns.
        for (int x = 0; x < scale.x;)
        {
            for (int y = 0; y < scale.y;)
            {
                for (int z = 0; z < scale.z;)
                {
                    // Subtracting half the padded size centres the lattice on the bounds centre,
                    // so x spans worldPosition.x−7.5 to +6.5 in the example above.
                    Vector3 position = new Vector3(x, y, z) + worldPosition - (scale / 2f);

                    meshToBlockify.transform.InverseTransformPoint(position);

                    GameObject debugCubeObject = Instantiate(debugCubePrefab, position, Quaternion.identity);
                    debugCubeObject.transform.SetParent(debugCubeParent);
                    DebugCube debugCube = debugCubeObject.GetComponent<DebugCube>();


                    // Every sample keeps its debug cube, whose colour shows the result; only
                    // inside samples also get a brick scaled to blockScale.
                    if (IsInCollider(meshCollider, position))
                    {
                        debugCube.SetActiveColour(true);
                        GameObject brickObject = Instantiate(brickPrefab, position, Quaternion.identity);
                        brickObject.transform.localScale = new Vector3(blockScale, blockScale, blockScale);
                        brickObject.transform.SetParent(brickParent);
                        Brick brick = brickObject.GetComponent<Brick>();
                        currentBricks.Add(brick);  
                    } else
                    {
                        debugCube.SetActiveColour(false);
                    }

                    z = z + blockScale;
                }

                y = y + blockScale;
            }

            x = x + blockScale;
        }

        // Hidden only once every sample has been tested and every brick placed.
        meshToBlockify.gameObject.SetActive(false);
    }
 

    public bool IsInCollider(MeshCollider other, Vector3 point)
    {

        // Rays start from a point 5000 units above the world origin, not above the tested point.
        Vector3 from = Vector3.up * 5000f;

        Vector3 dir = (point - from).normalized;
        float end = Vector3.Distance(from, point);
        int count = Cast_Till(from, point, other);

        dir = (from - point).normalized;
        // Hits counted going down to the point and going back up over the same distance are added,
        // and an odd total counts as inside.
        if ((count + Cast_Till(point, point + dir * end, other)) % 2 == 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Counts hits on `other` along from→to. Each time a RaycastAll result belongs to `other`, the
    /// count goes up and the cast restarts 0.001 units beyond that hit, over the remaining
    /// distance. It ends when a cast finds no hit on `other`.
    /// </summary>
    private int Cast_Till(Vector3 from, Vector3 to, MeshCollider other)
    {
        int count = 0;
        Vector3 dir = (to - from).normalized;
        float end = Vector3.Distance(from, to);
        bool done = false;
        while (!done)
        {
            done = true;
            var _hits = Physics.RaycastAll(from, dir, end);
            for (var i = 0; i < _hits.Length; i++)
            {
                if (_hits[i].collider == other)
                {
                    count++;
                    from = _hits[i].point + dir.normalized * 0.001f;
                    end = Vector3.Distance(from, to);
                    done = false;
                    break;
                }
            }
        }
        return count;
    }
}
