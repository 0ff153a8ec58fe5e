using System.Collections.Generic;

//Keeps each screen's aligner and aligns the screen's elements when it loads
public class AlignManager
{
	private static AlignManager instance = new AlignManager();
	
	private Dictionary<GUIScreens, IGUIAlign> aligners = new Dictionary<GUIScreens, IGUIAlign>();
	
	public static AlignManager Instance
	{
		get
		{
			return instance;
		}
	}
	
	public void AddScreen(GUIScreens screen, IGUIAlign align)
	{
		aligners[screen] = align;
	}
	
	public void Align(GUIScreens screen)
	{
		if (aligners.ContainsKey(screen))
		{
			aligners[screen].AlignElements();
		}
	}
}
