using UnityEngine;
using AchievementsSystem;
using NetworkedCombatEngine;

//Manages UI for the game over screen
public class GameOverScreen : MonoBehaviour, IGUIAlign
{
	//prefab to instantiate in order to display end results
	public GameObject greenWinnerPrefab;
	public GameObject redWinnerPrefab;
	public Transform winnerPosition;

	//used to display results
	public TextMesh winText;
	public TextMesh levelText;

	//Game Over text animation
	public Transform gameOverText;
	
	public Transform player1;
	public Transform player2;
	
	//display results
	public TextMesh firstText;
	public TextMesh secondText;
	/// <summary>
	/// These statics are read when this screen loads, so they must be set before it is shown.
	/// winPlayer is compared by reference with firstPlayer.
	/// </summary>
	public static Player firstPlayer;
    public static Player secondPlayer;
	public static string levelName;
	public static bool draw;
    public static Player winPlayer;
	
	/// <summary>
	/// Stays true until AfterUnload resets it. While set, the results animation stops after the
	/// title phase.
	/// </summary>
	public static bool Interrupted = false;
	
	//used to display achievements
	public GameObject achievementsContainer;
	public GameObject achievementIconPrefab;
	public ScrollListController controller;
	
	//star rating
	public GameObject rating;
	
	//Required buttons
    public GameObject buttonPanel;
    public GameObject backButton;
    public GameObject replayButton;
    public GameObject playNextButton;
	
	private GameController gameController;
	
	//animation controls
	private float animationTime;
	private bool animating;
	
	//sets align manager
	void Start()
	{
		AlignManager.Instance.AddScreen(GUIScreens.GameOverMenu, this);
	}
	
	//executes animation after level has ended
	void LateUpdate()
	{
		// The animation only advances while the GUI is in Play state and this is the current
		// screen.
		if(GUIController.Instance.State == GUIState.Play && GUIController.Instance.CurrentScreen == GUIScreens.GameOverMenu)
		{
			if(animating)
			{
				// Three timed phases. Up to 3 the title scales, up to 4 the losing player slides,
				// up to 7 the rating scales, then the layout is aligned once. At 2.4x speed the
				// first phase lasts about 3 / 2.4 = 1.25 s.
				if(animationTime <= 3)
				{
					animationTime += Time.deltaTime * 2.4f;
					
					// x is offset by 0.5, so the width springs later than the height.
					float x = Tween.easeOutElastic(0.2f, 1.0f, animationTime - 0.5f);
					float y = Tween.easeOutElastic(0.2f, 0.8f, animationTime);
					gameOverText.localScale = new Vector3(x, y, 1);
				}
				else if(animationTime <= 4)
				{
					animationTime += Time.deltaTime;

					// Subtracting 3 restarts the tween time at the start of this phase. The -0.16
					// start matches the position set in BeforeLoad.
					float pos = Tween.easeOutElastic(-0.16f, -1.5f, animationTime - 3);
					
					// Stopping here skips the rating phase and the AlignElements call at the end.
					if(Interrupted)
					{
						animating = false;
					}
					else if(draw)
					{
						player1.localPosition = new Vector3(player1.localPosition.x, pos, player1.localPosition.z);
						player2.localPosition = new Vector3(player2.localPosition.x, pos, player2.localPosition.z);
					}
					else if(winPlayer == firstPlayer)
					{
						player2.localPosition = new Vector3(player2.localPosition.x, pos, player2.localPosition.z);
					}
					else
					{
						player1.localPosition = new Vector3(player1.localPosition.x, pos, player1.localPosition.z);
					}
				}
				else if(animationTime <= 7)
				{
					animationTime += Time.deltaTime * 2.4f;
					
					float x = Tween.easeOutElastic(0.2f, 1.0f, animationTime - 4.5f);
					float y = Tween.easeOutElastic(0.2f, 1.0f, animationTime - 4f);
					rating.transform.localScale = new Vector3(x, y, 1);
				}
				else
				{
					AlignElements();
					animating = false;
				}
			}
		}
	}
	
