using UnityEngine;

//A fortress: closes over the ball that enters it, and opens when the ball leaves
public class FortressView : MonoBehaviour
{
	public void AnimateActivation()
	{
		animation.Play("Activate");
	}
	
	public void AnimateDeactivation()
	{
		animation.Play("Deactivate");
	}
}
