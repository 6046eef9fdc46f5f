/*
 * Builds a mesh of small quads laid along a polyline. Awake copies the points of a LineObject on
 * the same object into Positions, clones the parent's child named StartPoint as an icon for each
 * typed point, and creates the mesh, which Start then fills once. Quads are placed every Density
 * units of distance along the path, with GetLength giving the total and GetPosition turning a
 * distance into a point.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class MinimapPathRenderer : MonoBehaviour 
{
	public Vector3[] Positions;
	private Mesh mesh;
	
	public Vector3 IconSize = Vector3.one;
	
	public float Density = 0.1f;
	
	private void Awake () 
	{
		LineObject lineObj = GetComponent<LineObject>();
		
		if(lineObj)
		{
			List<Vector3> posList = new List<Vector3>();
			foreach(LinePoint linePt in lineObj.lines)
			{
				posList.Add(linePt.pt);
				if(LinePoint.LinePointType.None != linePt.type)
				{
					CreateSprite(linePt.pt,linePt.type);
				}
			}
			Positions = posList.ToArray();
		}
		// The mesh is created in Awake, so it already exists when Start calls UpdateMesh.
		mesh = new Mesh();
		GetComponent<MeshFilter>().sharedMesh = mesh;
	}
	
	private void Start () 
	{
		UpdateMesh();
	}
	
	string GetSpriteName(LinePoint.LinePointType type)
	{
		switch(type)
		{
		case LinePoint.LinePointType.BattleStage:
		case LinePoint.LinePointType.Boss:
			return "MiniMapUI_EnemyPointIcon03";
		case LinePoint.LinePointType.Event:
			return "MiniMapUI_EnemyPointIcon04";
		// Point types other than BattleStage, Boss and Event get no sprite name, so CreateSprite
		// adds nothing for them.
		default:
			return null;
		}
	}

	void CreateSprite(Vector3 pos,LinePoint.LinePointType type)
	{
		string spriteName = GetSpriteName(type);
		GameObject StartPoint = UtilFunctions.GetChildObjectByName(gameObject.transform.parent.gameObject, "StartPoint");
		if(spriteName != null && StartPoint)
		{
			GameObject newObj = Instantiate(StartPoint) as GameObject;
			if(newObj)
			{
				newObj.GetComponent<UISprite>().spriteName = spriteName;
				newObj.transform.parent = gameObject.transform;
				newObj.transform.localPosition = pos;
				// Dividing by this object's scale cancels the new parent's scale, so the icon
				// keeps the size of the StartPoint template.
				newObj.transform.localScale = new Vector3(newObj.transform.localScale.x / transform.localScale.x,
				                                          newObj.transform.localScale.y / transform.localScale.y,
				                                          newObj.transform.localScale.z / transform.localScale.z);
			}
		}
	}

	private void UpdateMesh () 
	{
		// Fewer than two points leave the mesh empty.
		if(Positions.Length > 1)
		{
			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			
			float length = GetLength();
			float pos = 0;
			// Samples run from 0 to the total length in Density steps, so Density must be above
			// zero. With length 3 and Density 0.5 there are up to 7 quads, and float rounding may
			// drop the last one.
			while(pos <= length)
			{
				Vector3 p = GetPosition(pos);
				
				vertices.Add(p + new Vector3(-IconSize.x,  IconSize.y,  IconSize.z) );
				vertices.Add(p + new Vector3( IconSize.x,  IconSize.y,  IconSize.z) );
				vertices.Add(p + new Vector3(-IconSize.x, -IconSize.y,  IconSize.z) );
				vertices.Add(p + new Vector3( IconSize.x, -IconSize.y,  IconSize.z) );
		
				uvs.Add(new Vector2(0f, 0f));
				uvs.Add(new Vector2(1f, 0f));
				uvs.Add(new Vector2(0f, 1f));
				uvs.Add(new Vector2(1f, 1f));

				pos += Density;
			}
			// Each quad's corners are top-left, top-right, bottom-left and bottom-right, split
			// into the triangles 0-1-3 and 0-2-3.
			int[] triangles = new int[vertices.Count/4*6];
			for(int v=0; v<vertices.Count/4; v++)
			{
				int idxT = v*6;
				int idx = v*4;
				
				triangles[idxT + 0] = idx;
				triangles[idxT + 1] = idx + 1;
				triangles[idxT + 2] = idx + 3;
				
				triangles[idxT + 3] = idx;
				triangles[idxT + 4] = idx + 2;
				triangles[idxT + 5] = idx + 3;
			}
			
			mesh.vertices = vertices.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.SetTriangles(triangles, 0);
			Debug.Log("[=] Update Meshes " + vertices.Count + ", " + uvs.Count);
			mesh.RecalculateBounds();
		}
	}
	
	
	private float GetLength()
	{
		float length = 0;
		for(int p=1; p<Positions.Length; p++)
		{
			float dist = (Positions[p-1]-Positions[p]).magnitude;
			length += dist;
		}
		return length;
	}
    /// <summary>
    /// Walks the segments and subtracts each length until the remainder fits. For points (0,0,0),
    /// (1,0,0) and (1,2,0), distance 1.5 leaves 0.5 on the second segment and yields (1,0.5,0);
    /// distances past the end return the last point.
    /// </summary>
    private Vector3 GetPosition(float pos)
    {
        if (Positions.Length > 0)
        {
            for (int p = 1; p < Positions.Length; p++)
            {
                float dist = (Positions[p - 1] - Positions[p]).magnitude;
                if (pos - dist <= 0)
                {
                    return Vector3.Lerp(Positions[p - 1], Positions[p], pos / dist);
                }

                pos -= dist;
            }
       
            return Positions[Positions.Length - 1];
        }
        
        return Vector3.zero;
    }

    
}
