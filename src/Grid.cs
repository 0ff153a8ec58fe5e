using System.Collections;
using UnityEngine;
using NetworkedCombatEngine;

//The board on screen: a GridTile a cell of the model's grid, at its hex position
public class Grid : MonoBehaviour
{
	public float spacing = 2;
	
	private GridTile[,] tiles = new GridTile[0, 0];
	private Hashtable stateMaterials = new Hashtable();
	
	public GridTile[,] Tiles
	{
		get
		{
			return tiles;
		}
	}
	
	//rows run down the screen and columns right, odd rows shifted half a tile; a gap gets a tile of Id 0
	public void Init(HexGrid model)
	{
		Clear();
		tiles = new GridTile[model.Rows, model.Columns];
		for (int i = 0; i < model.Rows; i++)
		{
			for (int j = 0; j < model.Columns; j++)
			{
				GameObject obj = new GameObject("Tile" + i + "_" + j);
				obj.transform.parent = transform;
				obj.transform.localPosition = new Vector3(-i * spacing * 0.866f, 0, -(j + i % 2 * 0.5f) * spacing);
				GridTile tile = (GridTile)obj.AddComponent(typeof(GridTile));
				TileModel tm = model.GetTile(i, j);
				tile.Init(this, tm == null ? 0 : tm.Id, i, j);
				tiles[i, j] = tile;
			}
		}
	}
	
	public GridTile GetTile(int id)
	{
		foreach (GridTile tile in tiles)
		{
			if (tile.GetId() == id)
			{
				return tile;
			}
		}
		return null;
	}
	
	//the tile under a point of the board, or null
	public GridTile GetTile(Vector3 point)
	{
		foreach (GridTile tile in tiles)
		{
			Vector3 p = tile.transform.position;
			if (tile.GetId() != 0 && Vector3.Distance(p, new Vector3(point.x, p.y, point.z)) < spacing * 0.55f)
			{
				return tile;
			}
		}
		return null;
	}
	
	public void SetGroupState(string group, string state, ArrayList list)
	{
		foreach (GridTile tile in list)
		{
			tile.SetState(state);
			tile.StateGroupName = group;
		}
	}
	
	public void ClearGroupState(string group)
	{
		foreach (GridTile tile in tiles)
		{
			if (tile.StateGroupName == group)
			{
				tile.SetState("default");
				tile.StateGroupName = null;
			}
		}
	}
	
	public void Clear()
	{
		foreach (GridTile tile in tiles)
		{
			Destroy(tile.gameObject);
		}
		tiles = new GridTile[0, 0];
	}
	
	public Material StateMaterial(string state)
	{
		if (stateMaterials[state] == null)
		{
			stateMaterials[state] = new Material { name = state };
		}
		return (Material)stateMaterials[state];
	}
}
