// The host's scenes: builds in code the objects, components and field values that an engine project keeps in its scene files.
using System;
using System.Linq;
using System.Reflection;
using MonsterBallModel;
using UnityEngine;

public static class Scenes
{
	/// <summary>
	/// Maps each scene name to the method that builds it. Program.Main calls this before
	/// Engine.Load("intro"), so every name that is loaded must be one of these keys.
	/// </summary>
	public static void Register()
	{
		Engine.Scenes["intro"] = Intro;
		Engine.Scenes["game"] = Game;
	}

	static void Intro()
	{
		// Tagging the camera MainCamera lets Camera.main find it, which Program.ScreenPoint uses
		// for every object not under the GUI.
		Add<Camera>(Make("Main Camera", null, 0, 0)).tag = "MainCamera";
		IntroScreen intro = Add<IntroScreen>(Make("Intro", null, 0, 0));
		intro.fadeTime = 3;
		intro.splash = Make("Splash", intro.gameObject, 0, 0);
		intro.loading = Make("Loading", intro.gameObject, 0, 0);
	}

	static void Game()
	{
		GameObject camera = Make("Main Camera", null, 0, 0, typeof(Camera));
		camera.tag = "MainCamera";
		camera.transform.position = new Vector3(-4, 30, -6);
		// Prefab templates are parented under this inactive root. They are still in
		// GameObject.all, so Placeholders fills their fields and Lookup can reach them by path.
		GameObject prefabs = Hidden("Prefabs", null);

		// GameAI finds this object by the name Game, and the exit, replay and play-next buttons
		// send their messages to it.
		GameObject game = Make("Game", null, 0, 0, typeof(Grid), typeof(GridView), typeof(BallsGameView), typeof(GameController));
		Collider board = Add<Collider>(Make("Board", game, 0, 0));
		board.size = new Vector3(1000, 0.1f, 1000);
		board.gameObject.layer = 8;
		BallsGameView view = Get<BallsGameView>(game);
		view.grid = Get<Grid>(game);
		view.greenBallPrefab = Ball("GreenBall", prefabs);
		view.redBallPrefab = Ball("RedBall", prefabs);
		view.whiteBallPrefab = Ball("WhiteBall", prefabs);
		view.emptyPrefab = Make("Empty", prefabs, 0, 0);
		view.pathLinePrefab = Make("PathLine", prefabs, 0, 0);
		GridView tiles = Get<GridView>(game);
		// The array has one slot per TileType value, and the loop starts at 1, so slot 0 stays
		// null. Each later type gets a prefab named after the type.
		tiles.tilePrefabs = new GameObject[Enum.GetValues(typeof(TileType)).Length];
		for (int t = 1; t < tiles.tilePrefabs.Length; t++)
		{
			TileType type = (TileType)t;
			GameObject tile = Make(type.ToString(), prefabs, 0, 0, typeof(Collider), typeof(TileObject), typeof(AnimationDisabledCombiner));
			tile.layer = 10;
			Get<Collider>(tile).size = new Vector3(1.6f, 0.2f, 1.6f);
			// Only catapult, fortress and base tiles get a view component of their own. Other
			// types carry just the collider, TileObject and animation switch.
			Type part = type == TileType.Catapult ? typeof(CatapultView) : type == TileType.Fortress ? typeof(FortressView) : type == TileType.Base ? typeof(BaseView) : null;
			if (part != null)
			{
				tile.AddComponent(part);
			}
			tiles.tilePrefabs[t] = tile;
		}
		Resources.assets["WinCamera"] = Make("WinCamera", prefabs, 0, 0);
		Make("Bedroom", null, 0, 0);
		Make("ContextSensitiveMouseCursor", null, 0, 0, typeof(MouseCursor));

		// Make maps y to world x, so the GUI root sits at (1000, 0, 0), apart from the board at
		// the origin.
		GameObject gui = Make("GUI", null, 0, 1000, typeof(GUIController));
		GUIController controller = Get<GUIController>(gui);
		controller.GUICamera = Add<Camera>(Make("GUICamera", gui, 0, 0));
		controller.GUICamera.transform.localPosition = new Vector3(0, 10, 0);
		// The array is indexed by GUIScreens, and slot 0 (None) stays null, which
		// GUIController.Transition checks on its first move. Every other screen is 100 units
		// further along: MapSelectMenu, value 3, lands at local (300, 0, 0).
		controller.screens = new GameObject[Enum.GetValues(typeof(GUIScreens)).Length];
		for (int i = 1; i < controller.screens.Length; i++)
		{
			// GameOverMenu reuses the GUI root itself, so the game over screen and its buttons are
			// built directly on gui further down.
			controller.screens[i] = (GUIScreens)i == GUIScreens.GameOverMenu ? gui : Make(((GUIScreens)i).ToString(), gui, 0, 100 * i);
		}
		Func<GUIScreens, GameObject> screen = s => controller.screens[(int)s];

		// As a child of the GUI camera, the logo travels with it from screen to screen. Make with
		// x -20 and y 14 gives local position (14, 0, 20).
		Logo logo = Add<Logo>(Make("logo", controller.GUICamera.gameObject, -20, 14));
		// Make leaves world y at 0; this puts the logo 5 below the camera on that axis.
		logo.transform.localPosition += new Vector3(0, -5, 0);
		logo.backButton = Button("BackButton", logo.gameObject, 0, -3, logo.gameObject, "Back");

		MainMenu main = Add<MainMenu>(screen(GUIScreens.MainMenu));
		main.quitButton = Button("QuitButton", main.gameObject, -10, -12, gui, "Quit");
		main.buyFullButton = GoTo("BuyFullButton", main.gameObject, -10, -5, GUIScreens.DemoMenu);
		GoTo("PlayButton", main.gameObject, 0, 0, GUIScreens.PlayMenu);
		main.popupPanel = Button("PopupPanel", main.gameObject, 10, 8);
		main.popupPanel.AddComponent(typeof(URLClickButton));
		// Disabling the panel's GUIButton component stops its Update, so clicks on the panel send
		// no OnClick through it.
		Get<GUIButton>(main.popupPanel).enabled = false;
		main.newsText = Add<TextMesh>(Make("NewsText", main.popupPanel, 0, 0));
		main.versionText = Make("VersionText", main.gameObject, 15, -12, typeof(TextMesh)).transform;
		Add<URLClickButton>(Button("FullVersionButton", screen(GUIScreens.DemoMenu), 0, 0)).url = "http://www.gamenews.example/full";
		GoTo("BackButton", screen(GUIScreens.DemoMenu), 0, -10, GUIScreens.MainMenu);
		GoTo("BackButton", screen(GUIScreens.DemoPopupMenu), 0, -10, GUIScreens.MainMenu);

		GameObject play = screen(GUIScreens.PlayMenu);
		play.AddComponent(typeof(PlayMenu));
		string[] modes = Enum.GetNames(typeof(PlayerMode));
		for (int i = 0; i < modes.Length; i++)
		{
			// Mode buttons are 6 apart starting at x = -9, so the first is at -9 and the second at
			// -3. Each sends SelectMode with its mode's name to the play menu object.
			Button(modes[i] + "Button", play, 6 * i - 9, 0, play, "SelectMode", modes[i]);
		}
		GoTo("BackButton", play, 0, -10, GUIScreens.MainMenu);

		MapSelectScreen maps = Add<MapSelectScreen>(screen(GUIScreens.MapSelectMenu));
		maps.gameObject.AddComponent(typeof(FadeMaterials));
		maps.controller = Add<ScrollListController>(maps.gameObject);
		GoTo("DownloadMapsButton", Make("GUIObjects", maps.gameObject, 0, 0), 15, -12, GUIScreens.DemoMenu);
		maps.startButton = Get<GoToScreen>(GoTo("StartButton", maps.gameObject, 0, -12, GUIScreens.GameMenu));
		maps.levelObjectsContainer = Make("LevelObjects", maps.gameObject, 0, 0);
		// The sort buttons send SortBy with name, date or rating to the map screen, which keeps
		// the MeshFilter added to each.
		maps.sortName = Add<MeshFilter>(Button("SortName", maps.gameObject, -10, 12, maps.gameObject, "SortBy", "name"));
		maps.sortDate = Add<MeshFilter>(Button("SortDate", maps.gameObject, -5, 12, maps.gameObject, "SortBy", "date"));
		maps.sortRating = Add<MeshFilter>(Button("SortRating", maps.gameObject, 0, 12, maps.gameObject, "SortBy", "rating"));
		maps.levelObjectPrefab = Make("LevelIcon", prefabs, 0, 0, typeof(Collider), typeof(LevelIcon));
		// By Make's axis mapping, the icon collider is 6 wide and 4 tall on screen. The delete
		// button sits 3.5 above its centre, and the stars sit below it.
		Get<Collider>(maps.levelObjectPrefab).size = new Vector3(4, 0.2f, 6);
		LevelIcon icon = Get<LevelIcon>(maps.levelObjectPrefab);
		icon.deleteButton = Button("DeleteButton", icon.gameObject, 0, 3.5f);
		icon.deleteButton.AddComponent(typeof(DeleteButton));
		icon.rating = Stars(icon.gameObject);
		GameObject delete = screen(GUIScreens.DeleteMapMenu);
		delete.AddComponent(typeof(DeleteMapMenu));
		Button("ConfirmButton", delete, -5, -5, delete, "Confirm");
		GoTo("CancelButton", delete, 5, -5, GUIScreens.MapSelectMenu);
		GameObject search = screen(GUIScreens.SearchForOpponentMenu);
		search.AddComponent(typeof(SearchForOpponentMenu));
		GoTo("BackButton", search, 0, -10, GUIScreens.MapSelectMenu);

		GameObject gameMenu = screen(GUIScreens.GameMenu);
		GameMenu menu = Add<GameMenu>(gameMenu);
		menu.endGameButton = Get<GUIButton>(GoTo("EndGameButton", gameMenu, -20, -15, GUIScreens.ExitMenu));
		Button("NextTurnButton", gameMenu, 20, -15, gameMenu, "NextTurn");
		menu.yourTurn = Hidden("YourTurn", gameMenu);
		Add<TurnDisplay>(Make("TurnLight", gameMenu, 20, 15));
		Add<TutorialManager>(gameMenu);
		Add<AchievementPopupManager>(gameMenu).popup = Hidden("Popup", gameMenu);
		// Yes sends EndGame to the Game object; No only goes back to the game menu.
		Button("YesButton", screen(GUIScreens.ExitMenu), -5, -5, game, "EndGame");
		GoTo("NoButton", screen(GUIScreens.ExitMenu), 5, -5, GUIScreens.GameMenu);

		// Because the GUI root doubles as the GameOverMenu screen, the game over component, its
		// scroll list and its buttons sit on gui itself.
		GameOverScreen over = Add<GameOverScreen>(gui);
		over.controller = Add<ScrollListController>(gui);
		over.backButton = GoTo("BackButton", gui, -15, -12, GUIScreens.DemoPopupMenu);
		over.replayButton = Button("ReplayButton", gui, -15, -7, game, "Replay");
		over.playNextButton = Button("PlayNextButton", gui, -15, -2, game, "PlayNext");
		over.rating = Stars(gui).gameObject;
		over.achievementIconPrefab = Make("AchievementIcon", prefabs, 0, 0, typeof(MeshFilter), typeof(AchievementIconGameOver));

		Make("Sounds", null, 0, 0, typeof(Sounds));
		// The left side is evaluated before the right, so the Lightning object already exists when
		// GameObject.Find looks it up by name. The same holds for Rain.
		Add<Lightning>(Make("Lightning", null, 0, 0)).effect = Hidden("Effect", GameObject.Find("Lightning"));
		Add<Rain>(Make("Rain", null, 0, 0)).effect = Hidden("Effect", GameObject.Find("Rain"));
		// This runs last so it sees every object above and fills only the fields the wiring left
		// null.
		Placeholders();
	}

