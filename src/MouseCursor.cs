using UnityEngine;

//The mouse cursor over the board: it tells what a click would do
public class MouseCursor : MonoBehaviour
{
	public enum MouseState { Normal, Move, Attack, Merge }
	
	public MouseState State;
	public TextMesh look;
	
	public void SetState(MouseState state)
	{
		State = state;
		look.text = state.ToString();
	}
}
