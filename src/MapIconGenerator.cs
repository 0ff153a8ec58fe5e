using System.Collections.Generic;
using UnityEngine;
using MonsterBallModel;
using NetworkedCombatEngine;

//Draws a level's picture from its file: a pixel a tile, coloured by the tile's type and by the ball on it
public class MapIconGenerator
{
	private static Dictionary<string, Texture2D> icons = new Dictionary<string, Texture2D>();
	
	//a colour a tile type; a secret tile shows as a normal one
	private static Color[] tileColors =
	{
		Color.gray, new Color(0.5f, 0.3f, 0), new Color(0.4f, 0.4f, 0.6f), new Color(0.6f, 0.8f, 0.2f),
		new Color(0, 0.6f, 0.8f), new Color(0.8f, 0.5f, 0.8f), new Color(0.7f, 0.6f, 0.3f), new Color(1, 0.5f, 0),
		new Color(1, 1, 0), new Color(0.8f, 0.8f, 0.9f), new Color(0.2f, 0.2f, 0.2f)
	};
	
	public static Texture2D GenerateIconForMapFromXML(string name, string xml)
	{
		if (!icons.ContainsKey(name))
		{
			MBModel model = new MBModel(xml, new Player(1, "green", ""), new Player(2, "red", ""));
			Texture2D icon = new Texture2D(model.Grid.Columns, model.Grid.Rows);
			foreach (MBTileModel tile in model.Grid.Tiles)
			{
				MonsterBallUnit unit = model.GetUnit(tile.UnitId);
				Color color = tileColors[tile.Secret ? 0 : (int)tile.Type];
				if (unit != null)
				{
					color = unit.OwnerId == 1 ? Color.green : unit.OwnerId == 2 ? Color.red : Color.white;
				}
				icon.SetPixel(tile.J, model.Grid.Rows - 1 - tile.I, color);
			}
			icon.Apply();
			icons[name] = icon;
		}
		return icons[name];
	}
}
