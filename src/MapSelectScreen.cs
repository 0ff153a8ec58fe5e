/*
 * Shows the levels as a scrolling row of icons and lets the player sort, pick and delete them. On
 * load it reads the level descriptions from LevelManager, sorts them by the static sortedBy
 * choice, builds one icon per level under levelObjectsContainer and hands the array to the
 * ScrollListController, adding each icon's material to the FadeMaterials list. CurrentIndex
 * records the focused level so it stays selected across visits and re-sorts. The load hooks choose
 * the start button's target by player mode, show difficulty only in single player and switch logo
 * fading, music and weather.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using MonsterBallModel;
using NetworkedCombatEngine;

//Manages screen for map selection
public class MapSelectScreen : MonoBehaviour , IScrollListDispatcher
{
	/// <summary>
	/// Set in Awake, so Instance returns the most recently awoken screen and is null before any
	/// Awake runs.
	/// </summary>
	private static MapSelectScreen instance = null;
	
	//Shared objects
	public GameObject levelObjectsContainer;
	public GameObject levelObjectPrefab;
	
	//game visualisation controls
	public ScrollListController controller;
	
	//gui objects for difficulty
	public GameObject difficultyGUI;
	
	//Buttons
	public GoToScreen startButton;
	
	private int currentIndex = -1;
	
	//display sorting options properly
	public MeshFilter sortName;
	public MeshFilter sortDate;
	public MeshFilter sortRating;
	
	public Mesh nameOff;
	public Mesh dateOff;
	public Mesh ratingOff;
	
	public Mesh nameOn;
	public Mesh dateOn;
	public Mesh ratingOn;
	
	//Object positions
	public Transform topPosition;
	public Transform bottomPosition;
	
	/// <summary>
	/// The fade list as it was before icons were added; ClearObjects puts it back so materials of
	/// destroyed icons do not stay in it.
	/// </summary>
	private Material[] originalMaterialsToFade;
	private FadeMaterials fadeMaterials;
	
	//flag that checks if screen is ready to display
    private bool ready = false;
	
	//Levels
	private LevelDescription[] descriptions;
	/// <summary>
	/// Static, as is selectedLevel, so the sort choice and the last selected level name persist
	/// when the screen is reloaded and decide the order and starting icon of the rebuilt list.
	/// </summary>
	private static LevelManager.SortedBy sortedBy;
	
    private static string selectedLevel = "";
	
	//returns current index of the map
    public int GetCurrentIndex()
    {
        return currentIndex;
    }
	
	public static MapSelectScreen Instance
	{
		get
		{
			return instance;
		}
	}
	
	//stores the instance
	void Awake()
	{
		instance = this;
	}
	
	//gets level descriptions
	void RefreshDescriptions()
	{
		descriptions = LevelManager.Instance.DescriptionsArray;
	}
	
	//sets buttons for demo
	void SetDemoButtons()
	{
		//Buttons
		ArrayList obj = new ArrayList();
						
		obj.Add(transform.Find("GUIObjects/DownloadMapsButton").gameObject);
		
		foreach (GameObject go in obj)
		{
			GoToScreen goToScreen = go.GetComponent(typeof(GoToScreen)) as GoToScreen;
			goToScreen.screen = GUIScreens.DemoMenu;
		}
	}
	
	//sets GUI correctly for selected mode
	void BeforeLoad(GUIScreens from)
	{
		SetDemoButtons();
		
		// Returning from these screens reactivates the logo, matching the music and weather
		// restart in AfterLoad.
		if (from == GUIScreens.ExitMenu || from == GUIScreens.GameOverMenu || from == GUIScreens.DemoPopupMenu)
		{
            Logo.Instance.ActivateLogo();
			Logo.Instance.ActivateLogoFading();
		}

		fadeMaterials = GetComponent(typeof(FadeMaterials)) as FadeMaterials;
        originalMaterialsToFade = fadeMaterials.materialsToFade;
		
		// Descriptions are sorted before the icons are built so that icon i matches description i
		// in the displayed order.
		RefreshDescriptions();
        Resort();
		
		InstantiateLevelObjects();
		
		if(GameController.Mode == PlayerMode.SinglePlayer)
		{
			difficultyGUI.SetActiveRecursively(true);
		}
		else
		{
			difficultyGUI.SetActiveRecursively(false);
		}
		
		if(GameController.Mode == PlayerMode.Network)	//sets correct 'start' button
		{
			startButton.screen = GUIScreens.SearchForOpponentMenu;
		}
		else
		{
			startButton.screen = GUIScreens.GameMenu;
		}
	}

	//unloads GUI and fades screen logo
	void BeforeUnload(GUIScreens to)
	{
		if(to == GUIScreens.GameMenu || to == GUIScreens.DemoMenu)
		{
			Logo.Instance.ActivateLogoFading();
			Logo.Instance.ActivateAnimationFading();
			Logo.Instance.ActivateButtonFading();
		}
		else
		{
			Logo.Instance.DeactivateLogoFading();
			Logo.Instance.DeactivateAnimationFading();
			Logo.Instance.DeactivateButtonFading();
		}
	}
	
	//activates animation if applicable
	void AfterLoad(GUIScreens from)
	{
        if(from == GUIScreens.DemoMenu)
        {
            Logo.Instance.ActivateAnimation();
        }
		
		if (from == GUIScreens.ExitMenu || from == GUIScreens.GameOverMenu || from == GUIScreens.DemoPopupMenu)
		{
			Logo.Instance.ActivateAnimation();
			Sounds.Instance.StopIngameMusic();
            Sounds.Instance.StopGameOverSounds();
            Sounds.Instance.StopIntroMusic();
			Sounds.Instance.PlayIntroMusic();
			Lightning.Instance.Enable();
            Rain.Instance.Enable();
		}
		
		Logo.Instance.SetBackButton(GUIScreens.MapSelectMenu, GUIScreens.PlayMenu);
	}
	
	//clears objects for fading purposes in a later stage
	void AfterUnload(GUIScreens to)
	{
		if(controller.objects != null)
		{
			ClearObjects();
		}
	}
	
	//instantiates objects for the level visualisation
	void InstantiateLevelObjects()
	{
		// ready stays false when there are no descriptions, so SortBy is ignored until a list has
		// been built.
		ready = false;
		if(descriptions.Length == 0)
		{
			return;
		}
		
		if(controller.objects != null)
		{
			ClearObjects();
		}
		
		// Icon materials fill the front and the original fade materials follow; with 5 levels and
		// 2 original materials the array has 7 slots, icons at 0 to 4 and the originals copied to
		// 5 and 6.
		Material[] materialsToFade = new Material[fadeMaterials.materialsToFade.Length + descriptions.Length];
		GameObject[] levelObjects = new GameObject[descriptions.Length];
		
		//icons
		int i = 0;
		foreach(string levelName in LevelManager.Instance.Names)
		{
			levelObjects[i] = Instantiate(levelObjectPrefab) as GameObject;
			levelObjects[i].transform.parent = levelObjectsContainer.transform;
			
			LevelIcon icon = levelObjects[i].GetComponent(typeof(LevelIcon)) as LevelIcon;
			
			LevelDescription description = descriptions[i];
			
			// The icon texture is generated from the level's name together with the level data
			// fetched under that name.
			icon.icon.renderer.material.mainTexture = MapIconGenerator.GenerateIconForMapFromXML(description.Name, LevelManager.Instance.GetLevelByName(description.Name));
			
			GameObject delete = icon.deleteButton;
			
			if(LevelManager.Instance.IsGenericLevel(description.Name))
			{
				delete.SetActiveRecursively(false);
			}
			else
			{
				delete.SetActiveRecursively(true);
			}
			
			DeleteButton deleteButton = delete.GetComponent(typeof(DeleteButton)) as DeleteButton;
			deleteButton.levelName = description.Name;
			
			if(description.GameMode == GameMode.Annihilation)
			{
				icon.levelType.mesh = icon.annihilationIcon;
			}
			else
			{
				icon.levelType.mesh = icon.captureBaseIcon;
			}
			
			icon.nameText.text = description.Name;
			TextWrapper.WrapText(icon.descriptionText, description.Description, 2.65f);
			
			icon.rating.DisplayRating(description.Rating);
			materialsToFade[i] = icon.icon.renderer.material;
			i++;
		}
		fadeMaterials.materialsToFade.CopyTo(materialsToFade, descriptions.Length);
		fadeMaterials.materialsToFade = materialsToFade;
		controller.objects = levelObjects;
		
		// Reopens on the previously selected level; if no description has that name, starts in the
		// middle, index 2 for 5 icons.
		int firstIndex = GetLevelIndex(selectedLevel);
		if(firstIndex == -1)
		{
			firstIndex = levelObjects.Length / 2;
		}
		SendMessage("InitScrollList", firstIndex);
		
		ready = true;
	}
	
	/// <summary>
	/// Linear search by name; returns the first matching position in the current sort order, or -1.
	/// </summary>
	private int GetLevelIndex(string name)
	{
		for(int i = 0; i < descriptions.Length; i++)
		{
			LevelDescription description = descriptions[i];
			if(description.Name == name)
			{
				return i;
			}
		}
		return -1;
	}
	
	//clears object for fading purposes
	void ClearObjects()
	{
        // Restores the fade list before destroying the icons whose materials it referenced.
        fadeMaterials.materialsToFade = originalMaterialsToFade;
        
		foreach(GameObject go in controller.objects)
		{
			Destroy(go);
		}
	}
	
	//since an element has changed its position thanks to the cover flow the game needs to pass the index to
	//continue the cover flow from the element whose position it changed
	public void CurrentIndex(int index)
	{
		currentIndex = index;
		// The index refers to descriptions in their current sort order; the name is kept so a
		// later rebuild or re-sort reopens on the same level, and ActiveIndex is set from the
		// level's id rather than from this index.
		LevelDescription description = descriptions[index];
        selectedLevel = description.Name;
		LevelManager.Instance.ActiveIndex = LevelManager.Instance.GetLevelId(description.Name);
	}
	
	//updates sort buttons
	private void UpdateSortButtons()
	{
		sortName.mesh = nameOff;
		sortDate.mesh = dateOff;
		sortRating.mesh = ratingOff;
		
		// All three buttons are first switched off, then only the one for the active sort is
		// switched on; a value matching no case leaves all three off.
		switch(sortedBy)
		{
			case LevelManager.SortedBy.Name:
			sortName.mesh = nameOn;
			break;
			
			case LevelManager.SortedBy.Date:
			sortDate.mesh = dateOn;
			break;
			
			case LevelManager.SortedBy.Rating:
			sortRating.mesh = ratingOn;
			break;
		}
	}
	
	//re-sorts levels by a specified method
	private void Resort()
	{
        switch (sortedBy)
        {
            case LevelManager.SortedBy.Name:
                LevelManager.Instance.SortDescriptionsByName(descriptions);
                break;
            case LevelManager.SortedBy.Date:
                LevelManager.Instance.SortDescriptionsByDate(descriptions);
                break;
            case LevelManager.SortedBy.Rating:
                LevelManager.Instance.SortDescriptionsByRating(descriptions);
                break;
        }
		UpdateSortButtons();
	}
    
	//depending on the sort method(name, date, rating) it sorts levels accordingly
    public void SortBy(string field)
    {
		if(!ready)
		{
			return;
		}
        // Choosing the sort already in use skips sorting, but the buttons and icons are still
        // refreshed below.
        if (field == "name")
		{
			if (sortedBy != LevelManager.SortedBy.Name)
			{
				sortedBy = LevelManager.SortedBy.Name;
				LevelManager.Instance.SortDescriptionsByName(descriptions);
			}
		}
		else if (field == "rating")
		{
			if (sortedBy != LevelManager.SortedBy.Rating)
			{
				sortedBy = LevelManager.SortedBy.Rating;
				LevelManager.Instance.SortDescriptionsByRating(descriptions);
			}
		}
		else if (field == "date")
		{
			if (sortedBy != LevelManager.SortedBy.Date)
			{
				sortedBy = LevelManager.SortedBy.Date;
				LevelManager.Instance.SortDescriptionsByDate(descriptions);
			}	
		}
		
		UpdateSortButtons();
		
		InstantiateLevelObjects();
    }
	
	//opens the delete confirmation for a level that can be removed
	public void DeleteButtonClicked(string name)
	{
        // Deletion is refused when only one level remains, for generic levels, and for names
        // LevelManager does not hold.
        if((LevelManager.Instance.Count == 1) || LevelManager.Instance.IsGenericLevel(name) || !LevelManager.Instance.HasLevel(name))
		{
			return;
		}
		// The name is stored before the screen switch so it is already set when DeleteMapMenu
		// opens.
		DeleteMapMenu.LevelName = name;
		GUIController.Instance.GoToScreen(GUIScreens.DeleteMapMenu);
	}
}
