/*
 * Keeps the last awakened instance in a static field, through which other code switches the effect
 * object on.
 */
using UnityEngine;

//The lightning over the main menu
public class Lightning : MonoBehaviour
{
	private static Lightning instance;
	
	public GameObject effect;
	
	public static Lightning Instance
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