	//disables button for playing next level and deactivates replay button if the game mode is network
	//points the back button to the demo popup, makes game objects - players and rating, visible, sets positions for players
	//initializes rating and achievements panel
    void BeforeLoad(GUIScreens from)
    {
		// Hidden by default. It is shown again only after a single-player win by the "green"
		// player.
		playNextButton.active = false;
		if(GameController.Mode == PlayerMode.Network)
		{
			replayButton.active = false;
		}
		else
		{
			replayButton.active = true;
		}
		
        GoToScreen goToScreenScript = backButton.GetComponent(typeof(GoToScreen)) as GoToScreen;
        goToScreenScript.screen = GUIScreens.DemoPopupMenu;
		
		// Requires an object named "Game" carrying a GameController whenever this screen loads.
		gameController = GameObject.Find("Game").GetComponent(typeof(GameController)) as GameController;
		
		player1.gameObject.SetActiveRecursively(true);
		player2.gameObject.SetActiveRecursively(true);
		
		player1.localPosition = new Vector3(player1.localPosition.x, -0.16f, player1.localPosition.z);
		player2.localPosition = new Vector3(player2.localPosition.x, -0.16f, player2.localPosition.z);
		
		// Zero scale keeps the rating hidden until the third animation phase grows it.
		rating.transform.localScale = new Vector3(0, 0, 1);
		
		// An interrupted game gets no names, no animation, no rating Init and no achievements, and
		// levelText keeps its previous value.
		if(Interrupted)
		{
			player1.gameObject.SetActiveRecursively(false);
			player2.gameObject.SetActiveRecursively(false);
			TextWrapper.WrapText(winText, "Player left or connection has been lost.");
		}
		else
		{
			if(draw)
			{
				winText.text = "Draw ...";
			}
			else
			{
				// winPlayer is read only when the game is not a draw, so it may be null on a draw.
				if(GameController.Mode == PlayerMode.SinglePlayer && winPlayer.Tag == "green")
				{
					playNextButton.active = true;
				}
				winText.text = "The winner is ...";
			}
			
			levelText.text = "LEVEL: " + levelName;
			
			ShowPlayerNames();
			
			animating = true;
			animationTime = 0;
			
			rating.SendMessage("Init");
			
			InstantiateAchievements();	
		}
    }

	//align the elements on the screen
    public void AlignElements()
    {
		//place buttons panel to the left side of the screen
        Camera mainCamera = GUIController.Instance.GUICamera;
		Vector3 leftPoint;
		leftPoint = mainCamera.ScreenToWorldPoint(new Vector3(0, 0, mainCamera.nearClipPlane));
        // Only z comes from the screen's left edge. x and y keep their current values.
        buttonPanel.transform.position = new Vector3(backButton.transform.position.x, backButton.transform.position.y, leftPoint.z - backButton.renderer.bounds.extents.z);
		
		//place panel with rating and achievements to the right side of the screen
		Vector3 rightPoint = mainCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0, mainCamera.nearClipPlane));
		rating.transform.position = new Vector3(rating.transform.position.x, rating.transform.position.y, rightPoint.z + rating.renderer.bounds.extents.z);
    }
	
	//disable 'back' button clicked in game
    void AfterLoad(GUIScreens from)
    {
        GameObject backButtonInGame = this.transform.Find("GUICamera/logo/BackButton").gameObject;
        backButtonInGame.active = false;
    }
	
	//show player names
	private void ShowPlayerNames()
	{
        firstText.text = firstPlayer.Name;
        secondText.text = secondPlayer.Name;
	}

	//enable 'back' button clicked in game
    void BeforeUnload(GUIScreens to)
    {
        GameObject backButtonInGame = this.transform.Find("GUICamera/logo/BackButton").gameObject;
        backButtonInGame.active = true;
		
		animating = false;
    }
	
	//clears the interrupted flag and the achievements panel
	void AfterUnload(GUIScreens to)
	{
		Interrupted = false;
		
		if(controller.objects != null)
		{
			ClearAchievements();	
		}
	}
	
	//instantiate the achievements panel for the level
	void InstantiateAchievements()
	{
		// Returns before clearing. Icons from an earlier showing are removed by AfterUnload.
		if(gameController.GameAchievements.Count == 0)
		{
			return;
		}
		
		if(controller.objects != null)
		{
			ClearAchievements();	
		}
		
		// One icon per achievement, in the collection's enumeration order.
		GameObject[] achievementIcons = new GameObject[gameController.GameAchievements.Count];
		
		int i = 0;
		foreach(Achievement achievement in gameController.GameAchievements)
		{
			achievementIcons[i] = Instantiate(achievementIconPrefab) as GameObject;
			achievementIcons[i].transform.parent = achievementsContainer.transform;
			
			MeshFilter icon = achievementIcons[i].GetComponent(typeof(MeshFilter)) as MeshFilter;
			icon.mesh = AchievementHelper.Instance.GetIconMesh(achievement);
			
			AchievementIconGameOver gameOverIcon = achievementIcons[i].GetComponent(typeof(AchievementIconGameOver)) as AchievementIconGameOver;
			gameOverIcon.levelFilter.mesh = AchievementHelper.Instance.GetLevelMesh(achievement);
			i++;
		}
		
		controller.objects = achievementIcons;
		
		int firstIndex = 0;
		// The scroll list starts at the first icon.
		SendMessage("InitScrollList", firstIndex);	
	}
	
	//clear the achievements panel upon leaving the screen
	void ClearAchievements()
	{
		// Destroyed objects stay referenced by controller.objects, so its null checks remain true
		// afterwards.
		foreach(GameObject go in controller.objects)
		{
			Destroy(go);
		}
	}
}
