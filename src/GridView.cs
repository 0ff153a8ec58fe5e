using UnityEngine;
using MonsterBallModel;
using NetworkedCombatEngine;

//Puts a tile object on each special tile of the board; normal tiles, and secret ones, have none
public class GridView : MonoBehaviour
{
	//a prefab a tile type, none for normal tiles
	public GameObject[] tilePrefabs;
	
	private Grid grid;
	
	void SetGrid(Grid grid)
	{
		this.grid = grid;
	}
	
	//an object tagged BallsGameView.DontUpdateTag is kept as it is
	void UpdateTileObjects()
	{
		foreach (MBTileModel tile in Combat.Model.Grid.Tiles)
		{
			GameObject obj = grid.GetTile(tile.Id).GetTileObject();
			TileType type = tile.Secret ? TileType.Normal : tile.Type;
			if (obj == null ? type != TileType.Normal : obj.tag != BallsGameView.DontUpdateTag && obj.name != type.ToString())
			{
				UpdateTileObjectToSpecified(tile, type);
			}
		}
	}
	
	public void UpdateTileObjectToSpecified(MBTileModel tile, TileType type)
	{
		GridTile gt = grid.GetTile(tile.Id);
		Destroy(gt.tileObject);
		gt.tileObject = null;
		if (tilePrefabs[(int)type] != null)
		{
			gt.tileObject = (GameObject)Instantiate(tilePrefabs[(int)type], gt.transform.position, Quaternion.identity);
			gt.tileObject.name = type.ToString();
			gt.tileObject.transform.parent = gt.transform;
			((TileObject)gt.tileObject.GetComponent(typeof(TileObject))).tile = tile;
		}
	}
}
