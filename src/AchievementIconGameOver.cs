using UnityEngine;

//An achievement's icon on the game over screen, with its level below it
public class AchievementIconGameOver : MonoBehaviour
{
	public MeshFilter levelFilter;
}