	static GameObject Ball(string name, GameObject prefabs)
	{
		// A ball template has a 1.5 cube collider on layer 9 and hidden Bazooka and Sickness
		// children, which BallView switches on and off.
		GameObject ball = Make(name, prefabs, 0, 0, typeof(Collider));
		ball.layer = 9;
		Get<Collider>(ball).size = new Vector3(1.5f, 1.5f, 1.5f);
		BallView view = Add<BallView>(ball);
		view.bazooka = Hidden("Bazooka", ball);
		view.sickness = Hidden("Sickness", ball);
		return ball;
	}

	static T Add<T>(GameObject g) where T : Component
	{
		return (T)g.AddComponent(typeof(T));
	}

	// An object x to the right of its parent and y up, as the cameras show it.
	static GameObject Make(string name, GameObject parent, float x, float y, params Type[] parts)
	{
		GameObject g = new GameObject(name);
		g.transform.parent = parent == null ? null : parent.transform;
		// x goes to -z, y goes to world x, and world y stays 0. For example, x -10 and y -12 give
		// local position (-12, 0, 10).
		g.transform.localPosition = new Vector3(y, 0, -x);
		foreach (Type part in parts)
		{
			g.AddComponent(part);
		}
		return g;
	}

	// A Rating with five stars.
	static Rating Stars(GameObject parent)
	{
		Rating rating = Add<Rating>(Make("Rating", parent, 0, -2.5f));
		// Rating sits 2.5 below its parent. Stars 1 to 5 get x = i - 3, so they spread from -2 to
		// 2 around its centre.
		rating.stars = Enumerable.Range(1, 5).Select(i => Make("Star" + i, rating.gameObject, i - 3, 0)).ToArray();
		return rating;
	}

