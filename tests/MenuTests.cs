/*
 * Drives the player's menu scenes through Play and checks which objects are shown, which screen
 * GUIController reports and what the redirected console log holds. The first test walks from the
 * intro splash through loading to the main menu, then through its buttons to quitting. The other
 * two load the news popup with and without a proxy set for the request. Each test builds a fresh
 * Play, which gives it a new data folder and resets the quit flag and time scale.
 */
using System;
using UnityEngine;
using Xunit;

public class MenuTests
{
	[Fact]
	public void IntroLeadsToTheMainMenu()
	{
		Play p = new Play("intro");
		Assert.True(p.Shown("Intro/Splash"));
		Assert.False(p.Shown("Intro/Loading"));
		// Per the asserts around it, a click at the screen origin plus a 0.2 s wait moves the
		// intro from the splash to the loading view.
		p.Run("clickat 0 0", "wait 0.2");
		Assert.True(p.Shown("Intro/Loading"));
		p.Run("wait 1");
		MainMenu main = p.Get<MainMenu>("GUI/MainMenu");
		Assert.Equal(GUIScreens.MainMenu, GUIController.Instance.CurrentScreen);
		Assert.True(p.Shown("GUI/GUICamera/logo/logo"));
		Assert.Equal("LogoAnimation", p.Get<Animation>("GUI/GUICamera/logo/logoAnimation").clip);
		Assert.Equal("introMusic", p.Get<AudioSource>("Sounds").clip.name);
		Assert.True(p.Shown("Lightning/Effect") && p.Shown("Rain/Effect"));
		Assert.True(main.buyFullButton.active);
		Assert.False(main.popupPanel.active);
		Assert.Equal(GameVersion.Version, p.Get<TextMesh>("GUI/MainMenu/VersionText").text);
		// The quit button must sit 0.4 units nearer than the GUI camera's world point for screen
		// origin, compared to 3 decimal places.
		Assert.Equal(GUIController.Instance.GUICamera.ScreenToWorldPoint(Vector3.zero).z - 0.4f, main.quitButton.transform.position.z, 3);

		p.Run("click GUI/MainMenu/PlayButton", "wait 0.5");
		Assert.Equal(GUIScreens.PlayMenu, GUIController.Instance.CurrentScreen);
		p.Run("click GUI/PlayMenu/BackButton", "wait 0.5", "click GUI/MainMenu/BuyFullButton", "wait 0.5");
		Assert.Equal(GUIScreens.DemoMenu, GUIController.Instance.CurrentScreen);
		p.Run("click GUI/DemoMenu/BackButton", "wait 0.5", "click GUI/MainMenu/QuitButton");
		// Play's constructor reset this flag to false, so only the quit button click can have set
		// it.
		Assert.True(Application.quitting);
	}

	[Fact]
	public void NewsShowsInAPopupThatOpensItsAddress()
	{
		// The proxy comes from NEWS_PROXY or a local fallback, and it is set only while Play loads
		// the scene, where the news request starts. It is cleared right after so later tests run
		// without it.
		Environment.SetEnvironmentVariable("http_proxy", Environment.GetEnvironmentVariable("NEWS_PROXY") ?? "http://127.0.0.1:8071");
		Play p = new Play();
		Environment.SetEnvironmentVariable("http_proxy", null);
		p.Run("wait 1.5");
		Assert.True(p.Shown("GUI/MainMenu/PopupPanel"));
		Assert.Contains("\n", p.Get<TextMesh>("GUI/MainMenu/PopupPanel/NewsText").text);
		Assert.NotEqual(Vector3.one, p.Get<Transform>("GUI/MainMenu/PopupPanel").localScale);
		p.Run("click GUI/MainMenu/PopupPanel");
		Assert.Contains("OpenURL: http://www.gamenews.example/full", p.Log.ToString());
	}

	[Fact]
	public void NewsWithoutAServerIsLoggedAndNotShown()
	{
		// No proxy is set here, so the news load fails, and its error reaches p.Log because Play
		// redirects the console.
		Play p = new Play();
		p.Run("wait 1.5");
		Assert.Contains("Error loading news: ", p.Log.ToString());
		Assert.False(p.Shown("GUI/MainMenu/PopupPanel"));
	}
}
