using System;
using System.Globalization;
using System.Xml;

namespace MonsterBallModel
{
	public enum GameMode { Annihilation, BaseCapturing }
	
	//What the map list shows of a level, read from the root element of its file
	public class LevelDescription
	{
		public string Name;
		public string Description;
		public int Rating;
		public DateTime Date;
		public GameMode GameMode;
		
		public LevelDescription(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlElement root = doc.DocumentElement;
			Name = root.GetAttribute("name");
			Description = root.GetAttribute("description");
			Rating = int.Parse(root.GetAttribute("rating"));
			Date = DateTime.Parse(root.GetAttribute("date"), CultureInfo.InvariantCulture);
			GameMode = (GameMode)Enum.Parse(typeof(GameMode), root.GetAttribute("mode"));
		}
	}
}