	static GameObject Hidden(string name, GameObject parent)
	{
		GameObject g = Make(name, parent, 0, 0);
		// The object is inactive from the start, and Program.Show lists such objects as hidden.
		g.active = false;
		return g;
	}

	static T Get<T>(GameObject g) where T : Component
	{
		return (T)g.GetComponent(typeof(T));
	}

	// A collider with a GUIButton that sends its message to the target (to itself when null).
	static GameObject Button(string name, GameObject parent, float x, float y, GameObject target = null, string message = "OnClick", string parameter = null)
	{
		GameObject g = Make(name, parent, x, y, typeof(Collider), typeof(GUIButton));
		// By Make's axis mapping, this collider is 4 wide and 2 tall on screen. GUIButton raycasts
		// against it from the GUI camera.
		Get<Collider>(g).size = new Vector3(2, 0.2f, 4);
		GUIButton b = Get<GUIButton>(g);
		b.target = target ?? g;
		b.message = message;
		b.parameter = parameter;
		return g;
	}

	static GameObject GoTo(string name, GameObject parent, float x, float y, GUIScreens to)
	{
		// This is a plain button that sends OnClick to its own object, with a GoToScreen component
		// added to that object and its screen field set to the destination.
		GameObject g = Button(name, parent, x, y);
		Get<GoToScreen>(g.AddComponent(typeof(GoToScreen)).gameObject).screen = to;
		return g;
	}

