/*
 * Shows one MonsterBallUnit as a ball. UpdateView turns the unit's size, mode and sickness into
 * scale and child visibility. The Animate methods play a clip while a coroutine moves the ball
 * along given points, or holds it in place. When the movement ends, Done reports to
 * BallsGameView.AnimationDone unless SendCallback was cleared. SetBallsView and InitBall must come
 * first, because UpdateView, LookAtEnemy and the animations read both.
 */
using System;
using System.Collections;
using UnityEngine;
using MonsterBallModel;

//A ball on screen: its size, mode and sickness, and the animations of the events it takes part in
public class BallView : MonoBehaviour
{
	public GameObject bazooka;
	public GameObject sickness;
	
	//when false, the next animation that ends an event does not report back to the view
	public bool SendCallback = true;
	
	private BallsGameView view;
	private MonsterBallUnit unit;
	
	public MonsterBallUnit Unit
	{
		get
		{
			return unit;
		}
	}
	
	public void SetBallsView(BallsGameView view)
	{
		this.view = view;
	}
	
	public void InitBall(MonsterBallUnit unit)
	{
		this.unit = unit;
	}
	
	public void UpdateMode()
	{
		AddBazooka(unit.Mode == MonsterBallUnitMode.Bazooka);
	}
	
	public void UpdateView()
	{
		// A dead unit's object is handed to BallsGameView.BallKilled, and nothing else is updated.
		if (unit.IsDead())
		{
			view.BallKilled(gameObject);
			return;
		}
		SetScale(unit.Size);
		UpdateMode();
		sickness.SetActiveRecursively(unit.Sick);
	}
	
	void SetScale(int size)
	{
		// Size 0 gives scale 0.5, and each size step adds 0.25: size 2 gives 1.0 and size 4 gives
		// 1.5.
		transform.localScale = Vector3.one * (0.5f + 0.25f * size);
	}
	
	void SetInitialDirection()
	{
		LookAtEnemy();
	}
	
	public void LookAtEnemy()
	{
		GameObject enemy = view.GetNearestEnemyObject(unit);
		if (enemy != null)
		{
			transform.LookAt(enemy.transform.position);
		}
	}
	
	void SetNormalMode()
	{
		AddBazooka(false);
	}
	
	void AddBazooka(bool carries)
	{
		bazooka.SetActiveRecursively(carries);
	}
	
	void SetSickState()
	{
		sickness.SetActiveRecursively(true);
	}
	
	public void PlayIdleAnimation()
	{
		animation.Play("Idle");
	}
	
	public void StopIdleAnimation()
	{
		animation.Stop();
	}
	
	public void AnimateMove(MoveOKEvent e)
	{
		// Tile ids become world positions so the ball walks from tile to tile, 0.25 s each.
		ArrayList path = new ArrayList();
		foreach (int id in e.MovePoints)
		{
			path.Add(view.grid.GetTile(id).GetObjectPosition());
		}
		Animate("AnimateMove", path, 0.25f);
	}
	
	public void AnimateAttackOK(GameObject defender, AttackEvent e)
	{
		Animate("AnimateAttackOK", defender.transform.position, 0.5f);
	}
	
	public void AnimateAttackFail(GameObject defender, AttackEvent e)
	{
		Animate("AnimateAttackFail", defender.transform.position, 0.5f);
	}
	
	public void AnimateAttackDraw(GameObject defender, AttackEvent e)
	{
		Animate("AnimateAttackDraw", defender.transform.position, 0.5f);
	}
	
	public void AnimateMerge(GameObject defender, AttackEvent e)
	{
		Animate("AnimateMerge", defender.transform.position, 0.5f);
	}
	
	public void AnimateBazookaShoot(GameObject defender)
	{
		// The ball turns toward the defender but moves to its own position, so it stays put for
		// the length of the shot.
		transform.LookAt(defender.transform.position);
		Animate("AnimateBazookaShoot", transform.position, 0.5f);
	}
	
	public void AnimateRupture()
	{
		Animate("AnimateRupture", transform.position, 0.5f);
	}
	
	public void AnimateCatapult(CatapultEvent e)
	{
		Animate("AnimateCatapult", view.GetBallObject(e.TargetUnit).transform.position, 1);
	}
	
	void AnimateScaleDown(int size)
	{
		SetScale(size);
		Animate("AnimateScaleDown", transform.position, 0.3f);
	}
	
	void AnimateSwallow()
	{
		Animate("AnimateSwallow", transform.position, 0.5f);
	}
	
	void Animate(string clip, Vector3 target, float time)
	{
		Animate(clip, new ArrayList { target }, time);
	}
	
	void Animate(string clip, ArrayList path, float stepTime)
	{
		animation.Play(clip);
		StartCoroutine(Move(transform, path, stepTime, Done));
	}
	
	void Done()
	{
		// The flag is reset before reporting, so clearing SendCallback suppresses exactly one
		// report.
		bool report = SendCallback;
		SendCallback = true;
		if (report)
		{
			view.AnimationDone();
		}
	}
	
	public static IEnumerator Move(Transform t, Vector3 target, float time, Action done)
	{
		return Move(t, new ArrayList { target }, time, done);
	}
	
	//moves t through the points, stepTime seconds a point, then calls done
	public static IEnumerator Move(Transform t, ArrayList path, float stepTime, Action done)
	{
		foreach (Vector3 to in path)
		{
			Vector3 from = t.position;
			// Each point is approached from where the ball stands when the step starts. The loop
			// can end with f short of stepTime, so the point is set exactly afterwards. A stepTime
			// of 0 skips the loop and jumps straight there.
			for (float f = 0; f < stepTime; f += Time.deltaTime)
			{
				t.position = Vector3.Lerp(from, to, f / stepTime);
				yield return null;
			}
			t.position = to;
		}
		done();
	}
}
