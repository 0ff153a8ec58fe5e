using System;
using UnityEngine;

//Lays its objects out in a row, left to right, around the current one; a click on one of them makes it current
public class ScrollListController : MonoBehaviour
{
	public GameObject[] objects;
	public float spacing = 8;
	
	void InitScrollList(int index)
	{
		for (int i = 0; i < objects.Length; i++)
		{
			objects[i].transform.localPosition = new Vector3(0, 0, (index - i) * spacing);
		}
		IScrollListDispatcher dispatcher = GetComponent(typeof(IScrollListDispatcher)) as IScrollListDispatcher;
		if (dispatcher != null)
		{
			dispatcher.CurrentIndex(index);
		}
	}
	
	void Update()
	{
		RaycastHit hit;
		if (objects != null && Input.GetMouseButtonUp(0) && Physics.Raycast(GUIController.Instance.GUICamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity))
		{
			int index = Array.IndexOf(objects, hit.collider.gameObject);
			if (index != -1)
			{
				InitScrollList(index);
			}
		}
	}
}
