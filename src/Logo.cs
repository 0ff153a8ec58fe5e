/*
 * Shows the logo parts through one instance set in Awake: some methods switch a part on or off at
 * once, while others start a Fade coroutine on it. Back acts only while the screen given to
 * SetBackButton is current, so that screen's back button needs SetBackButton first.
 */
using System.Collections;
using UnityEngine;

//Shows, hides and fades the parts of the logo: the logo itself, its animation and the back button
public class Logo : MonoBehaviour
{
	private static Logo instance;
	
	public GameObject logo;
	public GameObject logoAnimation;
	public GameObject backButton;
	
	//the back button leads to backTarget while backScreen is current
	private GUIScreens backScreen;
	private GUIScreens backTarget;
	
	public static Logo Instance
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
	
	public void ActivateLogo()
	{
		logo.SetActiveRecursively(true);
	}
	
	public void ActivateLogoFading()
	{
		StartCoroutine(Fade(logo, true));
	}
	
	public void DeactivateLogoFading()
	{
		StartCoroutine(Fade(logo, false));
	}
	
	public void ActivateAnimation()
	{
		logoAnimation.SetActiveRecursively(true);
		logoAnimation.animation.Play("LogoAnimation");
	}
	
	public void ActivateAnimationFading()
	{
		StartCoroutine(Fade(logoAnimation, true));
	}
	
	public void DeactivateAnimationFading()
	{
		StartCoroutine(Fade(logoAnimation, false));
	}
	
	public void ActivateButton()
	{
		backButton.SetActiveRecursively(true);
	}
	
	public void DeactivateButton()
	{
		backButton.SetActiveRecursively(false);
	}
	
	public void ActivateButtonFading()
	{
		StartCoroutine(Fade(backButton, true));
	}
	
	public void DeactivateButtonFading()
	{
		StartCoroutine(Fade(backButton, false));
	}
	
	public void SetBackButton(GUIScreens screen, GUIScreens target)
	{
		backScreen = screen;
		backTarget = target;
	}
	
	void Back()
	{
		if (GUIController.Instance.CurrentScreen == backScreen)
		{
			GUIController.Instance.GoToScreen(backTarget);
		}
	}
	
	//fades a part in, or out and then hides it
	IEnumerator Fade(GameObject part, bool fadeIn)
	{
		part.SetActiveRecursively(true);
		Material m = part.renderer.material;
		// t grows by four times the frame time, so a fade lasts about a quarter second; at 30
		// frames a second it takes 8 frames, with alpha going from 0 to 0.93.
		for (float t = 0; t < 1; t += Time.deltaTime * 4)
		{
			m.color = new Color(m.color.r, m.color.g, m.color.b, fadeIn ? t : 1 - t);
			yield return null;
		}
		// The loop ends before t reaches 1, so alpha is set to full here. A faded-out part is left
		// hidden but opaque for its next activation.
		m.color = new Color(m.color.r, m.color.g, m.color.b, 1);
		part.SetActiveRecursively(fadeIn);
	}
}
