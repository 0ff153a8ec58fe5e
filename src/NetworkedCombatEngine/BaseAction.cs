using System;
using System.Collections;
using System.Xml;

namespace NetworkedCombatEngine
{
	//An action of a player with a unit on a tile; written as XML, and read back, for saves, replays and the network
	public abstract class BaseAction : IAction
	{
		public int PlayerId;
		public int UnitId;
		public int TileId;
		
		public Player Player
		{
			get
			{
				return Combat.PlayerManager.Players[PlayerId - 1];
			}
		}
		
		//changes the model and tells what happened
		public abstract ArrayList Perform();
		
		public string GetXml(bool declaration)
		{
			return (declaration ? "<?xml version=\"1.0\"?>" : "") + string.Format("<{0} player=\"{1}\" unit=\"{2}\" tile=\"{3}\"/>", GetType().Name, PlayerId, UnitId, TileId);
		}
		
		public static BaseAction FromXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlElement e = doc.DocumentElement;
			BaseAction action = (BaseAction)Activator.CreateInstance(Type.GetType("MonsterBallModel." + e.Name));
			action.PlayerId = int.Parse(e.GetAttribute("player"));
			action.UnitId = int.Parse(e.GetAttribute("unit"));
			action.TileId = int.Parse(e.GetAttribute("tile"));
			return action;
		}
	}
}
