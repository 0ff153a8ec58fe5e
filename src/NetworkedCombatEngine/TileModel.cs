using System;
using System.Collections.Generic;
using System.Linq;

namespace NetworkedCombatEngine
{
	//A tile of the hex board at row I, column J; Id starts at 1, since 0 means "no tile"
	public class TileModel
	{
		public int Id;
		public int I;
		public int J;
		public int Type;
		public int UnitId;
		
		public bool IsEmpty()
		{
			return UnitId == 0;
		}
		
		//the distance in hex steps, through cube coordinates; odd rows are shifted half a tile right
		public int Distance(TileModel other)
		{
			int dx = J - (I - (I & 1)) / 2 - other.J + (other.I - (other.I & 1)) / 2;
			int dz = I - other.I;
			return Math.Max(Math.Abs(dx), Math.Max(Math.Abs(dz), Math.Abs(dx + dz)));
		}
	}
	
	//The hex board: rows of tiles, with gaps where a row has no tile
	public class HexGrid
	{
		public int Rows;
		public int Columns;
		public List<TileModel> Tiles = new List<TileModel>();
		private TileModel[,] cells;
		
		public HexGrid(int rows, int columns)
		{
			Rows = rows;
			Columns = columns;
			cells = new TileModel[rows, columns];
		}
		
		public void Add(TileModel tile)
		{
			tile.Id = Tiles.Count + 1;
			Tiles.Add(tile);
			cells[tile.I, tile.J] = tile;
		}
		
		public TileModel GetTile(int id)
		{
			return id > 0 && id <= Tiles.Count ? Tiles[id - 1] : null;
		}
		
		public TileModel GetTile(int i, int j)
		{
			return i >= 0 && j >= 0 && i < Rows && j < Columns ? cells[i, j] : null;
		}
		
		public TileModel GetLeft(TileModel tile)
		{
			return GetTile(tile.I, tile.J - 1);
		}
		
		public TileModel GetRight(TileModel tile)
		{
			return GetTile(tile.I, tile.J + 1);
		}
		
		public List<TileModel> FindTilesInRange(TileModel tile, int range)
		{
			return Tiles.Where(t => t != tile && t.Distance(tile) <= range).ToList();
		}
	}
}
