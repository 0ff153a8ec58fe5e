using UnityEngine;

//The parts of a level's icon in the map list
public class LevelIcon : MonoBehaviour
{
	public GameObject icon;
	public GameObject deleteButton;
	public MeshFilter levelType;
	public Mesh annihilationIcon;
	public Mesh captureBaseIcon;
	public TextMesh nameText;
	public TextMesh descriptionText;
	public Rating rating;
}
