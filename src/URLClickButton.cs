using UnityEngine;

//Opens an address when its button is clicked
public class URLClickButton : MonoBehaviour
{
	public string url;
	
	void OnClick()
	{
		Application.OpenURL(url);
	}
}
