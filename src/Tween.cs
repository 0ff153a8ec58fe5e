using UnityEngine;

//Easing for the menus' animations
public class Tween
{
	//an elastic ease-out from start to end; value runs from 0 to 1 and is clamped
	public static float easeOutElastic(float start, float end, float value)
	{
		value = Mathf.Clamp01(value);
		end -= start;
		if (value == 0 || value == 1)
		{
			return start + end * value;
		}
		float period = 0.3f;
		return end * Mathf.Pow(2, -10 * value) * Mathf.Sin((value - period / 4) * 2 * Mathf.PI / period) + end + start;
	}
}
