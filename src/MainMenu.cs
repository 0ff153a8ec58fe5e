/*
 * Runs the main menu screen. On each load it restores the logo, shows the buy-full button, hides
 * the news popup, writes the game version and starts ReadNews. ReadNews downloads a news string,
 * strips its marker through ValidateNews, fills the popup and sets popupAnimating, which
 * LateUpdate turns into an elastic scale-in of the panel. The load and unload hooks switch logo,
 * music and weather effects depending on the screen entered from or left for, and AlignElements
 * pins elements to the screen edges.
 */
using UnityEngine;
using System.Collections;

//Manages main menu
public class MainMenu : MonoBehaviour, IGUIAlign
{
	public GameObject quitButton;
    public GameObject buyFullButton;
	public Transform versionText;
    
	//popup panel
    public GameObject popupPanel;
    /// <summary>
    /// 0 means idle and 1 means the popup is scaling in; LateUpdate only acts while it is above
    /// zero and sets it back to 0 when done.
    /// </summary>
    private int popupAnimating = 0;
    private float popupAnimationTime;
	
    public TextMesh newsText;
    
    private readonly string newsURL = "http://www.gamenews.example/news.php";
	
	//sets align manager - positioning of in-screen objects
	void Start()
	{
		AlignManager.Instance.AddScreen(GUIScreens.MainMenu, this);
	}

	//executes popup panel opening animation in main menu
	void LateUpdate()
	{
		if(GUIController.Instance.CurrentScreen == GUIScreens.MainMenu)
		{
			if(popupAnimating > 0)
			{
				if(popupAnimating == 1)
				{
	                //the panel appears
	                popupAnimationTime += Time.deltaTime * 2.4f;
	                float y = Tween.easeOutElastic(0.2f, 1.3f, popupAnimationTime);
	                // x follows the same curve shifted back by 0.5, so the panel widens after it
	                // grows tall; at the 2.4 rate that lag is about 0.21 seconds.
	                float x = Tween.easeOutElastic(0.2f, 1.3f, popupAnimationTime - 0.5f);
	                popupPanel.transform.localScale = new Vector3(x, y, 1);
					
	                // Time rises 2.4 units per second, so reaching 2 ends the tween after about
	                // 0.83 seconds and the last scale stays in place.
	                if(popupAnimationTime >= 2)
	                {
	                    popupAnimating = 0;
	                }
				}
            }
        }		
    }
	
	//brings logo to start position
	//hides popup panel
	//displays connected version of the game
    void BeforeLoad(GUIScreens from)
    {
		// The logo is reactivated only when arriving from the listed screens; any other source
		// leaves it as it is.
		switch(from)
		{
			case GUIScreens.None:
			case GUIScreens.GameMenu:
			case GUIScreens.ExitMenu:
			case GUIScreens.GameOverMenu:
			case GUIScreens.TutorialMenu:
			case GUIScreens.DemoPopupMenu:
				Logo.Instance.ActivateLogo();
            	Logo.Instance.ActivateLogoFading();
			break;
			default:
			break;
		}
		
        Logo.Instance.DeactivateButton();
		
        buyFullButton.SetActiveRecursively(true);
		
		popupPanel.SetActiveRecursively(false);
		
		TextMesh txtMesh = versionText.gameObject.GetComponent(typeof(TextMesh)) as TextMesh;
		txtMesh.text = GameVersion.Version;
		
        popupAnimating = 0;
        popupAnimationTime = 0;
		
        StartCoroutine(ReadNews());
    }
    
