using System.Collections;
using UnityEngine;

public enum GUIScreens { None, MainMenu, PlayMenu, MapSelectMenu, GameMenu, ExitMenu, GameOverMenu, TutorialMenu, DemoMenu, DemoPopupMenu, DeleteMapMenu, SearchForOpponentMenu }

public enum GUIState { Play, Transition }

//Moves the GUI camera from screen to screen and tells the screens when they load and unload
public class GUIController : MonoBehaviour
{
	private static GUIController instance;
	
	public Camera GUICamera;
	
	//the object of each screen, indexed by GUIScreens
	public GameObject[] screens;
	
	public GUIScreens CurrentScreen = GUIScreens.None;
	public GUIState State = GUIState.Play;
	
	public static GUIController Instance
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
	
	//a saved game is resumed
	void Start()
	{
		GoToScreen(GameController.HasSave() ? GUIScreens.GameMenu : GUIScreens.MainMenu);
	}
	
	public void GoToScreen(GUIScreens to)
	{
		StartCoroutine(Transition(to));
	}
	
	//unloads the current screen, moves the camera over the new one, fades both and aligns the new one
	IEnumerator Transition(GUIScreens to)
	{
		GUIScreens from = CurrentScreen;
		GameObject old = screens[(int)from];
		GameObject next = screens[(int)to];
		State = GUIState.Transition;
		if (old != null)
		{
			old.SendMessage("BeforeUnload", to, SendMessageOptions.DontRequireReceiver);
			Fade(old, false);
		}
		next.SendMessage("BeforeLoad", from, SendMessageOptions.DontRequireReceiver);
		GUICamera.transform.position = next.transform.position + new Vector3(0, 10, 0);
		Fade(next, true);
		
		yield return new WaitForSeconds(0.3f);
		
		if (old != null)
		{
			old.SendMessage("AfterUnload", to, SendMessageOptions.DontRequireReceiver);
		}
		CurrentScreen = to;
		AlignManager.Instance.Align(to);
		next.SendMessage("AfterLoad", from, SendMessageOptions.DontRequireReceiver);
		State = GUIState.Play;
	}
	
	void Fade(GameObject screen, bool fadeIn)
	{
		FadeMaterials fade = screen.GetComponent(typeof(FadeMaterials)) as FadeMaterials;
		if (fade != null)
		{
			fade.Fade(fadeIn);
		}
	}
	
	public void Quit()
	{
		Application.Quit();
	}
}
