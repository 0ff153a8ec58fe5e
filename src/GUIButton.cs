using UnityEngine;

//Sends its message to the target when a left click is released over its collider
public class GUIButton : MonoBehaviour
{
	public bool buttonEnabled = true;
	
	//the object that gets the message; its own object when not set
	public GameObject target;
	public string message = "OnClick";
	public string parameter;
	
	void Update()
	{
		if (!buttonEnabled || !Input.GetMouseButtonUp(0))
		{
			return;
		}
		
		RaycastHit hit;
		Ray r = GUIController.Instance.GUICamera.ScreenPointToRay(Input.mousePosition);
		if (Physics.Raycast(r, out hit, Mathf.Infinity) && hit.collider.gameObject == gameObject)
		{
			GameObject receiver = target != null ? target : gameObject;
			if (parameter == null)
			{
				receiver.SendMessage(message);
			}
			else
			{
				receiver.SendMessage(message, parameter);
			}
		}
	}
}
