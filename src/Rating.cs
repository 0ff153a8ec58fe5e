using UnityEngine;

//Shows a level's rating as stars
public class Rating : MonoBehaviour
{
	public GameObject[] stars;
	
	public void DisplayRating(int rating)
	{
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].SetActiveRecursively(i < rating);
		}
	}
	
	//shows the rating of the current level
	void Init()
	{
		DisplayRating(LevelManager.Instance.CurrentDescription.Rating);
	}
}
