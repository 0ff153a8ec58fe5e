using UnityEngine;

public enum PlayerMode { SinglePlayer, Hotseat, Network, Tutorial }

//Starts and runs a game
public class GameController : MonoBehaviour
{
	public static PlayerMode Mode;
}
