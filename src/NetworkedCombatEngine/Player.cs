namespace NetworkedCombatEngine
{
	//A side of the game: green has Id 1, red Id 2
	public class Player
	{
		public int Id;
		public string Tag;
		public string Name;
		
		public Player(int id, string tag, string name)
		{
			Id = id;
			Tag = tag;
			Name = name;
		}
	}
}
