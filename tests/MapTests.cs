/*
 * Walks from the main menu to map selection and checks the level list there: where each play mode
 * leads, what each icon shows (picture, rating, type, delete button), that sorting reorders icons
 * while the chosen level stays chosen, and that only user levels can be deleted. ToMaps clicks
 * through to a mode's screen on a new or given Play, and IconNames reads the icons' names in
 * display order.
 */
using System.IO;
using System.Linq;
using MonsterBallModel;
using UnityEngine;
using Xunit;

public class MapTests
{
	static Play ToMaps(string mode, Play p = null)
	{
		// A Play can be passed in so a test can write files before the menus read them.
		p = p ?? new Play();
		p.Run("click GUI/MainMenu/PlayButton", "wait 0.5", "click GUI/PlayMenu/" + mode + "Button", "wait 0.5");
		return p;
	}

	static string[] IconNames(Play p)
	{
		return p.Get<MapSelectScreen>("GUI/MapSelectMenu").controller.objects.Select(o => ((LevelIcon)o.GetComponent(typeof(LevelIcon))).nameText.text).ToArray();
	}

	[Fact]
	public void PlayMenuSetsTheModeAndLeadsOn()
	{
		foreach (PlayerMode mode in new[] { PlayerMode.SinglePlayer, PlayerMode.Hotseat, PlayerMode.Network })
		{
			Play p = ToMaps(mode.ToString());
			Assert.Equal(mode, GameController.Mode);
			Assert.Equal(GUIScreens.MapSelectMenu, GUIController.Instance.CurrentScreen);
			p.Run("click GUI/GUICamera/logo/BackButton", "wait 0.5");
			Assert.Equal(GUIScreens.PlayMenu, GUIController.Instance.CurrentScreen);
		}
		// The tutorial skips map selection and opens the game menu on the Tutorial level.
		ToMaps("Tutorial");
		Assert.Equal(PlayerMode.Tutorial, GameController.Mode);
		Assert.Equal(GUIScreens.GameMenu, GUIController.Instance.CurrentScreen);
		Assert.Equal("Tutorial", LevelManager.Instance.CurrentDescription.Name);
	}

	[Fact]
	public void MapListShowsAnIconALevel()
	{
		Play p = ToMaps("SinglePlayer");
		p.Run("click GUI/MapSelectMenu/SortName", "wait 0.2");
		Assert.Equal(LevelManager.Instance.Names.OrderBy(n => n), IconNames(p));
		LevelIcon traps = p.Get<MapSelectScreen>("GUI/MapSelectMenu").controller.objects.Select(o => (LevelIcon)o.GetComponent(typeof(LevelIcon))).First(i => i.nameText.text == "Traps");
		Texture2D picture = traps.icon.renderer.material.mainTexture;
		Assert.Equal(7, picture.width);
		Assert.Equal(Color.green, picture.GetPixel(2, 4));
		Assert.Equal(Color.white, picture.GetPixel(1, 2));
		Assert.Contains("\n", traps.descriptionText.text);
		Assert.Equal(5, traps.rating.stars.Count(s => s.active));
		Assert.Equal("annihilationIcon", traps.levelType.mesh.name);
		// Traps, a level this test did not write, shows no delete button.
		Assert.False(traps.deleteButton.active);
		Assert.True(p.Shown("GUI/MapSelectMenu/difficultyGUI"));
		p.Run("click GUI/MapSelectMenu/GUIObjects/DownloadMapsButton", "wait 0.5");
		Assert.Equal(GUIScreens.DemoMenu, GUIController.Instance.CurrentScreen);

		// In Network mode the difficulty choice is hidden and the start button leads to the
		// opponent search.
		p = ToMaps("Network");
		Assert.False(p.Shown("GUI/MapSelectMenu/difficultyGUI"));
		Assert.Equal(GUIScreens.SearchForOpponentMenu, p.Get<MapSelectScreen>("GUI/MapSelectMenu").startButton.screen);
	}

	[Fact]
	public void SortingReordersTheIconsAndKeepsTheChosenLevel()
	{
		Play p = ToMaps("Hotseat");
		MapSelectScreen maps = p.Get<MapSelectScreen>("GUI/MapSelectMenu");
		p.Run("click GUI/MapSelectMenu/SortName", "wait 0.2", "click GUI/MapSelectMenu/LevelObjects/LevelIcon", "wait 0.2");
		string chosen = LevelManager.Instance.CurrentDescription.Name;
		Assert.Equal("Bases", chosen);
		Assert.Equal(LevelManager.Instance.GetLevelId("Bases"), LevelManager.Instance.ActiveIndex);
		p.Run("click GUI/MapSelectMenu/SortRating", "wait 0.2");
		Assert.Equal(new[] { "Traps", "Bases", "Meadow", "Tutorial" }, IconNames(p));
		Assert.Equal("ratingOn", maps.sortRating.mesh.name);
		Assert.Equal("nameOff", maps.sortName.mesh.name);
		// Bases, the chosen level, is second by rating, so the index becomes 1, and by name it is
		// first, giving 0 below.
		Assert.Equal(1, maps.GetCurrentIndex());
		Assert.Equal(chosen, LevelManager.Instance.CurrentDescription.Name);
		p.Run("click GUI/MapSelectMenu/SortDate", "wait 0.2");
		Assert.Equal(new[] { "Traps", "Meadow", "Bases", "Tutorial" }, IconNames(p));
		p.Run("click GUI/MapSelectMenu/SortName", "wait 0.2");
		Assert.Equal(0, maps.GetCurrentIndex());
	}

	[Fact]
	public void UserLevelsCanBeDeletedButNotGenericOnes()
	{
		Play p = new Play();
		Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Levels"));
		// A copy of Meadow's level text, renamed Mine, is written under the persistent data folder
		// before the menus open, which is why ToMaps gets this Play.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "Levels", "mine.xml"), LevelManager.Instance.GetLevelByName("Meadow").Replace("Meadow", "Mine"));
		ToMaps("Hotseat", p);
		MapSelectScreen maps = p.Get<MapSelectScreen>("GUI/MapSelectMenu");
		// Deleting the generic Meadow must open no dialog: the screen stays on map selection.
		maps.DeleteButtonClicked("Meadow");
		p.Run("wait 0.5");
		Assert.Equal(GUIScreens.MapSelectMenu, GUIController.Instance.CurrentScreen);
		GameObject mine = maps.controller.objects.First(o => ((LevelIcon)o.GetComponent(typeof(LevelIcon))).nameText.text == "Mine");
		Assert.True(((LevelIcon)mine.GetComponent(typeof(LevelIcon))).deleteButton.active);
		p.Click(((LevelIcon)mine.GetComponent(typeof(LevelIcon))).deleteButton);
		p.Run("wait 0.5");
		Assert.Equal(GUIScreens.DeleteMapMenu, GUIController.Instance.CurrentScreen);
		Assert.Equal("Mine", p.Get<DeleteMapMenu>("GUI/DeleteMapMenu").nameText.text);
		p.Run("click GUI/DeleteMapMenu/ConfirmButton", "wait 0.5");
		Assert.Equal(GUIScreens.MapSelectMenu, GUIController.Instance.CurrentScreen);
		Assert.DoesNotContain("Mine", IconNames(p));
		// Confirming removes Mine from both the icons and LevelManager.
		Assert.False(LevelManager.Instance.HasLevel("Mine"));
	}
}
