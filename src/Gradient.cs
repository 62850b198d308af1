using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Tints UI vertices from bottomColor at the lowest vertex to topColor at the highest vertex.
/// </summary>
public class Gradient : BaseMeshEffect
{
	[SerializeField]
	private Color32 topColor = Color.white;
	[SerializeField]
	private Color32 bottomColor = Color.black;

	public override void ModifyMesh(VertexHelper vh)
	{
		if (!IsActive())
		{
			return;
		}

		var vertexCount = vh.currentVertCount;
		var vertexList = new List<UIVertex>();
		for (var i=0; i<vertexCount; i++)
		{
			var vertex = new UIVertex();
			vh.PopulateUIVertex(ref vertex, i);
			vertexList.Add(vertex);
		}

		if (vertexCount > 0)
		{
			var bottomY = vertexList[0].position.y;
			var topY = vertexList[0].position.y;
			// Finds the vertical extent of the mesh; vertex 0 seeds both ends.
			for (var i=1; i<vertexCount; i++)
			{
				float y = vertexList[i].position.y;
				if (y > topY)
				{
					topY = y;
				}
				else if (y < bottomY)
				{
					bottomY = y;
				}
			}
	
			var yLen = topY-bottomY;
			for (var i=0; i<vertexCount; i++)
			{
				var vertex = vertexList[i];
				// The blend factor is the vertex's height within the range. With bottomY=-10 and
				// topY=10, a vertex at y=0 gets an even mix of the two colors.
				vertex.color = Color32.Lerp(bottomColor, topColor, (vertex.position.y - bottomY) / yLen);
				vh.SetUIVertex(vertex, i);
			}
		}
    }
}
