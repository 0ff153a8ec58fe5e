/*
 * Builds the game model from level XML. The root's mode attribute names the game kind, each row
 * element's text is split at spaces into tile codes, and each unit element places a ball on a
 * tile. Tiles get Ids in reading order through HexGrid.Add, skipping gaps. AddUnit numbers balls
 * Units.Count + 1, and GetUnit reads that number back as list index Id - 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using NetworkedCombatEngine;

namespace MonsterBallModel
{
	public enum MonsterBallGame { Annihilation, BaseCapturing }
	
	//The board and the balls of a game, built from a level file: rows of tile codes and units
	public class MBModel
	{
		//a code a tile type; G and R are the bases of green and red, "?" marks a secret tile, "-" a gap
		private const string codes = ".BFSCDKETP";
		
		public HexGrid Grid;
		public List<MonsterBallUnit> Units = new List<MonsterBallUnit>();
		public MonsterBallGame Game;
		
		public MBModel(string xml, Player green, Player red)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlElement root = doc.DocumentElement;
			Game = (MonsterBallGame)Enum.Parse(typeof(MonsterBallGame), root.GetAttribute("mode"));
			// RemoveEmptyEntries makes runs of spaces harmless, so "F  B" gives the two codes F
			// and B.
			string[][] rows = root.SelectNodes("row").Cast<XmlNode>().Select(r => r.InnerText.Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToArray();
			// The grid is as wide as the longest row, so shorter rows leave their last cells null.
			Grid = new HexGrid(rows.Length, rows.Max(r => r.Length));
			for (int i = 0; i < rows.Length; i++)
			{
				for (int j = 0; j < rows[i].Length; j++)
				{
					// The last character is the tile code and a leading '?' marks the tile secret.
					// So "?F" is a secret Fortress, while a plain "F" is not secret, since its
					// first character is F.
					char code = rows[i][j][rows[i][j].Length - 1];
					if (code != '-')
					{
						MBTileModel tile = new MBTileModel { I = i, J = j, Secret = rows[i][j][0] == '?' };
						// The position in codes matches the TileType order: '.' gives 0 (Normal),
						// 'B' gives 1 (Bazooka), and so on up to 'P', which gives 9 (Phantom).
						tile.Type = code == 'G' || code == 'R' ? TileType.Base : (TileType)codes.IndexOf(code);
						tile.BaseOwner = code == 'G' ? "green" : code == 'R' ? "red" : null;
						Grid.Add(tile);
					}
				}
			}
			foreach (XmlElement u in root.SelectNodes("unit"))
			{
				string owner = u.GetAttribute("owner");
				TileModel tile = Grid.GetTile(int.Parse(u.GetAttribute("row")), int.Parse(u.GetAttribute("col")));
				// Any owner other than "green" or "red" gives a null owner, which AddUnit turns
				// into a white ball.
				AddUnit(owner == "green" ? green : owner == "red" ? red : null, tile, int.Parse(u.GetAttribute("size")));
			}
		}
		
		public MonsterBallUnit AddUnit(Player owner, TileModel tile, int size)
		{
			MonsterBallUnit unit = new MonsterBallUnit { Id = Units.Count + 1, Owner = owner, TileId = tile.Id, Size = size };
			unit.Mode = owner == null ? MonsterBallUnitMode.White : MonsterBallUnitMode.Normal;
			// A player's ball is named by its tag plus its Id, such as "green3"; a white ball is
			// named "white" plus its Id.
			unit.Name = (owner == null ? "white" : owner.Tag) + unit.Id;
			// The tile records its ball, so the tile's IsEmpty is false from here on.
			tile.UnitId = unit.Id;
			Units.Add(unit);
			return unit;
		}
		
		public MonsterBallUnit GetUnit(int id)
		{
			// Id 0 and Ids past the last ball give null.
			return id > 0 && id <= Units.Count ? Units[id - 1] : null;
		}
		
		public ArrayList GetAlifeUnits()
		{
			// Dead balls stay in Units so that Ids keep matching list positions; this filters them
			// out into a new list.
			return new ArrayList(Units.Where(u => !u.Dead).ToList());
		}
		
		public ArrayList GetAlifeUnitsForPlayer(Player player)
		{
			return new ArrayList(Units.Where(u => !u.Dead && u.Owner == player).ToList());
		}
		
		public ArrayList GetWhiteUnits()
		{
			// White balls are the ones with a null owner.
			return GetAlifeUnitsForPlayer(null);
		}
		
		public MBTileModel GetBase(string tag)
		{
			// Returns null when no base belongs to the given tag.
			return Grid.Tiles.Cast<MBTileModel>().FirstOrDefault(t => t.Type == TileType.Base && t.BaseOwner == tag);
		}
	}
}
