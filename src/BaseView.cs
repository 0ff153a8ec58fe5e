using UnityEngine;

//A base: in its owner's colour until it is captured
public class BaseView : MonoBehaviour
{
	void SetGreen()
	{
		renderer.material.color = Color.green;
	}
	
	void SetRed()
	{
		renderer.material.color = Color.red;
	}
	
	void Capture()
	{
		animation.Play("Capture");
		StartCoroutine(BallView.Move(transform, transform.position, 1, BallsGameView.Instance.AnimationDone));
	}
}
