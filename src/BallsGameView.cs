/*
 * Drives the Unity side of a turn-based ball game: it builds ball objects from the combat model,
 * turns mouse clicks into unit actions for the game controller, and plays back the result events
 * that come back. Each frame UpdateEvent, called from outside, runs a one-time state setup, the
 * single-player AI, the turn timer, replay stepping and input checks. An action's results arrive
 * in ProcessActionResult, which walks the event list one entry at a time: ProcessNextEvent looks
 * up a handler by event type, and that handler, a coroutine it starts, or a ball view calling
 * AnimationDone advances to the next entry. After the last event, FinishProcessing re-poses the
 * balls from the model, recomputes the state machine, updates the GUI, saves and restarts the turn
 * timer. A four-state machine gates input, ballObjects maps unit ids to their GameObjects, and
 * lookBehindEvents carries a cloning split forward to that unit's next attack or catapult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AStar;
using MonsterBallModel;
using NetworkedCombatEngine;
using MessageBrockerSystem;

/// <summary>
/// Awake stores the most recently awoken component in the static Instance, so other objects reach
/// the view through that property rather than by searching the scene.
/// </summary>
public class BallsGameView : MonoBehaviour
{
	/// <summary>
	/// Null until Awake runs; a second component of this type would replace the first.
	/// </summary>
	private static BallsGameView instance;
	/// <summary>
	/// Created in InitStates, so anything that reads it must wait until InitView has run.
	/// </summary>
	private FiniteStateMachine state = null;
	public Grid grid;
	public GameObject greenBallPrefab;
	public GameObject redBallPrefab;
	public GameObject whiteBallPrefab;
	public GameObject emptyPrefab;
	public GameObject pathLinePrefab;
	public bool showAIStatistics = false;
	/// <summary>
	/// Maps unit Id to its ball GameObject; InitUnit writes entries, overwriting any earlier object
	/// for the same id, and ClearView swaps in a new table.
	/// </summary>
	private Hashtable ballObjects = new Hashtable();
	/// <summary>
	/// Balls touched while events play; AddBallToUpdate keeps each entry unique and UpdateBalls
	/// flushes the list once processing ends.
	/// </summary>
	private ArrayList ballsToUpdate = new ArrayList();
	/// <summary>
	/// A shared path finder; PrecalculatePaths reads its Solution property right after each
	/// FindPath call.
	/// </summary>
	private AStar.AStar astar = MonsterBallHelper.Astar;
	private MonsterBallUnit selectedBall;
	private GridTile currentMouseHoverTile;
	/// <summary>
	/// Set by CheckMouseHover when the pointer reaches a new tile and cleared by ShowBallPath once
	/// it has rebuilt the path for that tile.
	/// </summary>
	private bool mouseHoverTileChanged;
	private PathRenderer pathRenderer;
	/// <summary>
	/// When false, a click on a target tile sends the move at once and hovering previews the path.
	/// When true, the first click previews the path and a second click on the same tile confirms
	/// the move.
	/// </summary>
	private bool doubleClickSystem = false;
	private TileModel clickedTile = null;
	private bool gameOver = false;
	/// <summary>
	/// When true, UpdatePosedObjects rebuilds the balls and restores their rotations, ball update
	/// tracking is skipped, and FinishProcessing first waits the longest requested event delay.
	/// </summary>
	private bool iPhoneMode = false;
	private MouseCursor mouseCursor;
	private MBModel model;
	/// <summary>
	/// Index of the event being played; -1 before the first one, because ProcessNextEvent
	/// increments before it reads.
	/// </summary>
	private int currentProcessingEvent = -1;
	/// <summary>
	/// One slot per unit id, holding an event to be used by a later animation of that unit; slots
	/// are emptied by UseBehindEvent.
	/// </summary>
	private Hashtable lookBehindEvents = new Hashtable();
	/// <summary>
	/// Maps an exact event Type to its handler; an event whose runtime type is a subclass of a
	/// registered type finds no entry.
	/// </summary>
	private Hashtable eventHandlers = new Hashtable();
	private bool started = false;
	private GameController gameController;
	/// <summary>
	/// Seconds ReplayAction waits between sending the transition and asking the resolver for the
	/// next recorded action.
	/// </summary>
	private float replayModeDelay = 1.0f;
	/// <summary>
	/// Tile id to the A* solution (a list of HexNode) for the selected ball; the ball's own tile
	/// maps to an empty list, and tiles out of range have no entry.
	/// </summary>
	private Hashtable paths = new Hashtable();
    /// <summary>
    /// Static, so it survives ClearView; InitView reassigns it only in multiplayer combat or
    /// single-player mode.
    /// </summary>
    private static Player myPlayer = null;
    private Player greenPlayer = null;
    private Player redPlayer = null;
	private IAction processingAction;
	private ArrayList processingEvents;
	/// <summary>
	/// Seconds left in the current turn, counting down in UpdateTurnTimer; it can go negative, and
	/// -1 means it was never set.
	/// </summary>
	private float turnTimer = -1.0f;
	private bool turnTimerStarted = false;
	/// <summary>
	/// Makes InitialStateUpdate run once per started game, and gates input and replay until that
	/// first update has happened.
	/// </summary>
	private bool stateUpdated = false;
	/// <summary>
	/// True when the running timer belongs to the local player; only then does expiry pass the turn
	/// automatically.
	/// </summary>
	private bool myTimer = false;
	private GameObject greenContainer;
	private GameObject redContainer;
	private GameObject whiteContainer;
	private GameObject gameMenu;
	private TurnDisplay turnDisplay;
	private bool inputDisabled = false;
	private bool controlsDisabled = false;
	private Mesh greenSharedMesh;
	private Mesh redSharedMesh;
	/// <summary>
	/// Realtime of the last accepted NextTurn, used to ignore manual requests made within one
	/// second of it.
	/// </summary>
	private float lastNextTurnTime;
	/// <summary>
	/// Largest delay requested by ProcessNextEvent during the current event list; -1 once
	/// FinishProcessing has used it.
	/// </summary>
	private float delayBeforeFinish = -1.0f;
	/// <summary>
	/// Set when a new path is handed to the renderer, and cleared once it has been drawn.
	/// </summary>
	private bool pathChanged;
	/// <summary>
	/// Lets ProcessAI act; AllowAI sets it from whose turn it is and ProcessAI clears it after
	/// performing a decision, so the AI acts once per result cycle.
	/// </summary>
	private bool aiAllowed = true;
	
	/// <summary>
	/// Tag set on tile objects that were swapped to a specific revealed type, either while loading
	/// or on a SecretRevealEvent.
	/// </summary>
	public static readonly string DontUpdateTag = "dont_update";
	
	/// <summary>
	/// A handler must make sure ProcessNextEvent runs again, either itself, from a coroutine it
	/// starts, or through AnimationDone from a view; if none of these happens the event chain stops
	/// at that event.
	/// </summary>
	private delegate void EventHandler(IResultEvent evt);

	public static BallsGameView Instance
	{
		get
		{
			return instance;
		}
	}
	
	void Awake()
	{
		instance = this;
	}
	
	public bool Started
	{
		get
		{
			return started;
		}
	}

	public static Player MyPlayer
	{
		get
		{
			return myPlayer;
		}
	}
	
	public bool InputDisabled
	{
		get
		{
			return inputDisabled;
		}
		
		set
		{
			inputDisabled = value;
		}
	}
	
	public bool ControlsDisabled
	{
		get
		{
			return controlsDisabled;
		}
		
		set
		{
			controlsDisabled = value;
		}
	}
	
	/// <summary>
	/// Stopping all coroutines also ends any event chain, turn timer launch or replay step in
	/// flight, and resetting started and stateUpdated makes UpdateEvent idle until InitView runs
	/// again. ClearSelection does nothing when no ball is selected.
	/// </summary>
	public void ClearView()
	{
		StopAllCoroutines();
		
		started = false;
		stateUpdated = false;
		turnTimerStarted = false;

		if (turnDisplay != null)
		{
			turnDisplay.Reset();
		}
		
		ClearSelection();
		
		if (grid != null)
		{
			grid.Clear();
		}
		
		if (ballObjects != null)
		{
			foreach (GameObject ball in ballObjects.Values)
			{
				Destroy(ball);
			}
		}
		
		// The three containers are always created together by CreateContainers, so checking the
		// green one stands for all of them.
		if (greenContainer != null)
		{
			DestroyContainers();
			greenContainer = null;
			redContainer = null;
			whiteContainer = null;
		}
		
		// Replay mode and the per-game tables are reset here, so the next InitView starts without
		// ball or behind-event entries.
		Combat.ReplayMode = false;
		ballObjects = new Hashtable();
		ballsToUpdate = new ArrayList();
		lookBehindEvents = new Hashtable();
		
		inputDisabled = false;
	}
	
	/// <summary>
	/// The order matters. The model is fetched before grid.Init reads its grid, the state machine
	/// and handlers exist before any event can arrive, tile objects are built before the
	/// after-loading pass overrides some of them, balls are created (at the origin) before
	/// UpdatePosedObjects places them, and started is set last so UpdateEvent does nothing until
	/// everything is ready.
	/// </summary>
	public void InitView(GameController controller)
	{
		gameController = controller;
		pathRenderer = new PathRenderer(pathLinePrefab);
		
		gameMenu = GameObject.Find("GameMenu");
		turnDisplay = GameObject.Find("TurnLight").GetComponent(typeof(TurnDisplay)) as TurnDisplay;
		turnDisplay.Init();
		
		mouseCursor = GameObject.Find("ContextSensitiveMouseCursor").GetComponent(typeof(MouseCursor)) as MouseCursor;
		
		model = Combat.Model as MBModel;
		grid.Init(this.model.Grid);
		SendMessage("SetGrid", grid);
		InitStates();
		AddEventHandlers();
		
		// In any other setup, such as hotseat, myPlayer keeps whatever value it held before.
		if (Combat.CombatType == CombatTypes.Multiplayer)
		{
			myPlayer = Combat.PlayerManager.GetMyPlayer();
		}
		else if (GameController.Mode == PlayerMode.SinglePlayer)
		{
			myPlayer = GameController.RealPlayer;
		}
		
		SendMessage("UpdateTileObjects");

        // For a restored game, tiles under units that are already in fortress or bazooka mode must
        // show that state instead of the default tile object.
        if (GameController.gameLoaded)
        {
            UpdateTileObjectsAfterLoading();
        }
		
		InitUnits();
		UpdatePosedObjects();
		InitSpecialTiles();
		gameMenu.SendMessage("SetPlayerNames");
		gameMenu.SendMessage("SetWaiting", true);
		gameOver = false;
		
		// A replay takes no player input; ReplayAction feeds the recorded actions instead.
		if (Combat.ReplayMode)
		{
			inputDisabled = true;
			Debug.Log("Input disabled");
		}
		
		CombineUnits();
		
		Sounds.Instance.PlayIngameMusic();
				
		started = true;
	}
	
	/// <summary>
	/// For each living unit, a secret tile under a fortress-mode or bazooka-mode unit is shown as
	/// that type. Fortress tiles are animated as active when their occupant is in fortress mode and
	/// as inactive otherwise.
	/// </summary>
	void UpdateTileObjectsAfterLoading()
	{
		ArrayList units = model.GetAlifeUnits();
		GridView gw = gameObject.GetComponent(typeof(GridView)) as GridView;
		
		foreach (MonsterBallUnit unit in units)
		{
			if (unit.Mode == MonsterBallUnitMode.Fortress)
			{
				UpdateSecretTileObject(gw, unit, TileType.Fortress);
			}
			else if (unit.Mode == MonsterBallUnitMode.Bazooka)
			{
				UpdateSecretTileObject(gw, unit, TileType.Bazooka);
			}
            
            // Every living unit is expected to stand on an existing tile; a null tile here would
            // throw.
            MBTileModel tm = model.Grid.GetTile(unit.TileId) as MBTileModel;
            
			if (tm.Type == TileType.Fortress)
			{
                if (unit.Mode == MonsterBallUnitMode.Fortress)
                {
                    ActivateFortress(tm);
                }
                else
                {
                    DeactivateFortress(tm);
                }
			}
		}
	}
	
	/// <summary>
	/// Only secret tiles are changed; the tag marks the swapped object.
	/// </summary>
	void UpdateSecretTileObject(GridView gw, MonsterBallUnit unit, TileType tileType)
	{
		MBTileModel tm = model.Grid.GetTile(unit.TileId) as MBTileModel;
				
		if (tm.Secret)
		{
			gw.UpdateTileObjectToSpecified(tm, tileType);
			GameObject obj = grid.GetTile(tm.Id).GetTileObject();
			obj.tag = DontUpdateTag;
		}
	}
	
	/// <summary>
	/// Only the base-capturing game colours its two base tiles; a side with no base in the model is
	/// skipped.
	/// </summary>
	void InitSpecialTiles()
	{
		if (model.Game == MonsterBallGame.BaseCapturing)
		{
			MBTileModel greenBase = model.GetBase("green");
			MBTileModel redBase = model.GetBase("red");
			
			if (greenBase != null)
			{
				grid.GetTile(greenBase.Id).GetTileObject().SendMessage("SetGreen");
			}
			
			if (redBase != null)
			{
				grid.GetTile(redBase.Id).GetTileObject().SendMessage("SetRed");
			}
		}
	}
	
	/// <summary>
	/// Balls are re-posed before tile objects refresh, so the refresh sees the final occupancy.
	/// </summary>
	void UpdateView()
	{
		UpdatePosedObjects();
		SendMessage("UpdateTileObjects");
	}
	
	/// <summary>
	/// Bazooka tiles and occupied fortress tiles keep their animations running. Every other tile
	/// object has its animations turned off after a short delay, and tiles without an object are
	/// skipped.
	/// </summary>
	void DisableAnimations()
	{
		foreach (MBTileModel tile in model.Grid.Tiles)
		{
			GameObject obj = grid.GetTile(tile.Id).GetTileObject();
			
			if (tile.Type == TileType.Bazooka)
			{
				continue;
			}
			
			if (tile.Type == TileType.Fortress && !tile.IsEmpty())
			{
				continue;
			}
			
			if (obj != null)
			{
				StartCoroutine(DisableAnimation(obj));
			}
		}
	}
	
	/// <summary>
	/// The 0.8 s wait lets a running tile animation play out before it is switched off; the
	/// receiver is optional, so objects without the method are ignored.
	/// </summary>
	IEnumerator DisableAnimation(GameObject obj)
	{
		yield return new WaitForSeconds(0.8f);
		
		try
		{
			obj.SendMessage("DisableAnimations", null, SendMessageOptions.DontRequireReceiver);
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}
	}
	
	/// <summary>
	/// Makes the scene match the model in two passes. The first detaches every posed ball from
	/// every tile and records its rotation by unit id. The second poses each living unit's ball on
	/// the tile the model gives and applies the height offset for that tile type. Rotations are
	/// only reapplied in iPhoneMode, where the ball objects have just been recreated.
	/// </summary>
	void UpdatePosedObjects()
	{
		Hashtable rots = new Hashtable();
		
		foreach (TileModel tm in model.Grid.Tiles)
		{
			GameObject posed = grid.GetTile(tm.Id).RemoveObject();
			
			if (posed != null)
			{
				// Every object posed on a tile is expected to carry a BallView.
				int id = ((BallView)posed.GetComponent(typeof(BallView))).Unit.Id;
				rots[id] = posed.transform.rotation;
			}
		}
		
		if (started && iPhoneMode)
		{
			RecreateBalls();
		}
		
		foreach (MBTileModel tm in model.Grid.Tiles)
		{
			if (!tm.IsEmpty())
			{
				MonsterBallUnit unit = model.GetUnit(tm.UnitId);
				
				// A dead unit still listed on a tile gets no ball posed there.
				if (!unit.IsDead())
				{
					GameObject obj = GetBallObject(unit);
					GridTile gd = grid.GetTile(tm.Id);
					
					gd.PoseObject(obj);
					AjustObjectPosition(obj, gd, tm.Type);
					
					// Only during InitView (started still false) do balls take their initial
					// facing; later passes keep the facing they already have.
					if (!started)
					{
						obj.SendMessage("SetInitialDirection");
					}
					else if (iPhoneMode && rots[unit.Id] != null)
					{
						obj.transform.rotation = (Quaternion)rots[unit.Id];
					}
				}
			}
		}
		
		if (iPhoneMode)
		{
			CombineUnits();
		}
	}
	
	void DestroySharedMeshes()
	{
	}

	/// <summary>
	/// Destroys the green and red containers together with their child balls and builds fresh ones
	/// from the living units; InitUnit overwrites the ballObjects entries with the new objects. The
	/// white container is left as it is.
	/// </summary>
	void RecreateBalls()
	{
		greenPlayer = Combat.PlayerManager.GetPlayerByTag("green");
		redPlayer = Combat.PlayerManager.GetPlayerByTag("red");
		
		ArrayList greens = model.GetAlifeUnitsForPlayer(greenPlayer);
		ArrayList reds = model.GetAlifeUnitsForPlayer(redPlayer);
	
		DestroySharedMeshes();

		Destroy(greenContainer);
		Destroy(redContainer);
		
		greenContainer = Instantiate(emptyPrefab) as GameObject;
		greenContainer.name = "GreenBalls";
		redContainer = Instantiate(emptyPrefab) as GameObject;
		redContainer.name = "RedBalls";

		InitUnits(greens);
		InitUnits(reds);
	}
	
	/// <summary>
	/// Destroying each container also destroys the ball objects parented under it.
	/// </summary>
	void DestroyContainers()
	{
		DestroySharedMeshes();
		
		Destroy(greenContainer);
		Destroy(redContainer);
		Destroy(whiteContainer);
	}

	/// <summary>
	/// Creates the three parent objects that InitUnit hangs balls under; it does not destroy
	/// containers that already exist.
	/// </summary>
	void CreateContainers()
	{
		greenContainer = Instantiate(emptyPrefab) as GameObject;
		greenContainer.name = "GreenBalls";
		redContainer = Instantiate(emptyPrefab) as GameObject;
		redContainer.name = "RedBalls";
		
		whiteContainer = Instantiate(emptyPrefab) as GameObject;
		whiteContainer.name = "WhiteBalls";
	}
	
	public void AjustObjectPosition(GameObject obj, GridTile tile, TileType tileType)
	{
		obj.transform.position = AjustPosition(obj.transform.position, tile, tileType);
	}
	
	/// <summary>
	/// Bazooka and catapult tiles lift the ball 2 units and clone tiles 5 units; other types add
	/// nothing. With a tile, the base is the tile's object position, otherwise the given position.
	/// Example: a tile object at (3,0,4) with TileType.Clone gives (3,5,4).
	/// </summary>
	public Vector3 AjustPosition(Vector3 pos, GridTile tile, TileType tileType)
	{		
		Vector3 ajustpos = Vector3.zero;
		
		if (tileType == TileType.Bazooka)
		{
			ajustpos = new Vector3(0, 2.0f, 0);
		}
		else if (tileType == TileType.Catapult)
		{
			ajustpos = new Vector3(0, 2.0f, 0);
		}
		else if (tileType == TileType.Clone)
		{
			ajustpos = new Vector3(0, 5.0f, 0);
		}
		
		if (tile != null)
		{
			return tile.GetObjectPosition() + ajustpos;
		}
		else
		{
			return pos + ajustpos;
		}
	}
	
	/// <summary>
	/// Runs on the first game frame after InitView. A normal game computes the real state through
	/// UpdateState, while a replay forces ReadyForInput and blocks the AI. The GUI update, save,
	/// ready-state signal and timer launch follow the same pattern FinishProcessing uses after
	/// every turn.
	/// </summary>
	void InitialStateUpdate()
	{
		if (!stateUpdated)
		{
			if (!Combat.ReplayMode)
			{
				UpdateState();
			}
			else
			{
				state.SetCurrentState(GameStates.ReadyForInput);
				aiAllowed = false;
			}
			
			stateUpdated = true;
			
			Debug.Log("State was updated first time " + (GameStates)state.GetCurrentState());
			UpdateGUI();
			gameController.SaveGame();
			AllowAI();
			
			Combat.PlayerManager.SetReadyStateOn();
			
			StartCoroutine(LaunchTimer());
		}
	}
	
	/// <summary>
	/// The transitions form two loops from ReadyForInput. The own-action loop goes ActionSent to
	/// WaitingForResults, then ProcessResults to ProcessingResults, then ProcessingDone back to
	/// ReadyForInput, with ActionRefused as a shortcut back. The enemy loop goes EnemyTurnStarted
	/// to ProcessingEnemyResults, then EnemyTurnDone back. Input is only accepted in ReadyForInput.
	/// </summary>
	void InitStates()
	{
		state = new FiniteStateMachine();
		state.AddState(GameStates.ReadyForInput);
		state.AddState(GameStates.WaitingForResults);
		state.AddState(GameStates.ProcessingResults);
		state.AddState(GameStates.ProcessingEnemyResults);
		
		state.AddStateTransition(GameStates.ReadyForInput, GameStates.WaitingForResults, GameTransitions.ActionSent);
		state.AddStateTransition(GameStates.ReadyForInput, GameStates.ProcessingEnemyResults, GameTransitions.EnemyTurnStarted);
		state.AddStateTransition(GameStates.ProcessingEnemyResults, GameStates.ReadyForInput, GameTransitions.EnemyTurnDone);
		state.AddStateTransition(GameStates.WaitingForResults, GameStates.ProcessingResults, GameTransitions.ProcessResults);
		state.AddStateTransition(GameStates.WaitingForResults, GameStates.ReadyForInput, GameTransitions.ActionRefused);
		state.AddStateTransition(GameStates.ProcessingResults, GameStates.ReadyForInput, GameTransitions.ProcessingDone);

		state.SetCurrentState(GameStates.ReadyForInput);
		
		state.onStateChange += OnStateChange;
	}
	
	/// <summary>
	/// Creates the containers, then a ball for every living green and red unit and for every unit
	/// the model lists as white.
	/// </summary>
	void InitUnits()
	{
		CreateContainers();
		
		greenPlayer = Combat.PlayerManager.GetPlayerByTag("green");
		redPlayer = Combat.PlayerManager.GetPlayerByTag("red");
		ArrayList greens = model.GetAlifeUnitsForPlayer(greenPlayer);
		ArrayList reds = model.GetAlifeUnitsForPlayer(redPlayer);
		ArrayList whites = model.GetWhiteUnits();
		
		InitUnits(greens);
		InitUnits(reds);
		InitUnits(whites);
	}
	
	void CombineUnits()
	{
	}
	
	/// <summary>
	/// Each new ball gets its mode and view refreshed right away; it stays at the origin until
	/// UpdatePosedObjects or an event handler positions it.
	/// </summary>
	void InitUnits(ArrayList units)
	{
		for (int i = 0; i < units.Count; i++)
		{
			MonsterBallUnit unit = units[i] as MonsterBallUnit;
			
			BallView bv;
			InitUnit(unit, out bv);
			bv.UpdateMode();
			bv.UpdateView();
		}
	}
	
	/// <summary>
	/// White mode wins over ownership; after that an owner tagged "green" gets the green prefab and
	/// any other tag gets the red one.
	/// </summary>
	GameObject GetBallPrefab(MonsterBallUnit unit)
	{
		if (unit.Mode == MonsterBallUnitMode.White)
		{
			return whiteBallPrefab;
		}
		
		if (unit.Owner.Tag == "green")
		{
			return greenBallPrefab;
		}
		else
		{
			return redBallPrefab;
		}
	}

	/// <summary>
	/// Uses the same rule as GetBallPrefab, so a ball's colour always matches its container.
	/// </summary>
	GameObject GetBallContainer(MonsterBallUnit unit)
	{
		if (unit.Mode == MonsterBallUnitMode.White)
		{
			return whiteContainer;
		}
		
		if (unit.Owner.Tag == "green")
		{
			return greenContainer;
		}
		else
		{
			return redContainer;
		}
	}
	
	/// <summary>
	/// Instantiates at the origin with identity rotation, parents the ball under its container,
	/// names it after the unit, and registers it by unit id before InitBall runs. The prefab must
	/// carry a BallView and the containers must already exist.
	/// </summary>
	GameObject InitUnit(MonsterBallUnit unit, out BallView bv)
	{
		GameObject prefab = GetBallPrefab(unit);
		GameObject container = GetBallContainer(unit);
		
		GameObject obj = (GameObject)Instantiate(prefab, Vector3.zero, new Quaternion(0, 0, 0, 1));
		
		obj.transform.parent = container.transform;
		
		obj.name = unit.Name;
		bv = (BallView)obj.GetComponent(typeof(BallView));
		
		bv.SetBallsView(this);
		ballObjects[unit.Id] = obj;
		bv.InitBall(unit);

		return obj;
	}
	
	/// <summary>
	/// Shows the waiting overlay for every state except ReadyForInput. In multiplayer, entering
	/// ReadyForInput before the player manager is ready leaves the overlay up; LaunchTimer clears
	/// it once readiness arrives.
	/// </summary>
	public void OnStateChange(int f, int t)
	{
		GameStates from = (GameStates)f;
		GameStates to = (GameStates)t;
		
		if (to == GameStates.ReadyForInput)
		{
			if (Combat.CombatType == CombatTypes.Multiplayer)
			{
				if (!Combat.PlayerManager.ReadyState)
				{
					return;
				}
			}
			
			gameMenu.SendMessage("SetWaiting", false);
		}
		else
		{
			gameMenu.SendMessage("SetWaiting", true);
		}
	}
	
	/// <summary>
	/// Destroys only the GameObject and leaves the ballObjects table unchanged.
	/// </summary>
	public void BallKilled(GameObject ball)
	{
        Destroy(ball);
	}
	
	/// <summary>
	/// Clicks count only while the combat is running and the machine is in ReadyForInput. With
	/// nothing selected, a tile holding a ball tries to select that ball, and SelectBall may refuse
	/// it; with a selection, the click is treated as a target.
	/// </summary>
	private void TileClicked(GridTile tile)
	{
		if (Combat.State != CombatState.Game)
		{
			return;
		}
		
		if (state.GetCurrentState() != (int)GameStates.ReadyForInput)
		{
			return;
		}
		
		TileModel tm = model.Grid.GetTile(tile.GetId());
		
		if (selectedBall == null)
		{
			if (tile.GetPosedObject() != null)
			{
				MonsterBallUnit unit = model.GetUnit(tm.UnitId);
				SelectBall(unit);
			}
		}
		else
		{
			ProcessTileClick(selectedBall, tm);
		}
	}
	
	/// <summary>
	/// In single-click mode the move goes straight to the controller, which either answers through
	/// ProcessActionResult or refuses through UnitActionRefused.
	/// </summary>
	private void ProcessTileClick(MonsterBallUnit selectedBall, TileModel tileModel)
	{
		if (!doubleClickSystem)
		{
			MoveToTile(selectedBall, tileModel);
		}
		else
		{
			if (clickedTile == null)
			{
				// With nothing clicked yet in double-click mode, a bazooka ball can target an
				// enemy-occupied tile and clicking its own tile deselects it; other tiles are
				// ignored.
				if (selectedBall.Mode == MonsterBallUnitMode.Bazooka)
				{
					if (SetBazookaSelection(tileModel))
					{
						clickedTile = tileModel;
					}
					else
					{
						if (tileModel.Id == selectedBall.TileId)
						{
							Sounds.Instance.PlayDeselectBall();
							StopIdleAnimation();
							ClearSelection();
						}
					}
				}
				else
				{
					// Other balls preview a path to any non-fortress tile within reach, and any
					// other tile cancels the selection.
					if (tileModel.Type != (int)TileType.Fortress && InstantShowPath(tileModel))
					{
						clickedTile = tileModel;
					}
					else
					{
						Sounds.Instance.PlayDeselectBall();
						StopIdleAnimation();
						ClearSelection();
					}
				}
			}
			else
			{
				// A second click on the same tile confirms. A click on another tile clears the
				// pending one and is handled again as a first click, which recurses only one level
				// because clickedTile is then null.
				if (tileModel == clickedTile)
				{
					MoveToTile(selectedBall, tileModel);
				}
				else
				{
					clickedTile = null;
					ProcessTileClick(selectedBall, tileModel);
				}
			}
		}
	}
	
	/// <summary>
	/// Refuses white units, fortress-mode units and units the turn controller will not let move. A
	/// bazooka ball highlights enemy tiles. Other balls compute paths within their AP, highlight
	/// the reachable tiles and start an idle animation.
	/// </summary>
	private void SelectBall(MonsterBallUnit ballUnit)
	{
		if (Combat.State != CombatState.Game)
		{
			return;
		}
		
		if (ballUnit.Mode == MonsterBallUnitMode.White)
		{
			return;
		}
		
		if (ballUnit.Mode == MonsterBallUnitMode.Fortress)
		{
			return;
		}
		
		if (!Combat.TurnController.UnitCanGo(ballUnit))
		{
			return;
		}
		
		Sounds.Instance.PlaySelectBall();
		
		selectedBall = ballUnit;
		
		if (selectedBall.Mode == MonsterBallUnitMode.Bazooka)
		{
			SelectBazookaTiles();
		}
		else
		{
			PrecalculatePaths();
			SelectTiles();
			PlayIdleAnimation();
		}
	}
	
	/// <summary>
	/// Returns null for a unit with no registered ball, since the Hashtable indexer yields null for
	/// a missing key.
	/// </summary>
	public GameObject GetBallObject(MonsterBallUnit unit)
	{
		return ballObjects[unit.Id] as GameObject;
	}
	
	/// <summary>
	/// Linear scan that skips the unit itself, dead units, white units and units with the same
	/// owner. The strict comparison keeps the first unit found at a tied distance. Returns null
	/// when no enemy remains.
	/// </summary>
	public GameObject GetNearestEnemyObject(MonsterBallUnit unit)
	{
		MonsterBallUnit nearestUnit = null;
		int nearestDistance = int.MaxValue;
		
		foreach (MonsterBallUnit u in model.Units)
		{
			if (u == unit)
			{
				continue;
			}
			
			if (u.IsDead())
			{
				continue;
			}
			
			if (u.Mode == MonsterBallUnitMode.White)
			{
				continue;
			}
			
			if (u.OwnerId == unit.OwnerId)
			{
				continue;
			}
			
			int dist = model.Grid.GetTile(u.TileId).Distance(model.Grid.GetTile(unit.TileId));
			
			if (dist < nearestDistance)
			{
				nearestDistance = dist;
				nearestUnit = u;
			}
		}
		
		if (nearestUnit != null)
		{
			return GetBallObject(nearestUnit);
		}
		
		return null;
	}
	
	/// <summary>
	/// The transition comes before the action is sent so that a result or refusal finds the machine
	/// in WaitingForResults. StopIdleAnimation must run before ClearSelection, which nulls
	/// selectedBall.
	/// </summary>
	private void MoveToTile(MonsterBallUnit unit, TileModel tile)
	{
		if (Combat.State == CombatState.Game)
		{
			StopIdleAnimation();
			
			state.ApplyTransition(GameTransitions.ActionSent);
			
			gameController.UnitAction(unit, tile);
			
			ClearSelection();
		}
	}
	
	/// <summary>
	/// PerformReplay starts this on every frame spent in ReadyForInput; applying ActionSent at once
	/// moves the machine out of that state, so only one replay step starts per ready period.
	/// </summary>
	private IEnumerator ReplayAction()
	{
		if (Combat.State == CombatState.Game)
		{
			state.ApplyTransition(GameTransitions.ActionSent);
			
			yield return new WaitForSeconds(replayModeDelay);
			
			try
			{
				Combat.ActionResolver.PerformReplayAction();
			}
			catch (Exception e)
			{
				Debug.Log(e.Message + " " + e.StackTrace);
			}
		}
	}
	
	/// <summary>
	/// Returns true only when the end-of-turn request was sent. It is refused during replay,
	/// outside the running game, outside ReadyForInput, and for manual calls within one realtime
	/// second of the last accepted one. Example: accepted at 9.4 s, manual call at 10.0 s gives 0.6
	/// &lt; 1, so false. Automatic calls skip the one-second check but still update the timestamp.
	/// </summary>
	public bool NextTurn(bool auto)
	{
		if (Combat.ReplayMode)
		{
			return false;
		}
		
		if (Combat.State == CombatState.Game)
		{
			if (state.GetCurrentState() != (int)GameStates.ReadyForInput)
			{
				return false;
			}
			
			if (!auto)
			{
				if (Time.realtimeSinceStartup - lastNextTurnTime < 1.0f)
				{
					return false;
				}
			}
			
			lastNextTurnTime = Time.realtimeSinceStartup;
			
			Debug.Log("Sending next turn");
			StopIdleAnimation();
			state.ApplyTransition(GameTransitions.ActionSent);
			gameController.NextPlayer();
			ClearSelection();
			
			return true;
		}
		
		return false;
	}

    /// <summary>
    /// The list must hold at least one event, because events[0] is read. A missed attack or illegal
    /// move as the first event returns the machine to ReadyForInput through both transitions
    /// without playing anything, and leaves the ready state and turn timer untouched. Otherwise
    /// readiness is dropped, the timer stops and the event chain starts.
    /// </summary>
    public void ProcessActionResult(IAction action, ArrayList events)
    {
        state.ApplyTransition(GameTransitions.ProcessResults);
		
		if (events[0] is AttackMissedEvent || events[0] is MoveIllegalEvent)
		{
			state.ApplyTransition(GameTransitions.ProcessingDone);
			Debug.Log("Illegal operation! " + action + " " + ((BaseAction)action).GetXml(true));
			gameMenu.SendMessage("SetWaiting", false);
			Sounds.Instance.PlayDeselectBall();
			return;
		}

		Combat.PlayerManager.SetReadyStateOff();
		turnTimerStarted = false;

		SetProcessingAction(action, events);
		ProcessNextEvent();
    }
	
	/// <summary>
	/// Must be called before the first ProcessNextEvent of a list, since it resets the index to -1.
	/// </summary>
	private void SetProcessingAction(IAction action, ArrayList events)
	{
		processingAction = action;
		processingEvents = events;
		currentProcessingEvent = -1;
	}
	
	/// <summary>
	/// Events that name no delay ask for half a second.
	/// </summary>
	private void ProcessNextEvent()
	{
		ProcessNextEvent(0.5f);
	}
	
	/// <summary>
	/// Keeps the largest requested delay for FinishProcessing. Example: requests of 0.5, 4.5 and
	/// 1.0 leave 4.5. It then moves to the next event, or starts the finishing coroutine once the
	/// index passes the end or when no list was set.
	/// </summary>
	private void ProcessNextEvent(float delay)
	{
		if (delay > delayBeforeFinish)
		{
			delayBeforeFinish = delay;
		}
		
		currentProcessingEvent++;
		
		if (processingEvents != null)
		{
			if (currentProcessingEvent < processingEvents.Count)
			{
				IResultEvent curEvt = processingEvents[currentProcessingEvent] as IResultEvent;
				ProcessEvent(curEvt);
			}
			else
			{
				StartCoroutine(FinishProcessing());
			}
		}
		else
		{
			StartCoroutine(FinishProcessing());
		}
	}
	
	/// <summary>
	/// After the optional iPhoneMode wait, there are three steps 0.1 s apart: switch off tile
	/// animations, re-pose balls and refresh tile objects, then refresh balls and the state
	/// machine, update the GUI, and save and release the AI while the game is still running. Each
	/// step has its own try block, so a failure in one step does not skip the later steps, and
	/// readiness and the timer launch happen regardless.
	/// </summary>
	private IEnumerator FinishProcessing()
	{
		if (iPhoneMode)
		{
			if (delayBeforeFinish != -1.0f)
			{
				yield return new WaitForSeconds(delayBeforeFinish);
			}
		}

		try
		{
			delayBeforeFinish = -1.0f;
			DisableAnimations();
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message + " " + e.StackTrace);
		}
		
		yield return new WaitForSeconds(0.1f);
		
		try
		{
			UpdateView();
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message + " " + e.StackTrace);
		}
		
		yield return new WaitForSeconds(0.1f);

		try
		{
			UpdateBalls();
			UpdateState();
			UpdateGUI();
			
			if (Combat.State == CombatState.Game)
			{
				gameController.SaveGame();
				AllowAI();
			}
			else
			{
				aiAllowed = false;
			}
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message + " " + e.StackTrace);
		}
		
		Combat.PlayerManager.SetReadyStateOn();
		
		StartCoroutine(LaunchTimer());
	}
	
	/// <summary>
	/// In multiplayer it polls readiness every 0.2 s before going on. If the game is still running,
	/// the waiting overlay is lifted when it is the local player's turn or in hotseat and tutorial
	/// modes, and the timer is started with its ownership flag.
	/// </summary>
	private IEnumerator LaunchTimer()
	{
		if (Combat.CombatType == CombatTypes.Multiplayer)
		{
			while (!Combat.PlayerManager.ReadyState)
			{
				yield return new WaitForSeconds(0.2f);
			}
		}
		
		if (Combat.State == CombatState.Game)
		{
			bool my = Combat.TurnController.GetCurrentPlayer() == myPlayer;
			
			if (my || GameController.Mode == PlayerMode.Hotseat || GameController.Mode == PlayerMode.Tutorial)
			{
				gameMenu.SendMessage("SetWaiting", false);
			}
			
			InitTurnTimer(my);
		}
	}
	
	/// <summary>
	/// Only single-player changes the flag: the AI may act exactly when the local player cannot.
	/// Other modes leave aiAllowed as it is.
	/// </summary>
	private void AllowAI()
	{
		if (GameController.Mode == PlayerMode.SinglePlayer)
		{
			if (!Combat.TurnController.PlayerCanGo(myPlayer))
			{
				aiAllowed = true;
			}
			else
			{
				aiAllowed = false;
			}
		}
	}
	
	/// <summary>
	/// Returns from processing to ReadyForInput, then decides whose turn it is. If the local player
	/// cannot go, multiplayer and single-player enter ProcessingEnemyResults, while hotseat stays
	/// ready for the other person at the same screen. If the local player can go after an enemy
	/// phase, the machine returns to ReadyForInput.
	/// </summary>
	private void UpdateState()
	{
		state.ApplyTransition(GameTransitions.ProcessingDone);
		
		if (!Combat.TurnController.PlayerCanGo(myPlayer))
		{
			if (Combat.CombatType == CombatTypes.Multiplayer || GameController.Mode == PlayerMode.SinglePlayer)
			{
				state.ApplyTransition(GameTransitions.EnemyTurnStarted);
			}
		}
		else
		{
			if (state.GetCurrentState() == (int)GameStates.ProcessingEnemyResults)
			{
				state.ApplyTransition(GameTransitions.EnemyTurnDone);
			}
		}

		// In a live single-player combat the turn is passed automatically when the current player
		// has no legal move, except in the tutorial.
		if (Combat.CombatType == CombatTypes.SinglePlayer)
		{
			if (!Combat.ReplayMode)
			{
		    	if (Combat.State == CombatState.Game)
				{
					if (state.GetCurrentState() == (int)GameStates.ReadyForInput)
					{
						if (GameController.Mode != PlayerMode.Tutorial)
						{
							if (MBActionHelper.NoMoveAvaliable(model, Combat.TurnController.GetCurrentPlayer()))
							{
								NextTurn(true);
							}
						}
					}
				}
			}
		}
		
		// In the tutorial, player id 2 always passes at once; any other player's ready state tells
		// the tutorial manager that a turn has finished.
		if (GameController.Mode == PlayerMode.Tutorial)
		{
			if (state.GetCurrentState() == (int)GameStates.ReadyForInput)
			{
				if (Combat.TurnController.GetCurrentPlayer().Id == 2)
				{
					NextTurn(true);
				}
				else
				{
					TutorialManager.Instance.TurnFinished();
				}
			}
		}
	}
	
	/// <summary>
	/// When the turn passes to the AI's player in single-player, its previous decision is cleared
	/// so ProcessAI asks for a fresh one.
	/// </summary>
	public void OnPlayerTurn(Player pl, bool forced)
	{
		if (GameController.Mode == PlayerMode.SinglePlayer && pl == GameController.AI.Player)
		{
				GameController.AI.ClearDecision();
		}
	}
	
	/// <summary>
	/// Every launch restarts the countdown from the full limit.
	/// </summary>
	private void InitTurnTimer(bool my)
	{
		myTimer = my;
		turnTimer = GameController.TurnLimitTime;
		turnTimerStarted = true;
	}
	
	/// <summary>
	/// A limit of zero or less turns the timer off. When the local timer reaches zero,
	/// NextTurn(true) is called; if that is refused, the timer stays started and the call is
	/// retried on every frame. Example: with a 30 s limit, the turn is passed on the first frame
	/// after 30 s of scaled time have run. An opponent's expired timer only keeps counting below
	/// zero.
	/// </summary>
	private void UpdateTurnTimer()
	{
		if (turnTimerStarted)
		{
			if (GameController.TurnLimitTime > 0)
			{
				turnTimer -= Time.deltaTime;
				
				if (turnTimer <= 0.0f)
				{
					if (myTimer)
					{
						bool done = NextTurn(true);
						
						if (done)
						{
							turnTimerStarted = false;
						}
					}
				}
			}
		}
	}
	
	private void AnimateCloning(UnitSplittedEvent e)
	{
		StartCoroutine(CloningCoroutine(e));		
	}
	
	/// <summary>
	/// Timeline: at 0 s the ball is lifted onto the clone tile and both ball and tile swallow; at 1
	/// s the tile processes; at 3.5 s it stops; at 4.0 s the new ball is created. The split event
	/// is stored for both unit ids so that the next attack or catapult of either unit first spits
	/// its ball out. The chain advances with a 1 s delay.
	/// </summary>
	private IEnumerator CloningCoroutine(UnitSplittedEvent splittedEvent)
	{
		GameObject ball = null;
		
		GameObject tileObject = null;
		
		try
		{
			Sounds.Instance.PlayDuplicatorMachine();
			
			GridTile gt = grid.GetTile(splittedEvent.SplitTileId);
			tileObject = gt.GetTileObject();
			
			tileObject.SendMessage("EnableAnimations");
			
			MonsterBallUnit oldUnit = splittedEvent.Unit;
			ball = GetBallObject(oldUnit);
						
			AjustObjectPosition(ball, gt, TileType.Clone);
			
			BallView bball = ball.GetComponent("BallView") as BallView;
			// The swallowed ball is told not to send its callback.
			bball.SendCallback = false;
			
			ball.SendMessage("AnimateSwallow");
			tileObject.SendMessage("AnimateSwallow");
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}
		
		yield return new WaitForSeconds(1.0f);
		
		try
		{
			tileObject.SendMessage("AnimateProcessing");
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}

		yield return new WaitForSeconds(2.5f);
				
		try
		{
			tileObject.SendMessage("StopProcessing");
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}
		
		yield return new WaitForSeconds(0.5f);
		
		try
		{
			GameObject newBall = InitUnit(splittedEvent.NewUnit, out BallView bv);
			AddBallToUpdate(newBall);
			AddBallToUpdate(ball);
			
			AddBehindEvent(splittedEvent.Unit.Id, splittedEvent);
			AddBehindEvent(splittedEvent.NewUnit.Id, splittedEvent);
			
			ProcessNextEvent(1.0f);
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}
	}
	
	/// <summary>
	/// The tile plays its spit animation first, and 0.2 s later the ball takes its split size and
	/// appears at the exit position.
	/// </summary>
	private IEnumerator AnimateSpit(GameObject ball, GameObject tileObject, Vector3 pos, int size)
	{
		try
		{
			tileObject.SendMessage("AnimateSpit");
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}

		yield return new WaitForSeconds(0.2f);
		
		try
		{
			ball.SendMessage("SetScale", size);
			ball.transform.position = pos;
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}
	}
	
	/// <summary>
	/// Only clone splits spit; the ball appears 5.5 units above the tile object's position.
	/// </summary>
	private void DoSpitBall(GameObject ball, UnitSplittedEvent splittedEvent)
	{
		if (!splittedEvent.Clone)
		{
			return;
		}
		
		GameObject spitTileObject = grid.GetTile(splittedEvent.SplitTileId).GetTileObject();
		Vector3 spitPos = grid.GetTile(splittedEvent.SplitTileId).GetObjectPosition();
		
		Vector3 plusPos = new Vector3(0, 5.5f, 0);
		
		Vector3 pos = spitPos + plusPos;
		
		StartCoroutine(AnimateSpit(ball, spitTileObject, pos, splittedEvent.Size));
	}
	
	private void AnimateSplitting(UnitSplittedEvent e)
	{
		StartCoroutine(SplittingCoroutine(e));		
	}
	
	/// <summary>
	/// Waits 0.7 s for the tile's split animation to start, then splits. The slice sound plays even
	/// if the split threw.
	/// </summary>
	private IEnumerator SplittingCoroutine(UnitSplittedEvent splittedEvent)
	{
		yield return new WaitForSeconds(0.7f);
		
		try
		{
			UsualSplitting(splittedEvent);
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}
		
		Sounds.Instance.PlayBallSlice();
	}
	
	/// <summary>
	/// A SplitTileId of -1 means no tile. At the grid edge a missing left or right neighbour falls
	/// back to the split tile itself. A split that is not after a merge needs a real tile, because
	/// its positions are read from it.
	/// </summary>
	private void UsualSplitting(UnitSplittedEvent splittedEvent)
	{
		MBTileModel tile = null;
		MBTileModel leftTile = null;
		MBTileModel rightTile = null;
		
		if (splittedEvent.SplitTileId != -1)
		{
			tile = model.Grid.GetTile(splittedEvent.SplitTileId) as MBTileModel;
			leftTile = model.Grid.GetLeft(tile) as MBTileModel;
			rightTile = model.Grid.GetRight(tile) as MBTileModel;
			
			if (leftTile == null)
			{
				leftTile = tile;
			}
			
			if (rightTile == null)
			{
				rightTile = tile;
			}
		}
		
		MonsterBallUnit newUnit = splittedEvent.NewUnit;
		BallView bv;
		GameObject newBall = InitUnit(newUnit, out bv);
		MonsterBallUnit oldUnit = splittedEvent.Unit;
		GameObject ball = GetBallObject(oldUnit);
		
		AddBallToUpdate(newBall);
		AddBallToUpdate(ball);
		
		newBall.SendMessage("SetScale", splittedEvent.Size);
		
		// After a merge, the new ball starts inside the old one while the old one shrinks; this
		// branch does not advance the chain itself.
		if (splittedEvent.AfterMerge)
		{
			newBall.transform.position = ball.transform.position;
			ball.SendMessage("AnimateScaleDown", splittedEvent.Size);
		}
		else
		{
			// Otherwise both balls take the new size and move 20% of the way toward the left and
			// right neighbours. Example: start (0,0,0) and left neighbour (-10,0,0) put the old
			// ball at (-2,0,0).
			ball.SendMessage("SetScale", splittedEvent.Size);
			
			Vector3 startPos = grid.GetTile(tile.Id).GetObjectPosition();
			Vector3 leftPos = Vector3.Lerp(startPos, grid.GetTile(leftTile.Id).GetObjectPosition(), 0.2f);
			Vector3 rightPos = Vector3.Lerp(startPos, grid.GetTile(rightTile.Id).GetObjectPosition(), 0.2f);
			
			ball.transform.position = leftPos;
			newBall.transform.position = rightPos;
			
			ProcessNextEvent();
		}
	}
	
	private void AnimateExplosionTile(ExplosionTileEvent evt)
	{
		StartCoroutine(ExplosionTileCoroutine(evt));
	}
	
	/// <summary>
	/// Timeline: animations are enabled at 0 s, the tile activates with sound at 0.5 s, launches at
	/// 1.5 s and explodes at 3.5 s. At the explosion, every hit ball returns to normal mode,
	/// shrinks to 0.001 scale and is queued for update. The chain then advances with a 4.5 s finish
	/// delay, and the tile deactivates 1.5 s later while the later events play.
	/// </summary>
	private IEnumerator ExplosionTileCoroutine(ExplosionTileEvent evt)
	{
		GameObject obj = null;

		try
		{
			MBTileModel tile = evt.Tile;
			
			obj = grid.GetTile(tile.Id).GetTileObject();
			obj.SendMessage("EnableAnimations");
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}

		yield return new WaitForSeconds(0.5f);
		
		try
		{
			Sounds.Instance.PlayMissilesBall();
			
			obj.SendMessage("Activate");
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}
		
		yield return new WaitForSeconds(1.0f);

		try
		{
			obj.SendMessage("Launch");
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}
		
		yield return new WaitForSeconds(2.0f);
		
		try
		{
			obj.SendMessage("Explosion");
			
			foreach (MonsterBallUnit killed in evt.ExplodedUnits)
			{
				GameObject killedObj = GetBallObject(killed);
				killedObj.SendMessage("SetNormalMode");
				killedObj.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);
				AddBallToUpdate(killedObj);
			}
			
			ProcessNextEvent(4.5f);
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}
		
		yield return new WaitForSeconds(1.5f);
		
		try
		{
			obj.SendMessage("Deactivate");
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}
	}
	
	/// <summary>
	/// If the unit has a stored cloning split, its ball is spat out first and the catapult waits
	/// 0.2 s. With a catapult tile, the ball is lifted to catapult height and the CatapultView
	/// throws it toward the target unit's ball; if that throws, for example when no CatapultView or
	/// target ball exists, the ball animates the catapult itself. A CatapultId of -1 always uses
	/// the ball's own animation.
	/// </summary>
	private IEnumerator AnimateCatapult(CatapultEvent e)
	{
		GameObject ball = null;
		BallView bball = null;
		bool spitting = false;
		
		try
		{
			ball = GetBallObject(e.Unit);
			bball = ball.GetComponent("BallView") as BallView;
			
			AddBallToUpdate(ball);
			
			spitting = false;
			
			if (LookBehindForEvent(e.Unit.Id, typeof(UnitSplittedEvent)))
			{
				DoSpitBall(ball, UseBehindEvent(e.Unit.Id) as UnitSplittedEvent);
				spitting = true;
			}
		}
		catch (Exception ex)
		{
			Debug.Log("Error in coroutine: " + ex.Message);
		}
		
		if (spitting)
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		try
		{
			if (e.CatapultId != -1)
			{
				GridTile catapultTile = grid.GetTile(e.CatapultId);
				
				AjustObjectPosition(ball, catapultTile, TileType.Catapult);
				
				GameObject tileObject = catapultTile.GetTileObject();
				Sounds.Instance.PlayBasketLand();
				
				tileObject.SendMessage("EnableAnimations");

				CatapultView cv = null;
				GameObject newtrg = null;
				
				try
				{
					cv = tileObject.GetComponent(typeof(CatapultView)) as CatapultView;
					newtrg = GetBallObject(e.TargetUnit);
					
					cv.AnimateCatapult(newtrg.transform.position, ball);
				}
				catch
				{
					Debug.Log("ERROR trying to catapult: " + newtrg + " " + cv);
					bball.AnimateCatapult(e);
				}
			}
			else
			{
				bball.AnimateCatapult(e);
			}
		}
		catch (Exception ex)
		{
			Debug.Log("Error in coroutine: " + ex.Message);
		}
	}
	
	/// <summary>
	/// Spits a pending cloned attacker first, then plays one animation by result. Merge is tested
	/// on its own because the if/else chain below covers only Success, Fail and Draw; a result
	/// outside these four starts no animation. The chain is advanced by the animation, not here.
	/// </summary>
	private IEnumerator AnimateAttack(AttackEvent thisEvent)
	{
		GameObject attacker = null;
		GameObject defender = null;
		BallView ba = null;
		bool spitting = false;
		
		try
		{
			attacker = GetBallObject(thisEvent.Attacker);
			defender = GetBallObject(thisEvent.Defender);
			AddBallToUpdate(defender);
			AddBallToUpdate(attacker);
			
			ba = attacker.GetComponent("BallView") as BallView;
			
			spitting = false;
			if (LookBehindForEvent(thisEvent.Attacker.Id, typeof(UnitSplittedEvent)))
			{
				DoSpitBall(attacker, UseBehindEvent(thisEvent.Attacker.Id) as UnitSplittedEvent);
				spitting = true;
			}
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}
		
		if (spitting)
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		try
		{
			if (thisEvent.Result == AttackResult.Merge)
			{
				ba.AnimateMerge(defender, thisEvent);
			}
			
			if (thisEvent.Result == AttackResult.Success)
			{
				ba.AnimateAttackOK(defender, thisEvent);
			}
			else if (thisEvent.Result == AttackResult.Fail)
			{
				ba.AnimateAttackFail(defender, thisEvent);
			}
			else if (thisEvent.Result == AttackResult.Draw)
			{
				ba.AnimateAttackDraw(defender, thisEvent);
			}
		}
		catch (Exception e)
		{
			Debug.Log("Error in coroutine: " + e.Message);
		}
		
	}
	
	/// <summary>
	/// Polls every 0.1 s until the revealed tile's combiner reports it has started, then moves on
	/// to the next event.
	/// </summary>
	private IEnumerator WaitForSecretTile(AnimationDisabledCombiner adc)
	{
		while (!adc.Started)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		ProcessNextEvent();
	}
	
	/// <summary>
	/// A later registration for the same type replaces the earlier handler.
	/// </summary>
	private void AddEventHandler(Type evtType, EventHandler handler)
	{
		eventHandlers[evtType] = handler;
	}
	
	/// <summary>
	/// The table is rebuilt on every InitView. Each event type has exactly one handler, and an
	/// unlisted type is skipped by ProcessEvent.
	/// </summary>
	private void AddEventHandlers()
	{
		eventHandlers.Clear();
		AddEventHandler(typeof(MoveOKEvent), MoveOKEventHandler);
		AddEventHandler(typeof(AttackEvent), AttackEventHandler);
		AddEventHandler(typeof(BazookaEvent), BazookaEventHandler);
		AddEventHandler(typeof(UnitRuptureEvent), UnitRuptureEventHandler);
		AddEventHandler(typeof(UnitSplittedEvent), UnitSplittedEventHandler);
		AddEventHandler(typeof(ExplosionTileEvent), ExplosionTileEventHandler);
		AddEventHandler(typeof(BallAddedEvent), BallAddedEventHandler);
		AddEventHandler(typeof(CatapultEvent), CatapultEventHandler);
		AddEventHandler(typeof(SecretRevealEvent), SecretRevealEventHandler);
		AddEventHandler(typeof(CoughEvent), CoughEventHandler);
		AddEventHandler(typeof(BaseCaptureEvent), BaseCaptureEventHandler);
		AddEventHandler(typeof(ExtraTurnEvent), ExtraTurnEventHandler);
		AddEventHandler(typeof(TileRefusedEvent), TileRefusedEventHandler);
		AddEventHandler(typeof(OnTileEvent), OnTileEventHandler);
		AddEventHandler(typeof(SicknessEvent), SicknessEventHandler);
		AddEventHandler(typeof(FortressTileEvent), FortressTileEventHandler);
		AddEventHandler(typeof(NextTurnEvent), NextTurnEventHandler);
		AddEventHandler(typeof(CameraAnimationEvent), CameraAnimationEventHandler);
		AddEventHandler(typeof(TimeScaleEvent), TimeScaleEventHandler);
	}

	/// <summary>
	/// Picks where to spawn the camera prefab. A ParentTileId of 0 means the scene's /Bedroom
	/// object; otherwise the tile's object is used, then the ball posed on it, then /Bedroom. A
	/// prefab name that Resources cannot load is skipped. The chain advances at once, so the camera
	/// animation runs alongside later events.
	/// </summary>
	private void CameraAnimationEventHandler(IResultEvent evt)
	{
		CameraAnimationEvent cae = evt as CameraAnimationEvent;
		
		Vector3 position;
		
		if (cae.ParentTileId != 0)
		{
			var obj = grid.GetTile(cae.ParentTileId).GetTileObject();
			if (obj == null)
			{
				obj = grid.GetTile(cae.ParentTileId).GetPosedObject();
				if (obj == null)
				{
					var defaultParent = GameObject.Find("/Bedroom");
					position = defaultParent.transform.position;
				}
				else
				{
					position = obj.transform.position;
				}
			}
			else
			{
				position = obj.transform.position;
			}
		}
		else
		{
			var defaultParent = GameObject.Find("/Bedroom");
			position = defaultParent.transform.position;
		}
		
		var res = Resources.Load(cae.CameraPrefab) as GameObject;
		if (res != null)
		{
			GameObject inst = (GameObject)Instantiate(res, position, Quaternion.identity);
			inst.transform.Rotate(new Vector3(0, cae.PrefabRotation, 0));
		}
		
		ProcessNextEvent();
	}
	
	/// <summary>
	/// Time.timeScale is global and scales every WaitForSeconds here as well as the turn timer's
	/// deltaTime. Example: 0.5 doubles every coroutine pause. The NextTurn debounce uses realtime
	/// and is unaffected.
	/// </summary>
	private void TimeScaleEventHandler(IResultEvent evt)
	{
		TimeScaleEvent tse = evt as TimeScaleEvent;
		Time.timeScale = tse.TimeScale;
		ProcessNextEvent();
	}
	
	/// <summary>
	/// The attack coroutine, or the ball animation it starts, is left to advance the chain.
	/// </summary>
	private void AttackEventHandler(IResultEvent evt)
	{
		AttackEvent thisEvent = evt as AttackEvent;
		StartCoroutine(AnimateAttack(thisEvent));
	}
	
	/// <summary>
	/// Does not advance the chain; the bazooka shot animation on the ball view has to end it.
	/// </summary>
	private void BazookaEventHandler(IResultEvent evt)
	{
		BazookaEvent thisEvent = evt as BazookaEvent;
		GameObject attacker = GetBallObject(thisEvent.Attacker);
		GameObject defender = GetBallObject(thisEvent.Defender);
		AddBallToUpdate(defender);
		AddBallToUpdate(attacker);
		
		BallView ba = attacker.GetComponent("BallView") as BallView;
		
		ba.AnimateBazookaShoot(defender);
	}
	
	/// <summary>
	/// Likewise, the rupture animation has to advance the chain.
	/// </summary>
	private void UnitRuptureEventHandler(IResultEvent evt)
	{
		UnitRuptureEvent thisEvent = evt as UnitRuptureEvent;
		GameObject ball = GetBallObject(thisEvent.Unit);
		BallView ba = ball.GetComponent("BallView") as BallView;
		ba.AnimateRupture();
	}
	
	/// <summary>
	/// A normal split animates its tile and then splits after a delay, while a clone split runs the
	/// longer cloning sequence. A split that follows a merge has no tile animation and splits
	/// immediately.
	/// </summary>
	private void UnitSplittedEventHandler(IResultEvent evt)
	{
		UnitSplittedEvent thisEvent = evt as UnitSplittedEvent;
		if (!thisEvent.AfterMerge)
		{
			GameObject tileObject = grid.GetTile(thisEvent.SplitTileId).GetTileObject();
			
			if (!thisEvent.Clone)
			{
				tileObject.SendMessage("EnableAnimations");
				tileObject.SendMessage("AnimateSplit");			
				AnimateSplitting(thisEvent);
			}
			else
			{
				AnimateCloning(thisEvent);
			}
		}
		else
		{
			UsualSplitting(thisEvent);
		}
	}
	
	private void ExplosionTileEventHandler(IResultEvent evt)
	{
		ExplosionTileEvent thisEvent = evt as ExplosionTileEvent;
		AnimateExplosionTile(thisEvent);
	}
	
	/// <summary>
	/// Only white units are posed on their tile right away, facing an enemy with a sound. Other
	/// added balls stay unplaced until UpdatePosedObjects runs at the end of processing.
	/// </summary>
	private void BallAddedEventHandler(IResultEvent evt)
	{
		BallAddedEvent bae = evt as BallAddedEvent;
		MonsterBallUnit unit = bae.Unit;
		BallView bv;
		GameObject ball = InitUnit(unit, out bv);
		AddBallToUpdate(ball);
		
		if (unit.Mode == MonsterBallUnitMode.White)
		{
			bv.UpdateMode();
			bv.UpdateView();
			MBTileModel tile = model.Grid.GetTile(unit.TileId) as MBTileModel;
			
			GridTile gd = grid.GetTile(tile.Id);
			
			gd.PoseObject(ball);
			
			AjustObjectPosition(ball, gd, tile.Type);
			bv.LookAtEnemy();
			Sounds.Instance.PlayPhantomAppears();
		}
		
		ProcessNextEvent();
	}
	
	private void CatapultEventHandler(IResultEvent evt)
	{
		CatapultEvent thisEvent = evt as CatapultEvent;
		
		StartCoroutine(AnimateCatapult(thisEvent));
	}
	
	/// <summary>
	/// A sickness tile is shown as a normal tile and the chain continues at once. Any other
	/// revealed type swaps the tile object, tags it, and waits for its AnimationDisabledCombiner to
	/// start before continuing.
	/// </summary>
	private void SecretRevealEventHandler(IResultEvent evt)
	{
		SecretRevealEvent sre = evt as SecretRevealEvent;
		
		if (sre.Type == TileType.Sickness)
		{
			(gameObject.GetComponent("GridView") as GridView).UpdateTileObjectToSpecified(sre.Tile, TileType.Normal);
			ProcessNextEvent();
		}
		else
		{
			(gameObject.GetComponent("GridView") as GridView).UpdateTileObjectToSpecified(sre.Tile, sre.Type);
			GameObject obj = grid.GetTile(sre.Tile.Id).GetTileObject();
			obj.tag = DontUpdateTag;
			
			AnimationDisabledCombiner adc = obj.GetComponent("AnimationDisabledCombiner") as AnimationDisabledCombiner;
			StartCoroutine(WaitForSecretTile(adc));
		}
	}
	
	/// <summary>
	/// Does not call ProcessNextEvent; the chain continues only if something later calls
	/// AnimationDone.
	/// </summary>
	private void BaseCaptureEventHandler(IResultEvent evt)
	{
		BaseCaptureEvent bce = evt as BaseCaptureEvent;
		GameObject obj = grid.GetTile(bce.TileId).GetTileObject();
		obj.SendMessage("Capture");
	}
	
	/// <summary>
	/// Queues the coughing ball for a view refresh and continues at once.
	/// </summary>
	private void CoughEventHandler(IResultEvent evt)
	{
		Sounds.Instance.PlayBallSick();
				
		CoughEvent ce = evt as CoughEvent;
		GameObject ball = GetBallObject(ce.Unit);
		AddBallToUpdate(ball);
		ProcessNextEvent();
	}
	
	/// <summary>
	/// A bazooka tile arms the ball and a normal tile turns it toward the enemy; other tile types
	/// only continue the chain.
	/// </summary>
	private void OnTileEventHandler(IResultEvent evt)
	{
		OnTileEvent ote = evt as OnTileEvent;
		
		if (ote.Type == TileType.Bazooka)
		{
			GameObject ball = GetBallObject(ote.Unit);
			ball.SendMessage("AddBazooka", true);
		}
		else if (ote.Type == TileType.Normal)
		{
			GameObject ball = GetBallObject(ote.Unit);
			ball.SendMessage("LookAtEnemy");
		}
		
		
		ProcessNextEvent();
	}
	
	/// <summary>
	/// Marks the ball sick and continues at once.
	/// </summary>
	private void SicknessEventHandler(IResultEvent evt)
	{
		SicknessEvent se = evt as SicknessEvent;
		
		GameObject ball = GetBallObject(se.Unit);
		ball.SendMessage("SetSickState");
		
		ProcessNextEvent();
	}
	
	/// <summary>
	/// Requests a 1.5 s finish delay so the fortress animation has time to play.
	/// </summary>
	private void FortressTileEventHandler(IResultEvent evt)
	{
        FortressTileEvent fte = evt as FortressTileEvent;
        if (fte.Activated)
        {
            ActivateFortress(fte.Tile);
        }
        else
        {
            DeactivateFortress(fte.Tile);
        }
        
        ProcessNextEvent(1.5f);
	}
    
    /// <summary>
    /// Quietly does nothing when the tile has no object or the object has no FortressView;
    /// DeactivateFortress below follows the same rule.
    /// </summary>
    void ActivateFortress(MBTileModel tile)
    {
		GameObject obj = grid.GetTile(tile.Id).GetTileObject();
        
        if (obj == null)
        {
            return;
        }
        
		FortressView fw = obj.GetComponent(typeof(FortressView)) as FortressView;
        
        if (fw == null)
        {
            return;
        }
        
        fw.AnimateActivation();
    }
    
    void DeactivateFortress(MBTileModel tile)
    {
		GameObject obj = grid.GetTile(tile.Id).GetTileObject();
        
        if (obj == null)
        {
            return;
        }
        
		FortressView fw = obj.GetComponent(typeof(FortressView)) as FortressView;
        
        if (fw == null)
        {
            return;
        }
        
        fw.AnimateDeactivation();
    }
	
	/// <summary>
	/// The clock animation gets a 3 s finish delay.
	/// </summary>
	private void ExtraTurnEventHandler(IResultEvent evt)
	{
		ExtraTurnEvent ete = evt as ExtraTurnEvent;
		GameObject obj = grid.GetTile(ete.TileId).GetTileObject();
		
		obj.SendMessage("EnableAnimations");
		obj.SendMessage("AnimateExtraTurn");
		
		Sounds.Instance.PlayClock();
		
		ProcessNextEvent(3);
	}

    private void TileRefusedEventHandler(IResultEvent evt)
    {
        Sounds.Instance.PlayTileRefuse();
        ProcessNextEvent();
    }

	/// <summary>
	/// Lets the AI reset its decision when the turn passes to it, then continues.
	/// </summary>
	private void NextTurnEventHandler(IResultEvent evt)
	{
		NextTurnEvent nte = evt as NextTurnEvent;
		OnPlayerTurn(nte.NewPlayer, nte.Forced);
		ProcessNextEvent();
	}
	
	/// <summary>
	/// An empty move continues at once. The moving ball is taken from the current action: the ball
	/// of a MoveAction, or else the attacker of an AttackAction, so the move before an attack
	/// animates the attacker. Any other action type leaves both casts null and throws. The move
	/// animation advances the chain.
	/// </summary>
	private void MoveOKEventHandler(IResultEvent evt)
	{
		MoveOKEvent thisEvent = evt as MoveOKEvent;
	
		if (thisEvent.MovePoints.Count == 0)
		{
			ProcessNextEvent();
			return;
		}
		
		MoveAction ma = processingAction as MoveAction;
		AttackAction aa = processingAction as AttackAction;
		
		MonsterBallUnit unit;
		
		if (ma != null)
		{
			unit = ma.Ball;
		}
		else
		{
			unit = aa.Attacker;
		}
		
		GameObject ball = GetBallObject(unit);
		BallView bv = ball.GetComponent("BallView") as BallView;
		AddBallToUpdate(ball);
		bv.AnimateMove(thisEvent);
	}

	/// <summary>
	/// An event type with no handler is logged and skipped, so an unknown event does not stop the
	/// chain.
	/// </summary>
	private void ProcessEvent(IResultEvent evt)
	{
		Debug.Log("Processing event " + evt);
		EventHandler handler = eventHandlers[evt.GetType()] as EventHandler;
		
		if (handler != null)
		{
			handler(evt);
		}
		else
		{
			Debug.Log("Event handler not found !! Event type: " + evt.GetType());
			ProcessNextEvent();
		}
	}
	
	/// <summary>
	/// One slot per unit id, so a later store overwrites an earlier one.
	/// </summary>
	private void AddBehindEvent(int id, IResultEvent evt)
	{
		lookBehindEvents[id] = evt;
	}
	
	/// <summary>
	/// Compares the exact type without using the slot up. Example: after a clone of unit 7, an
	/// AttackEvent by unit 7 finds the UnitSplittedEvent here, and UseBehindEvent then empties slot
	/// 7.
	/// </summary>
	private bool LookBehindForEvent(int id, Type evtType)
	{
		if (lookBehindEvents[id] != null && lookBehindEvents[id].GetType() == evtType)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns the stored event and empties the slot, so each stored event triggers at most one
	/// spit.
	/// </summary>
	private object UseBehindEvent(int id)
	{
		object evt = lookBehindEvents[id];
		lookBehindEvents[id] = null;
		
		return evt;
	}
	
	private void DumpUnits()
	{
		foreach (MonsterBallUnit un in model.Units)
		{
			Debug.Log("UNIT: " + un.Id + " " + un.TileId + " " + un.IsDead());
		}
	}
	
	/// <summary>
	/// Entry point for ball and tile views to advance the chain when their animation ends; this
	/// overload also raises the finish delay.
	/// </summary>
	public void AnimationDone(float delay)
	{
		ProcessNextEvent(delay);
	}
	
	public void AnimationDone()
	{
		ProcessNextEvent();
	}
	
	/// <summary>
	/// Does nothing in iPhoneMode, since those balls are rebuilt from the model anyway; otherwise
	/// the ball is added once.
	/// </summary>
	private void AddBallToUpdate(GameObject ball)
	{
		if (iPhoneMode)
		{
			return;
		}
		
		if (!ballsToUpdate.Contains(ball))
		{
			ballsToUpdate.Add(ball);
		}
	}
	
	/// <summary>
	/// Refreshes only the balls touched during this event list, then updates the mode of every
	/// living ball.
	/// </summary>
	private void UpdateBalls()
	{
		if (iPhoneMode)
		{
			return;
		}
		
		foreach (GameObject ball in ballsToUpdate)
		{
			ball.SendMessage("UpdateView");
		}
		
		ballsToUpdate.Clear();
		
		UpdateBallModes();
	}

	/// <summary>
	/// Every living unit is expected to have a registered ball; a missing one would throw here.
	/// </summary>
	private void UpdateBallModes()
	{
		foreach (MonsterBallUnit unit in model.Units)
		{
			if (unit.IsDead())
			{
				continue;
			}

			GameObject ball = GetBallObject(unit);
			ball.SendMessage("UpdateMode");
		}
	}
	
	/// <summary>
	/// The controller rejected the action sent by MoveToTile or NextTurn, so the machine goes back
	/// from WaitingForResults to ReadyForInput.
	/// </summary>
	public void UnitActionRefused()
	{
		Debug.Log("Controller refused the action");
        Sounds.Instance.PlayDeselectBall();
		state.ApplyTransition(GameTransitions.ActionRefused);
	}

	/// <summary>
	/// Clears highlights, cursor, hover tracking, the pending double-click tile and the drawn path,
	/// but only when a ball is selected.
	/// </summary>
	private void ClearSelection()
	{
		if (selectedBall != null)
		{
			DeselectTiles();
			ResetMouseCursor();
			DeselectBall();
			
			currentMouseHoverTile = null;
			mouseHoverTileChanged = false;
			clickedTile = null;
			pathRenderer.Clear();
		}
	}
	
	private void SelectTiles()
	{
		this.SelectTiles(null);
	}

	/// <summary>
	/// The ball's own tile is always highlighted. Each other tile is highlighted when its path has
	/// at most AP + 1 nodes, the path counting the start node. Example: AP 2 accepts a 3-node path
	/// of two steps. Empty paths are left out, and so is the excluded double-click target.
	/// </summary>
	private void SelectTiles(TileModel tileToExclude)
	{
		ArrayList tilesToSelect = new ArrayList();
		
		GridTile curTile = grid.GetTile(selectedBall.TileId);
		tilesToSelect.Add(curTile);
		
		foreach (int tileId in paths.Keys)
		{
			ArrayList path = paths[tileId] as ArrayList;

			if (tileToExclude != null && tileToExclude.Id == tileId)
			{
				continue;
			}
			
		    if (path.Count != 0 && path.Count <= selectedBall.AP + 1)
			{
				GridTile gt = grid.GetTile(tileId);
				tilesToSelect.Add(gt);
			}
		}
		
		grid.SetGroupState("selection", "selected", tilesToSelect);
	}
	
	/// <summary>
	/// Highlights every living unit whose owner differs from the selected ball's, with no filter on
	/// mode.
	/// </summary>
	private void SelectBazookaTiles()
	{
		ArrayList tilesToSelect = new ArrayList();
		
		foreach (MonsterBallUnit u in model.Units)
		{
			if (u.IsDead())
			{
				continue;
			}
			
			if (u.OwnerId == selectedBall.OwnerId)
			{
				continue;
			}
			
			GridTile gt = grid.GetTile(u.TileId);
			tilesToSelect.Add(gt);
		}
		
		grid.SetGroupState("selection", "selected", tilesToSelect);
	}
	
	/// <summary>
	/// True only for a tile holding a unit of another owner; that tile is highlighted on a later
	/// frame.
	/// </summary>
	private bool SetBazookaSelection(TileModel tile)
	{
		if (!tile.IsEmpty())
		{
			MonsterBallUnit u = model.GetUnit(tile.UnitId);

			if (u.OwnerId != selectedBall.OwnerId)
			{
				StartCoroutine(SelectBazookaTarget(tile));
				return true;
			}
			else
			{
				return false;
			}
		}
		else
		{
			return false;
		}
	}


	
	/// <summary>
	/// Also resets tiles marked "selected2" by the double-click preview, because clearing the
	/// selection group may not touch them.
	/// </summary>
	private void DeselectTiles()
	{
		grid.ClearGroupState("selection");
		
		foreach (GridTile tile in grid.Tiles)
		{
			if (tile.GetState().name == "selected2")
			{
				tile.SetState("default");
			}
		}
	}
	
	private void DeselectBall()
	{
		selectedBall = null;
	}

	/// <summary>
	/// Shows the remaining time only while the timer is running and not yet negative, and never in
	/// replay.
	/// </summary>
	private void UpdateTurnTimerDisplay()
	{
		if (Combat.ReplayMode)
		{
			return;
		}
		
		if (Combat.State == CombatState.Game)
		{
			if (GameController.TurnLimitTime > 0)
			{
				if (turnTimer >= 0.0f && turnTimerStarted)
				{
					turnDisplay.SetTime(turnTimer);
				}
			}
		}
	}
	
	/// <summary>
	/// Every blocking condition returns before the mouse is read. A left-click that hits anything
	/// under the GUI camera belongs to the interface and is ignored. Board hits are then tried in
	/// order: a ball, whose collider must carry a BallView; then a tile object found through its
	/// TileObject parent; then a layer resolved by world hit point. A click that hits none of these
	/// deselects, as do a right-click and Escape.
	/// </summary>
	private void CheckControls()
	{
		if (Combat.ReplayMode)
		{
			return;
		}
		
		if (inputDisabled || controlsDisabled)
		{
			return;
		}
		
		if (state.GetCurrentState() != (int)GameStates.ReadyForInput)
		{
			return;
		}
		
		if (Combat.State != CombatState.Game)
		{
			return;
		}

		if (Input.GetMouseButtonUp(0))
		{
			Ray r = GUIController.Instance.GUICamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			
            if (Physics.Raycast(r, out hit, Mathf.Infinity))
            {
                return;
            }
			
			r = Camera.main.ScreenPointToRay(Input.mousePosition);
			
			if (Physics.Raycast(r, out hit, Mathf.Infinity, 512))
			{
				GameObject ballObject = hit.collider.gameObject;
				BallView bv = ballObject.GetComponent(typeof(BallView)) as BallView;
				MonsterBallUnit unit = bv.Unit;
				GridTile tile = grid.GetTile(unit.TileId);
				
				TileClicked(tile);
			}
			else if (Physics.Raycast(r, out hit, Mathf.Infinity, 1024))
			{
				GridTile tile = GetTileFromObject(hit.collider.transform);
				
				PerformTileClick(tile);
			}
			else if (Physics.Raycast(r, out hit, Mathf.Infinity, 256))
			{
				GridTile tile = grid.GetTile(hit.point);
				
				PerformTileClick(tile);
			}
			else
			{
				// Deselect
				StopIdleAnimation();
				Sounds.Instance.PlayDeselectBall();
				ClearSelection();
			}
		}
		else if (Input.GetMouseButtonUp(1) || Input.GetButtonDown("Escape"))
		{
			StopIdleAnimation();
			Sounds.Instance.PlayDeselectBall();
			ClearSelection();
		}
	}
	
    /// <summary>
    /// Needs selectedBall, so it has to run before ClearSelection nulls it; the same holds for
    /// StopIdleAnimation below.
    /// </summary>
    private void PlayIdleAnimation()
    {
        if (selectedBall != null)
        {
            BallView bv = GetBallObject(selectedBall).GetComponent("BallView") as BallView;
            bv.PlayIdleAnimation();
        }
    }

    private void StopIdleAnimation()
    {
        if (selectedBall != null)
        {
            BallView bv = GetBallObject(selectedBall).GetComponent(typeof(BallView)) as BallView;
            bv.StopIdleAnimation();
        }
    }
	
	/// <summary>
	/// A null tile means the click landed outside the grid; the deselect sound plays only if
	/// something was selected.
	/// </summary>
	private void PerformTileClick(GridTile clickedTile)
	{
		if (clickedTile != null)
		{
			TileClicked(clickedTile);
		}
		else
		{
			// Deselect
			
			if (selectedBall != null)
			{
				StopIdleAnimation();
				Sounds.Instance.PlayDeselectBall();
			}
			
			ClearSelection();
		}
	}
	
	/// <summary>
	/// Climbs the parent chain until it finds a TileObject, and returns null when none is found.
	/// </summary>
	private GridTile GetTileFromObject(Transform trans)
	{
		TileObject to = trans.GetComponent(typeof(TileObject)) as TileObject;
		
		Transform parent = trans.parent;
		
		while (to == null && parent != null)
		{
			to = parent.GetComponent(typeof(TileObject)) as TileObject;
			parent = parent.parent;
		}
		
		if (to != null)
		{
			return grid.GetTile(to.GetTile().Id);
		}
		
		return null;
	}
	
	/// <summary>
	/// Only tracks hover while a ball is selected. It casts a 1000-unit ray and ignores hits whose
	/// object is not on layer 8. Unlike CheckControls, it is not blocked by controlsDisabled.
	/// </summary>
	private void CheckMouseHover()
	{
		if (Combat.ReplayMode)
		{
			return;
		}
		
		if (inputDisabled)
		{
			return;
		}
		
		if (state.GetCurrentState() != (int)GameStates.ReadyForInput)
		{
			return;
		}
		
		if (Combat.State != CombatState.Game)
		{
			return;
		}
		
		if (selectedBall != null)
		{
			Ray r = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;

			if (Physics.Raycast(r, out hit, 1000.0f, 256))
			{
				GameObject ballObject = hit.transform.gameObject;

				if (ballObject.layer != 8)
				{
					return;
				}

				GridTile tile = grid.GetTile(hit.point);
				
				if (tile != null && tile.StateGroupName == "selection")
				{
					SetMouseCursor(model.Grid.GetTile(tile.IPos, tile.JPos));
				}
				else
				{
					ResetMouseCursor();
				}
				
				if (tile != null && tile != currentMouseHoverTile)
				{
					if (currentMouseHoverTile != tile)
					{
						currentMouseHoverTile = tile;
						mouseHoverTileChanged = true;
					}
					else
					{
						mouseHoverTileChanged = false;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The cursor shows normal over the selected ball, merge over a friendly ball, attack over any
	/// other owner's ball, and move over an empty tile; selectedBall must be set.
	/// </summary>
	private void SetMouseCursor(TileModel tile)
	{
		if (tile != null)
		{
			MonsterBallUnit u = model.GetUnit(tile.UnitId);
				
			if (u != null)
			{
				if (u == selectedBall)
				{
					mouseCursor.SetState(MouseCursor.MouseState.Normal);
				}
				else
				{
					if (u.OwnerId == selectedBall.OwnerId)
					{
						mouseCursor.SetState(MouseCursor.MouseState.Merge);
					}
					else
					{
						mouseCursor.SetState(MouseCursor.MouseState.Attack);
					}
				}
			}
			else
			{
				mouseCursor.SetState(MouseCursor.MouseState.Move);
			}
		}
	}
	
	private void ResetMouseCursor()
	{
		mouseCursor.SetState(MouseCursor.MouseState.Normal);
	}
	
	/// <summary>
	/// Runs one A* search from the ball's tile to each tile within AP range and stores the Solution
	/// by tile id. The ball's own tile gets an empty list, so it is never a target and FindPath
	/// yields an empty path for it.
	/// </summary>
	private void PrecalculatePaths()
	{
		if (selectedBall != null)
		{
			paths.Clear();
			
			TileModel curTile = model.Grid.GetTile(selectedBall.TileId);
			
			foreach (TileModel tile in model.Grid.FindTilesInRange(curTile, selectedBall.AP))
			{
				HexNode nextHex = new HexNode(tile, model.Grid, null, null, 0);
				HexNode curHex = new HexNode(curTile, model.Grid, null, nextHex, 0);
				
				astar.FindPath(curHex, nextHex);
				paths[tile.Id] = astar.Solution;
			}
			
			paths[curTile.Id] = new ArrayList();
		}
	}

	/// <summary>
	/// Turns a cached node path into tile object positions for the renderer; it returns null for a
	/// tile that has no cached path.
	/// </summary>
	private ArrayList FindPath(TileModel tile2)
	{
		ArrayList solution = paths[tile2.Id] as ArrayList;
		
		if (solution == null)
		{
			return null;
		}
		
		ArrayList result = new ArrayList();
		
		foreach (HexNode node in solution)
		{
			GridTile tile = grid.GetTile(node.Tile.Id);
			result.Add(tile.GetObjectPosition());
		}
		
		return result;
	}
	
	/// <summary>
	/// The per-frame driver; it does nothing until InitView has finished. Path preview and input
	/// only run in multiplayer once the player manager is ready, and input also waits for the first
	/// state update. In the editor, Backspace triggers GameController.PhoneCall.
	/// </summary>
	public void UpdateEvent()
	{
		if (!started)
		{
			return;
		}
		
		if (Combat.State == CombatState.Game)
		{
			InitialStateUpdate();
		
			if (Combat.CombatType != CombatTypes.Multiplayer || Combat.PlayerManager.ReadyState)
			{
				ShowBallPath();
			}

			ProcessAI();
			UpdateTurnTimer();
			UpdateTurnTimerDisplay();
			
			PerformReplay();
			
            if (stateUpdated)
            {
    			if (Combat.CombatType != CombatTypes.Multiplayer || Combat.PlayerManager.ReadyState)
    			{
                    CheckControls();
                    CheckMouseHover();
                }
            }
			
			// Input simulation
			
			if (Application.isEditor)
			{
				if (Input.GetKeyDown(KeyCode.Backspace))
				{
					Debug.Log("Simulating phone call");
					GameController.PhoneCall();
				}
			}
		}
	}
	
	/// <summary>
	/// Each time a replay reaches ReadyForInput, it starts the next recorded action.
	/// </summary>
	void PerformReplay()
	{
		if (Combat.ReplayMode)
		{
			if (stateUpdated)
			{
				if (state.GetCurrentState() == (int)GameStates.ReadyForInput)
				{
					StartCoroutine(ReplayAction());
				}
			}
		}
	}
	
	/// <summary>
	/// The hover preview, used in single-click mode for non-bazooka balls. The path is rebuilt only
	/// on the frame the hover tile changes, and pathToTile is only non-null on that frame, so
	/// drawing happens then or not at all. Example: AP 3 and a 5-node path give 4 steps, so it is
	/// set but not drawn.
	/// </summary>
	private void ShowBallPath()
	{
		if (doubleClickSystem)
		{
			return;
		}
		
		if (state.GetCurrentState() != (int)GameStates.ReadyForInput)
		{
			return;
		}
		
		ArrayList pathToTile = null;
		
		if (selectedBall != null && selectedBall.Mode != MonsterBallUnitMode.Bazooka)
		{
			if (currentMouseHoverTile != null)
			{
				if (mouseHoverTileChanged)
				{
					mouseHoverTileChanged = false;
					TileModel tile1 = model.Grid.GetTile(selectedBall.TileId);

					TileModel tile2 = model.Grid.GetTile(currentMouseHoverTile.IPos, currentMouseHoverTile.JPos);
					
					if (tile1 != tile2)
					{
						pathToTile = FindPath(tile2);
						
						if (pathToTile != null)
						{
							pathRenderer.SetPath(pathToTile);
							pathChanged = true;
						}
					}
				}
				
				if (pathToTile != null && pathToTile.Count - 1 <= selectedBall.AP && pathChanged)
				{
					Sounds.Instance.PlayMoveSelection();
					pathRenderer.RenderPath();
					pathChanged = false;
				}
			}
		}
	}
	
	/// <summary>
	/// The double-click preview. It returns true only when a cached path exists and its step count
	/// fits the ball's AP; the highlight then changes on a later frame.
	/// </summary>
	private bool InstantShowPath(TileModel targetTile)
	{	
		TileModel tile1 = model.Grid.GetTile(selectedBall.TileId);

		TileModel tile2 = targetTile;
		
		if (tile1 != tile2)
		{
			ArrayList pathToTile = FindPath(tile2);
			
			if (pathToTile != null)
			{
				pathRenderer.SetPath(pathToTile);
				
				if (pathToTile.Count - 1 <= selectedBall.AP)
				{
					pathRenderer.RenderPath();
					
					StartCoroutine(SelectTargetTile(targetTile));
					
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// After the yield, the normal highlights are rebuilt without the target, and the target is
	/// marked "selected2" so it stands apart from them.
	/// </summary>
	IEnumerator SelectTargetTile(TileModel targetTile)
	{
		yield return new WaitForSeconds(0);
		
		DeselectTiles();
		
		SelectTiles(targetTile);
		
		grid.GetTile(targetTile.Id).SetState("selected2");
	}
	
	/// <summary>
	/// Same deferral for a bazooka target, which replaces all highlights with just the chosen enemy
	/// tile.
	/// </summary>
	IEnumerator SelectBazookaTarget(TileModel targetTile)
	{
		yield return new WaitForSeconds(0);
		
		DeselectTiles();
		
		grid.GetTile(targetTile.Id).SetState("selected2");
		Sounds.Instance.PlaySelectBall();
	}
	
	/// <summary>
	/// GUI.Box draws only when called during Unity's OnGUI pass; the boxes are stacked 35 pixels
	/// apart.
	/// </summary>
	void ShowAIStatistics()
	{
		Rect rect = new Rect(10, 100, 300, 30);
		GUI.Box(rect, "Total AI time: " + GameController.AI.Statistics.TotalTime);
		rect = new Rect(10, 135, 300, 30);
		GUI.Box(rect, "Selection time: " + GameController.AI.Statistics.SelectionTime);
		rect = new Rect(10, 170, 300, 30);
		GUI.Box(rect, "Decision tree time: " + GameController.AI.Statistics.TreeTime);
		rect = new Rect(10, 205, 300, 30);
		GUI.Box(rect, "Selected groups: " + GameController.AI.Statistics.SelectedGroupsCount);
		rect = new Rect(10, 240, 300, 30);
		GUI.Box(rect, "Decisions: " + GameController.AI.Statistics.DecisionsCount);
	}
	
	/// <summary>
	/// Acts only in single-player, during the enemy phase, when the AI's player may move and acting
	/// is allowed. A ready decision is performed once, and aiAllowed blocks a repeat until AllowAI
	/// sets it again after the results. A decision exception is logged and quits the application.
	/// Otherwise a decision is requested once, and later frames wait for it.
	/// </summary>
	private void ProcessAI()
	{
		if (GameController.Mode != PlayerMode.SinglePlayer)
		{
			return;
		}
		
		if (state.GetCurrentState() != (int)GameStates.ProcessingEnemyResults)
		{
			return;
		}
		
		if (!Combat.TurnController.PlayerCanGo(GameController.AIPlayer))
		{
			return;
		}
		
		if (aiAllowed)
		{
			if (GameController.AI.DecisionReady)
			{
				aiAllowed = false;
				
				Debug.Log("Making ai action");
				GameController.AI.PerformDecision();
			}
			else if (GameController.AI.DecisionException != null)
			{
				Exception e = GameController.AI.DecisionException;
				Debug.Log("[MONSTERBALL] Exception making decision!! " + e.Message + " " + e.StackTrace);
				Application.Quit();
			}
			else if (!GameController.AI.DecisionMakerCalled)
			{
				Debug.Log("Making decision");
				GameController.AI.MakeDecision();
			}
		}
	}
	
	/// <summary>
	/// An ending is handled once, guarded by gameOver. Both players and the level name go to
	/// GameOverScreen. In multiplayer the winning client alone force-sends a message on the
	/// GameActionMessages channel. The end-game button is disabled before the game-over sequence
	/// starts.
	/// </summary>
	private void UpdateGUI()
	{
		if (Combat.State == CombatState.Draw ||
			Combat.State == CombatState.Finished)
		{
			if (gameOver)
			{
				return;
			}
			
			gameMenu.SendMessage("SetWaiting", false);
			
			Player greenPlayer = Combat.PlayerManager.GetPlayerByTag("green");
			Player redPlayer = Combat.PlayerManager.GetPlayerByTag("red");
			
			GameOverScreen.firstPlayer = greenPlayer;
			GameOverScreen.secondPlayer = redPlayer;
			GameOverScreen.levelName = LevelManager.Instance.CurrentDescription.Name;
			
			if (Combat.State == CombatState.Finished)
			{
				Player winner = Combat.PlayerManager.GetWinner();
				
				if (Combat.CombatType == CombatTypes.Multiplayer)
				{
					if (myPlayer == winner)
					{
						MessageBroker.Instance.ForceSendMessage("GameActionMessages", new Message(myPlayer, 3, null));
					}
				}

				GameOverScreen.winPlayer = winner;
				GameOverScreen.draw = false;
				
				PlayGameOverSound();
			}
			else
			{
				GameOverScreen.winPlayer = null;
				GameOverScreen.draw = true;
				
				Sounds.Instance.StopIngameMusic();
				Sounds.Instance.PlayGameLost();
			}
			
			GameMenu gm = gameMenu.GetComponent(typeof(GameMenu)) as GameMenu;
			gm.endGameButton.buttonEnabled = false;
			gameOver = true;
			
			StartCoroutine(GameOver());
		}
		else if (Combat.State == CombatState.Game)
		{
			// During replay the turn display follows the recorded player instead of the turn
			// controller.
			Player playerWhoHasTurn = null;
			
			if (Combat.ReplayMode)
			{
				playerWhoHasTurn = Combat.GetReplayPlayer();
			}
			else
			{
				playerWhoHasTurn = Combat.TurnController.GetCurrentPlayer();
			}
			
			turnDisplay.SetWhoHasTurn(playerWhoHasTurn);
			
			DisplayPopups();
			
			if (GameController.Mode == PlayerMode.SinglePlayer || GameController.Mode == PlayerMode.Network)
			{
				if (playerWhoHasTurn == myPlayer)
				{
					GameMenu.Instance.YourTurnMessage();
				}    
			}
		}
	}

	/// <summary>
	/// Against another side (multiplayer or the AI), the sound depends on whether the local player
	/// won, compared by Id; other modes always play the win sound. winPlayer must be set before
	/// this runs.
	/// </summary>
	private void PlayGameOverSound()
	{
		Sounds.Instance.StopIngameMusic();
		
		if (Combat.CombatType == CombatTypes.Multiplayer || GameController.Mode == PlayerMode.SinglePlayer)
		{
			if (myPlayer.Id == GameOverScreen.winPlayer.Id)
			{
				Sounds.Instance.PlayGameWon();
			}
			else
			{
				Sounds.Instance.PlayGameLost();
			}
		}
		else
		{
			Sounds.Instance.PlayGameWon();
		}
	}
	
	/// <summary>
	/// Returns true only when queued popups were shown, and never during replay.
	/// </summary>
	private bool DisplayPopups()
	{
		if (!Combat.ReplayMode)
		{
			if (AchievementPopupManager.Instance != null)
			{
				if (AchievementPopupManager.Instance.PopupsCount > 0)
				{
					AchievementPopupManager.Instance.DisplayPopups();
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Keeps showing popup batches and waits for each to finish displaying or fading before
	/// checking again; the game-over screen opens once no popups remain.
	/// </summary>
	private IEnumerator GameOver()
	{
		while (DisplayPopups())
		{
			while (AchievementPopupManager.Instance.DisplayingOrFading)
			{
				yield return new WaitForSeconds(0.1f);
			}
		}
		
		GUIController.Instance.GoToScreen(GUIScreens.GameOverMenu);
	}
}
