/*
 * Reads every level file into descriptions when the single instance is built, and again on listing
 * or deletion, keeping a name-to-path map so a level's text can be fetched by name. The generic
 * folder beside the assembly is read before the user's folder, each in sorted path order, so list
 * indices follow that order and ActiveIndex points into it. The sort helpers reorder the caller's
 * array in place.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using MonsterBallModel;

//Lists the levels: the generic ones beside the game, and the user's own, which can be deleted
public class LevelManager
{
	public enum SortedBy { Name, Date, Rating }
	
	/// <summary>
	/// the folder of the running assembly; IsGenericLevel compares a file's directory with this
	/// exact string
	/// </summary>
	private static readonly string genericFolder = Path.Combine(Path.GetDirectoryName(typeof(LevelManager).Assembly.Location), "Levels");
	
	private static LevelManager instance = new LevelManager();
	
	private List<LevelDescription> levels = new List<LevelDescription>();
	/// <summary>
	/// level name to file path; a later file with the same name replaces the earlier path, while
	/// levels keeps both descriptions
	/// </summary>
	private Dictionary<string, string> files = new Dictionary<string, string>();
	
	//index of the level to play, in the order of Names
	public int ActiveIndex;
	
	public static LevelManager Instance
	{
		get
		{
			return instance;
		}
	}
	
	private LevelManager()
	{
		Load();
	}
	
	//reads the levels again, the user's folder included
	private void Load()
	{
		levels.Clear();
		files.Clear();
		// the generic folder comes first, so its levels take the lowest indices
		foreach (string folder in new[] { genericFolder, Path.Combine(Application.persistentDataPath, "Levels") })
		{
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f))
				{
					LevelDescription description = new LevelDescription(File.ReadAllText(file));
					levels.Add(description);
					files[description.Name] = file;
				}
			}
		}
	}
	
	public string[] Names
	{
		get
		{
			return levels.Select(l => l.Name).ToArray();
		}
	}
	
	public LevelDescription[] DescriptionsArray
	{
		get
		{
			// reading again makes the listing reflect files added or deleted since, which can
			// shift the index a level has
			Load();
			return levels.ToArray();
		}
	}
	
	public int Count
	{
		get
		{
			return levels.Count;
		}
	}
	
	public LevelDescription CurrentDescription
	{
		get
		{
			// throws when ActiveIndex is outside 0 to Count - 1
			return levels[ActiveIndex];
		}
	}
	
	public string GetLevelByName(string name)
	{
		return File.ReadAllText(files[name]);
	}
	
	public bool HasLevel(string name)
	{
		return files.ContainsKey(name);
	}
	
	public bool IsGenericLevel(string name)
	{
		return HasLevel(name) && Path.GetDirectoryName(files[name]) == genericFolder;
	}
	
	public int GetLevelId(string name)
	{
		// -1 when no level has that name
		return levels.FindIndex(l => l.Name == name);
	}
	
	public void DeleteLevel(string name)
	{
		File.Delete(files[name]);
		Load();
	}
	
	public void SortDescriptionsByName(LevelDescription[] descriptions)
	{
		// the sorted copy is written back over the same array, so the caller's array itself ends
		// up ordered
		descriptions.OrderBy(d => d.Name, System.StringComparer.OrdinalIgnoreCase).ToArray().CopyTo(descriptions, 0);
	}
	
	//newest first
	public void SortDescriptionsByDate(LevelDescription[] descriptions)
	{
		descriptions.OrderByDescending(d => d.Date).ToArray().CopyTo(descriptions, 0);
	}
	
	//best first
	public void SortDescriptionsByRating(LevelDescription[] descriptions)
	{
		descriptions.OrderByDescending(d => d.Rating).ToArray().CopyTo(descriptions, 0);
	}
}
