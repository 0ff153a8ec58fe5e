/*
 * Fades every listed material's alpha over fadeTime seconds, one step per frame, and ends exactly
 * at 1 or 0 with RGB kept.
 */
using System.Collections;
using UnityEngine;

//Fades the alpha of a screen's materials in or out
public class FadeMaterials : MonoBehaviour
{
	public Material[] materialsToFade = new Material[0];
	public float fadeTime = 0.3f;
	
	public void Fade(bool fadeIn)
	{
		// A new fade cancels any fade still running, so two fades never set alpha at once.
		StopAllCoroutines();
		StartCoroutine(FadeCoroutine(fadeIn));
	}
	
	IEnumerator FadeCoroutine(bool fadeIn)
	{
		for (float t = 0; t < fadeTime; t += Time.deltaTime)
		{
			SetAlpha(fadeIn ? t / fadeTime : 1 - t / fadeTime);
			yield return null;
		}
		SetAlpha(fadeIn ? 1 : 0);
	}
	
	void SetAlpha(float alpha)
	{
		foreach (Material m in materialsToFade)
		{
			m.color = new Color(m.color.r, m.color.g, m.color.b, alpha);
		}
	}
}
