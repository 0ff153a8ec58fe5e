using System.Collections.Generic;
using UnityEngine;

namespace AchievementsSystem
{
	//An achievement reached in a game: its name and its level, 1 to 3
	public class Achievement
	{
		public string Name;
		public int Level;
		
		public Achievement(string name, int level)
		{
			Name = name;
			Level = level;
		}
	}
	
	//The pictures of the achievements and of their levels
	public class AchievementHelper
	{
		private static AchievementHelper instance = new AchievementHelper();
		
		private Dictionary<string, Mesh> meshes = new Dictionary<string, Mesh>();
		
		public static AchievementHelper Instance
		{
			get
			{
				return instance;
			}
		}
		
		public Mesh GetIconMesh(Achievement achievement)
		{
			return GetMesh("icon" + achievement.Name);
		}
		
		public Mesh GetLevelMesh(Achievement achievement)
		{
			return GetMesh("level" + achievement.Level);
		}
		
		private Mesh GetMesh(string name)
		{
			if (!meshes.ContainsKey(name))
			{
				meshes[name] = new Mesh { name = name };
			}
			return meshes[name];
		}
	}
}
