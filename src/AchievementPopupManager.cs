/*
 * Queues achievements and shows them one at a time in a single popup. Queue only stores an
 * achievement, and DisplayPopups starts the display coroutine unless one is already running. The
 * coroutine shows each name and level for two seconds, hiding the popup between them, until the
 * queue is empty. Awake publishes the most recently woken instance as Instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AchievementsSystem;

//Shows the achievements earned in a game as popups, one after another
public class AchievementPopupManager : MonoBehaviour
{
	private static AchievementPopupManager instance;
	
	public GameObject popup;
	public TextMesh popupText;
	
	private Queue<Achievement> queue = new Queue<Achievement>();
	private bool displaying;
	
	public static AchievementPopupManager Instance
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
	
	public int PopupsCount
	{
		get
		{
			return queue.Count;
		}
	}
	
	public bool DisplayingOrFading
	{
		get
		{
			return displaying;
		}
	}
	
	public void Queue(Achievement achievement)
	{
		queue.Enqueue(achievement);
	}
	
	public void DisplayPopups()
	{
		// The displaying flag stops a second call from starting a parallel coroutine, and the
		// running loop still picks up achievements queued while it runs.
		if (!displaying)
		{
			StartCoroutine(Display());
		}
	}
	
	IEnumerator Display()
	{
		displaying = true;
		while (queue.Count > 0)
		{
			Achievement achievement = queue.Dequeue();
			popupText.text = achievement.Name + " " + achievement.Level;
			popup.SetActiveRecursively(true);
			yield return new WaitForSeconds(2);
			popup.SetActiveRecursively(false);
		}
		displaying = false;
	}
}
