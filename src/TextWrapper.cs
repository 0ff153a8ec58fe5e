using UnityEngine;

//Breaks a text at spaces so that no line is wider than the given width
public class TextWrapper
{
	//the width of a character, in world units
	private const float charWidth = 0.1f;
	
	public static void WrapText(TextMesh textMesh, string text, float width = 3)
	{
		int max = (int)(width / charWidth);
		string result = "";
		string line = "";
		foreach (string word in text.Split(' '))
		{
			if (line.Length > 0 && line.Length + 1 + word.Length > max)
			{
				result += line + "\n";
				line = word;
			}
			else
			{
				line = line.Length > 0 ? line + " " + word : word;
			}
		}
		textMesh.text = result + line;
	}
}
