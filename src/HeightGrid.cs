/*
 * Registers itself as the shared height grid and lays a flat square of two triangles on the
 * surface found by a raycast against the chosen layers.
 */
using UnityEngine;

public class HeightGrid : MonoBehaviour
{
	public LayerMask Layers;
	private int layersMask;

	private void Awake()
	{
		Useful.UseHeightGrid = this;
		layersMask = Layers.value;
	}

	public bool GetTriangles(Vector3 pos, Vector3 dir, float dist, float radius, float yOffset, float yMin, ArrayR<Vector3> vertices, ArrayR<int> indices)
	{
		RaycastHit hit;

		// The ray starts half a unit behind pos along dir, so a surface right at pos is still hit.
		if(Physics.Raycast(pos-dir*0.5f, dir, out hit, dist, layersMask))
		{
			Vector3 normal;

			// A normal with y below 0.1 is replaced by straight up.
			if(hit.normal.y < 0.1f)
				normal = Vector3.up;		// steep surface - use upwards instead
			else
				normal = hit.normal;

			pos = hit.point + normal*yOffset;

			if(pos.y < yMin)
				pos.y = yMin;

			// vec1 and vec2 are perpendicular in the surface plane, each of length radius, so the
			// corners ±vec1 ±vec2 form a square with side 2 × radius.
			Vector3 vec1 = radius*(Vector3.Cross(normal, Vector3.forward).normalized);
			Vector3 vec2 = radius*(Vector3.Cross(vec1, normal).normalized);

			vertices.ClearCount();
			vertices.Add(pos+vec2-vec1);
			vertices.Add(pos-vec2-vec1);
			vertices.Add(pos-vec2+vec1);
			vertices.Add(pos+vec2+vec1);
			indices.ClearCount();
			// Two triangles, 0-2-1 and 0-3-2, cover the four corners.
			indices.Add(0);
			indices.Add(2);
			indices.Add(1);
			indices.Add(0);
			indices.Add(3);
			indices.Add(2);

			return true;
		}

		return false;
	}
}
