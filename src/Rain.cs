using UnityEngine;

//The rain over the main menu
public class Rain : MonoBehaviour
{
	private static Rain instance;
	
	public GameObject effect;
	
	public static Rain Instance
	{
		get
		{
			return instance;
		}
	}
	
	void Awake()
	{
		instance = this;
	}
	
	public void Enable()
	{
		effect.SetActiveRecursively(true);
	}
}
