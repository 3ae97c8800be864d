/*
 * Drapes a mesh over the ground: whenever the transform has changed, each original vertex is taken
 * to world space and dropped onto the terrain layer by a downward raycast. The hit point is then
 * written back in local space, raised by offset, and vertices that hit nothing keep their original
 * position.
 */
using UnityEngine;

public class LayMeshOnTerrain : MonoBehaviour
{
    public float offset = 0;

    private Vector3[] originalVertices;

    public LayerMask terrainLayer = 0;

    private void Awake()
    {
        originalVertices = GetComponent<MeshFilter>().mesh.vertices;
    }

    private void OnEnable()
    {
        Lay();
    }

    public void Update()
    {
        Lay();
    }

    public void Lay()
    {
        if (!transform.hasChanged)
            return;
        transform.hasChanged = false;
        Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;
        Matrix4x4 worldToLocalMatrix = transform.worldToLocalMatrix;
        if (localToWorldMatrix.isIdentity)
            return;
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        // Starting from the vertices captured in Awake keeps earlier projections from piling up.
        Vector3[] vertices = (Vector3[])originalVertices.Clone();
        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 worldPoint = localToWorldMatrix.MultiplyPoint3x4(vertices[i]);
            RaycastHit hit;
            // The ray starts 5 units above the vertex and is 30 long, so it finds ground up to 25
            // units below the vertex.
            if (Physics.Raycast(worldPoint+Vector3.up*5, Vector3.down, out hit, 30f, terrainLayer))
            {
                vertices[i] = worldToLocalMatrix.MultiplyPoint3x4(hit.point) + new Vector3(0f, offset, 0f);
            }
        }
        mesh.vertices = vertices;
    }
}
