using UnityEngine;

//A catapult: throws a ball at its target
public class CatapultView : MonoBehaviour
{
	public void AnimateCatapult(Vector3 target, GameObject ball)
	{
		animation.Play("Launch");
		StartCoroutine(BallView.Move(ball.transform, target, 1, BallsGameView.Instance.AnimationDone));
	}
}
