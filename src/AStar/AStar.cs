using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NetworkedCombatEngine;

namespace AStar
{
	//Finds the shortest path between two tiles across empty tiles; the goal may hold a unit
	public class AStar
	{
		//the nodes from start to goal, both included; empty when there is no path
		public ArrayList Solution = new ArrayList();
		
		public void FindPath(HexNode start, HexNode goal)
		{
			Solution = new ArrayList();
			start.Goal = goal;
			List<HexNode> open = new List<HexNode> { start };
			HashSet<TileModel> closed = new HashSet<TileModel>();
			while (open.Count > 0)
			{
				HexNode node = open.OrderBy(n => n.Estimate).First();
				open.Remove(node);
				if (node.Tile == goal.Tile)
				{
					for (; node != null; node = node.Parent)
					{
						Solution.Insert(0, node);
					}
					return;
				}
				if (closed.Add(node.Tile))
				{
					foreach (TileModel next in node.Grid.FindTilesInRange(node.Tile, 1))
					{
						if ((next.IsEmpty() || next == goal.Tile) && !closed.Contains(next))
						{
							open.Add(new HexNode(next, node.Grid, node, goal, node.Cost + 1));
						}
					}
				}
			}
		}
	}
}
