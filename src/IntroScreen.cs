using UnityEngine;

//Manages splash and loading screens during game start
public class IntroScreen : MonoBehaviour {
	
	//fade time
	public float fadeTime;
	
	private float currentTime;
	
	public GameObject splash;
	public GameObject loading;

	//hides 'loading' screen, enables display of the 'splash' screen
	void Start () {
		splash.SetActiveRecursively(true);
		loading.SetActiveRecursively(false);
		// The counter runs down from fadeTime. Below 0 the loading screen shows.
		currentTime = fadeTime;
	}
	
	//fades the splash screen by the end of the period, or upon a click
	void Update () {
		// Clicks are ignored for the first second. A click drops the counter to 0, and the level
		// loads about half a second later.
		if(currentTime < fadeTime - 1 && Input.GetMouseButtonDown(0))
		{
			currentTime = 0;
		}
		currentTime -= Time.deltaTime;
		// Between 0 and -0.5 the loading screen is displayed before LoadLevel is called.
		if(currentTime < -0.5)
			Application.LoadLevel("game");
		else if(currentTime < 0)
		{
			splash.SetActiveRecursively(false);
			loading.SetActiveRecursively(true);
		}
	}
}
