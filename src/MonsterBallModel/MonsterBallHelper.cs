namespace MonsterBallModel
{
	public static class MonsterBallHelper
	{
		//the path finder that the game shares
		public static AStar.AStar Astar = new AStar.AStar();
	}
}