	// Art is a blank placeholder: each null public field of these kinds gets a blank one named after the field.
	static void Placeholders()
	{
		// A field is filled only when its declared type is exactly one of these; subclasses are
		// not matched.
		Type[] kinds = { typeof(Mesh), typeof(Material), typeof(AudioClip), typeof(TextMesh), typeof(MeshFilter), typeof(Transform), typeof(GameObject) };
		// The loop runs over a copy because Make adds objects to GameObject.all inside it. The new
		// placeholders are therefore not scanned themselves.
		foreach (GameObject g in GameObject.all.ToList())
		{
			foreach (Component c in g.GetComponents(typeof(MonoBehaviour)))
			{
				foreach (FieldInfo f in c.GetType().GetFields().Where(f => kinds.Contains(f.FieldType) && f.GetValue(c) == null))
				{
					object blank;
					// Component and GameObject fields get a new child of the owner named after the
					// field. For example, AchievementPopupManager.popupText gets a TextMesh child
					// called popupText under the game menu.
					if (typeof(Component).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(GameObject))
					{
						GameObject part = Make(f.Name, g, 0, 0);
						// A GameObject field takes the child itself, a Transform field takes its
						// transform, and a TextMesh or MeshFilter field takes a newly added
						// component.
						blank = f.FieldType == typeof(GameObject) ? part : f.FieldType == typeof(Transform) ? part.transform : part.AddComponent(f.FieldType);
					}
					else
					{
						// Meshes, materials and audio clips are made by their constructors and
						// named after the field.
						blank = Activator.CreateInstance(f.FieldType);
						((UnityEngine.Object)blank).name = f.Name;
					}
					f.SetValue(c, blank);
				}
			}
		}
	}
}
