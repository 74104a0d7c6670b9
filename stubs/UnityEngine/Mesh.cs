// Stand-in for Unity's Mesh, MeshFilter and Plane: vertex and triangle arrays with their bounds.
namespace UnityEngine
{
    public class Mesh : Object
    {
        /// <summary>
        /// The array itself is shared here, unlike Unity, whose vertices property returns a copy.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public void RecalculateBounds()
        {
            this.bounds = Bounds.Around(this.vertices);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 a, Vector3 b, Vector3 c)
        {
            this.normal = Vector3.Cross(b - a, c - a).normalized;
            this.distance = -Vector3.Dot(this.normal, a);
        }

        public bool GetSide(Vector3 point)
        {
            return Vector3.Dot(this.normal, point) + this.distance > 0f;
        }
    }
}
