/*
 * Places one copy of a line prefab at each position of the path given to SetPath. RenderPath first
 * destroys the copies from the previous render, so repeated calls don't pile up.
 */
using System.Collections;
using UnityEngine;

//Draws a path on the board: a piece of line a point
public class PathRenderer
{
	private GameObject linePrefab;
	private ArrayList positions = new ArrayList();
	private ArrayList lines = new ArrayList();
	
	public PathRenderer(GameObject linePrefab)
	{
		this.linePrefab = linePrefab;
	}
	
	public void SetPath(ArrayList positions)
	{
		this.positions = positions;
	}
	
	public void RenderPath()
	{
		Clear();
		foreach (Vector3 p in positions)
		{
			lines.Add(Object.Instantiate(linePrefab, p, Quaternion.identity));
		}
	}
	
	public void Clear()
	{
		foreach (GameObject line in lines)
		{
			Object.Destroy(line);
		}
		lines.Clear();
	}
}
