using UnityEngine;

//Switches a tile object's animations on and off; Started once its first animation runs
public class AnimationDisabledCombiner : MonoBehaviour
{
	public bool Started;
	
	//the idle clip plays unless another one already does
	void Start()
	{
		if (!animation.isPlaying)
		{
			animation.Play("Idle");
		}
		Started = true;
	}
	
	void EnableAnimations()
	{
		animation.enabled = true;
	}
	
	void DisableAnimations()
	{
		animation.enabled = false;
	}
}
