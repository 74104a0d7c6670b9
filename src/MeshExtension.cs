/*
 * Tests a point in the mesh's local space against every triangle's plane, reporting inside only
 * when it is on no front side.
 */
using UnityEngine;

public static class MeshExtension
{
    public static bool IsPointInside(this Mesh aMesh, Vector3 aLocalPoint)
    {
        var vertices = aMesh.vertices;
        var triangles = aMesh.triangles;
        int triCount = triangles.Length / 3;
        for (int i = 0; i < triCount; i++)
        {
            var v0 = vertices[triangles[i * 3 + 0]];
            var v1 = vertices[triangles[i * 3 + 1]];
            var v2 = vertices[triangles[i * 3 + 2]];
            var plane = new Plane(v0, v1, v2);
            // Front side follows winding order, and one front side rejects, so this matches
            // containment only for convex meshes.
            if (plane.GetSide(aLocalPoint))
                return false;
        }
        return true;
    }
}
