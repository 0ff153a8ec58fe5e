//The version of the game and who distributes it, sent with the news request
public class GameVersion
{
	public static readonly string Version = "1.0";
	public static readonly string Vendor = "standalone";
}
