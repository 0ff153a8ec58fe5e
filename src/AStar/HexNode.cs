using NetworkedCombatEngine;

namespace AStar
{
	//A step of a path on the hex board: its tile, the step before it, the goal, and the steps so far
	public class HexNode
	{
		public TileModel Tile;
		public HexGrid Grid;
		public HexNode Parent;
		public HexNode Goal;
		public int Cost;
		
		public HexNode(TileModel tile, HexGrid grid, HexNode parent, HexNode goal, int cost)
		{
			Tile = tile;
			Grid = grid;
			Parent = parent;
			Goal = goal;
			Cost = cost;
		}
		
		//steps so far plus the distance left, which never overestimates
		public int Estimate
		{
			get
			{
				return Cost + Tile.Distance(Goal.Tile);
			}
		}
	}
}
