using UnityEngine;
using MonsterBallModel;

//A special tile's object; the tile messages that no other script takes play the clip of the same name
public class TileObject : MonoBehaviour
{
	public MBTileModel tile;
	
	public MBTileModel GetTile()
	{
		return tile;
	}
	
	void AnimateSplit()
	{
		animation.Play("AnimateSplit");
	}
	
	void AnimateSwallow()
	{
		animation.Play("AnimateSwallow");
	}
	
	void AnimateProcessing()
	{
		animation.Play("AnimateProcessing");
	}
	
	void StopProcessing()
	{
		animation.Play("StopProcessing");
	}
	
	void AnimateSpit()
	{
		animation.Play("AnimateSpit");
	}
	
	void Activate()
	{
		animation.Play("Activate");
	}
	
	void Launch()
	{
		animation.Play("Launch");
	}
	
	void Explosion()
	{
		animation.Play("Explosion");
	}
	
	void Deactivate()
	{
		animation.Play("Deactivate");
	}
	
	void AnimateExtraTurn()
	{
		animation.Play("AnimateExtraTurn");
	}
}