	//reads news in a separate coroutine from an external source (website)
	//displays the news in the popup panel
    IEnumerator ReadNews()
    {
        // Builds a query of the form ?platform=...&vendor=...&version=...&type=DEMO that is
        // appended to newsURL.
        string url = "?";
		url += "platform=" + Application.platform;
		url += "&vendor=" + GameVersion.Vendor;
		url += "&version=" + GameVersion.Version;
        url += "&type=DEMO";

        newsText.text = "";
        WWW www = new WWW(newsURL+url);
        // Suspends the coroutine until the request completes or fails; StopAllCoroutines in
        // BeforeUnload ends it early if the menu is left first.
        yield return www;

        if(www.error == null)
        {
            string newsString = ValidateNews(www.data);
            if(newsString != "")
            {
                yield return new WaitForSeconds(1);
                // The reply is split on '|': the first part is the news text, and a non-empty
                // second part becomes the panel's link and enables its button.
                string[] info = newsString.Split('|');
                popupAnimating = 1;
                popupPanel.SetActiveRecursively(true);

                TextWrapper.WrapText(newsText, info[0], 1.9f);

                if(info[1] != "")
                {
                    URLClickButton script = popupPanel.GetComponent(typeof(URLClickButton)) as URLClickButton;
                    script.url = info[1];

                    GUIButton button = popupPanel.GetComponent(typeof(GUIButton)) as GUIButton;
                    button.enabled = true;
                }
            }
            else
            {
                Debug.Log("Invalid response: "+www.data);
            }
        }
        else
        {
            Debug.Log("Error loading news: "+www.error);
        }
    }
	
	//validates news string
    private string ValidateNews(string newsText)
    {
        // Finds the first OK followed by a newline anywhere in the text and removes those three
        // characters, so OK, newline, Hello|x becomes Hello|x. Text without the marker yields an
        // empty string, which ReadNews logs as invalid.
        int index = newsText.IndexOf("OK\n");
        if(index != -1)
        {
            return newsText.Remove(index, 3);
        }
        else
        {
            return "";
        }
    }

    //triggers logo animation
    void AfterLoad(GUIScreens from)
    {
		switch(from)
		{
			case GUIScreens.None:
			case GUIScreens.GameMenu:
			case GUIScreens.ExitMenu:
			case GUIScreens.GameOverMenu:
			case GUIScreens.TutorialMenu:
			case GUIScreens.DemoPopupMenu:
				Logo.Instance.ActivateAnimation();
				Sounds.Instance.StopIngameMusic();
                Sounds.Instance.StopGameOverSounds();
                Sounds.Instance.StopIntroMusic();
				Sounds.Instance.PlayIntroMusic();
				Lightning.Instance.Enable();
                Rain.Instance.Enable();
			break;
			default:
			break;
		}
    }
	
	//Stops all active coroutines (fades logo, animations)
	//fades and pushes the main menu logo
    void BeforeUnload(GUIScreens to)
    {
        StopAllCoroutines();
        if(to != GUIScreens.DemoPopupMenu)
        {
            Logo.Instance.DeactivateLogoFading();
            Logo.Instance.DeactivateAnimationFading();
        }
    }

    //Fades main logo, animations, buttons - activates them
	//But does not do anything when in demo popup menu
    void AfterUnload(GUIScreens to)
    {
        if(to != GUIScreens.DemoPopupMenu)
        {
            Logo.Instance.ActivateButton();
	        Logo.Instance.ActivateButtonFading();
        }
    }
	
	//aligns quit button
	//aligns the version text
	//aligns popup panel displaying the news and unlock button (full version)
    public void AlignElements()
    {
        Camera mainCamera = GUIController.Instance.GUICamera;
		Vector3 leftPoint;
		Vector3 rightPoint;
		// Screen points at the left and right edges, taken at the near clip plane, give the z
		// bounds; quit and buy-full are offset by fixed amounts from the left and the version text
		// and popup from the right, the popup by half its depth plus 0.2.
		leftPoint = mainCamera.ScreenToWorldPoint(new Vector3(0, 0, mainCamera.nearClipPlane));
		rightPoint = mainCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0, mainCamera.nearClipPlane));
		quitButton.transform.position = new Vector3(quitButton.transform.position.x, quitButton.transform.position.y, leftPoint.z - 0.4f);
		versionText.position = new Vector3(versionText.position.x, versionText.position.y, rightPoint.z + 0.3f);
        
		buyFullButton.transform.position = new Vector3(buyFullButton.transform.position.x, buyFullButton.transform.position.y, leftPoint.z - 1.6f);
		Transform p = popupPanel.transform;
        popupPanel.transform.position = new Vector3(p.position.x, p.position.y, rightPoint.z + popupPanel.renderer.bounds.extents.z + 0.2f);
    }
}
