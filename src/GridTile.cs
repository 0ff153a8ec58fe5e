using UnityEngine;

//A tile of the board on screen: its state material, its tile object and the ball posed on it
public class GridTile : MonoBehaviour
{
	public int IPos;
	public int JPos;
	public string StateGroupName;
	public GameObject tileObject;
	
	private int id;
	private Grid grid;
	private GameObject posed;
	
	public void Init(Grid grid, int id, int i, int j)
	{
		this.grid = grid;
		this.id = id;
		IPos = i;
		JPos = j;
		SetState("default");
	}
	
	public int GetId()
	{
		return id;
	}
	
	public Vector3 GetObjectPosition()
	{
		return transform.position + new Vector3(0, 0.5f, 0);
	}
	
	public void PoseObject(GameObject obj)
	{
		posed = obj;
	}
	
	public GameObject RemoveObject()
	{
		GameObject obj = posed;
		posed = null;
		return obj;
	}
	
	public GameObject GetPosedObject()
	{
		return posed;
	}
	
	public GameObject GetTileObject()
	{
		return tileObject;
	}
	
	public void SetState(string state)
	{
		renderer.material = grid.StateMaterial(state);
	}
	
	public Material GetState()
	{
		return renderer.material;
	}
}
