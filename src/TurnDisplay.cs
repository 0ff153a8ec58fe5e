using UnityEngine;
using NetworkedCombatEngine;

//The turn light: the colour of the player on turn, its name and the seconds left
public class TurnDisplay : MonoBehaviour
{
	public TextMesh text;
	
	private string who = "";
	
	public void Init()
	{
		gameObject.SetActiveRecursively(true);
		Reset();
	}
	
	public void Reset()
	{
		who = "";
		text.text = "";
		renderer.material.color = Color.white;
	}
	
	public void SetWhoHasTurn(Player player)
	{
		who = player.Name;
		text.text = who;
		renderer.material.color = player.Tag == "green" ? Color.green : Color.red;
	}
	
	public void SetTime(float time)
	{
		text.text = who + " " + (int)time;
	}
}
