using UnityEngine;

public class Decal : MonoBehaviour
{
    public int numXCells = 1;
    public int numYCells = 1;
    public int numImages = 1;
    public int imageIndex;
    public Vector3 size = new Vector3(1, 0, 1);

    /// <summary>
    /// Builds a flat quad of size.x by size.z showing cell imageIndex of the sheet, cells counted
    /// row by row from the bottom left.
    /// </summary>
    public void Create()
    {
        float cellWidth = 1.0f / numXCells;
        float cellHeight = 1.0f / numYCells;
        float u = (imageIndex % numXCells) * cellWidth;
        float v = (imageIndex / numXCells) * cellHeight;
        float x = size.x / 2;
        float z = size.z / 2;

        Mesh mesh = new Mesh();
        mesh.vertices = new Vector3[] { new Vector3(-x, 0, -z), new Vector3(-x, 0, z), new Vector3(x, 0, z), new Vector3(x, 0, -z) };
        mesh.uv = new Vector2[] { new Vector2(u, v), new Vector2(u, v + cellHeight), new Vector2(u + cellWidth, v + cellHeight), new Vector2(u + cellWidth, v) };
        mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };

        GetComponent<MeshFilter>().mesh = mesh;
    }
}
