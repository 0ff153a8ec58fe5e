using System.Linq;
using System.Xml;
using UnityEngine;
using MonsterBallModel;
using NetworkedCombatEngine;

//Shows the hints of the tutorial level on the game screen, one at a time
public class TutorialManager : MonoBehaviour
{
	private static TutorialManager instance;
	
	public TextMesh hintText;
	
	private MBModel game;
	private string[] hints;
	private int next;
	
	public static TutorialManager Instance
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
	
	//shows the next hint; a new game starts again from the first
	public void TurnFinished()
	{
		if (game != Combat.Model)
		{
			game = Combat.Model;
			next = 0;
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(LevelManager.Instance.GetLevelByName(LevelManager.Instance.CurrentDescription.Name));
			hints = doc.SelectNodes("//hint").Cast<XmlNode>().Select(h => h.InnerText).ToArray();
		}
		hintText.text = next < hints.Length ? hints[next++] : "";
	}
}
