/*
 * A singleton set in Awake. Music and game-over clips replace the audio source's clip, so only one
 * of them plays at a time. Effects use PlayOneShot, which leaves the clip unchanged, so they can
 * overlap the music and each other.
 */
using UnityEngine;

//Plays the game's sounds: music and the game-over sounds on the object's audio source, effects as one-shots
public class Sounds : MonoBehaviour
{
	private static Sounds instance;
	
	public AudioClip introMusic;
	public AudioClip ingameMusic;
	public AudioClip gameWon;
	public AudioClip gameLost;
	public AudioClip selectBall;
	public AudioClip deselectBall;
	public AudioClip moveSelection;
	public AudioClip duplicatorMachine;
	public AudioClip ballSlice;
	public AudioClip missilesBall;
	public AudioClip basketLand;
	public AudioClip phantomAppears;
	public AudioClip ballSick;
	public AudioClip clock;
	public AudioClip tileRefuse;
	
	public static Sounds Instance
	{
		get
		{
			return instance;
		}
	}
	
	void Awake()
	{
		instance = this;
	}
	
	void Play(AudioClip clip)
	{
		// Whatever clip was playing is replaced. For example, PlayGameWon during the in-game music
		// ends that music.
		audio.clip = clip;
		audio.Play();
	}
	
	void Stop(AudioClip clip)
	{
		// Only stops when this clip is the loaded one. So StopIntroMusic after PlayIngameMusic
		// leaves the in-game music playing.
		if (audio.clip == clip)
		{
			audio.Stop();
		}
	}
	
	public void PlayIntroMusic()
	{
		Play(introMusic);
	}
	
	public void StopIntroMusic()
	{
		Stop(introMusic);
	}
	
	public void PlayIngameMusic()
	{
		Play(ingameMusic);
	}
	
	public void StopIngameMusic()
	{
		Stop(ingameMusic);
	}
	
	public void PlayGameWon()
	{
		Play(gameWon);
	}
	
	public void PlayGameLost()
	{
		Play(gameLost);
	}
	
	public void StopGameOverSounds()
	{
		// Only one of the two can be loaded, so at most one of these calls has an effect.
		Stop(gameWon);
		Stop(gameLost);
	}
	
	public void PlaySelectBall()
	{
		// One-shots leave audio.clip unchanged, so the Stop checks above never match an effect
		// clip.
		audio.PlayOneShot(selectBall);
	}
	
	public void PlayDeselectBall()
	{
		audio.PlayOneShot(deselectBall);
	}
	
	public void PlayMoveSelection()
	{
		audio.PlayOneShot(moveSelection);
	}
	
	public void PlayDuplicatorMachine()
	{
		audio.PlayOneShot(duplicatorMachine);
	}
	
	public void PlayBallSlice()
	{
		audio.PlayOneShot(ballSlice);
	}
	
	public void PlayMissilesBall()
	{
		audio.PlayOneShot(missilesBall);
	}
	
	public void PlayBasketLand()
	{
		audio.PlayOneShot(basketLand);
	}
	
	public void PlayPhantomAppears()
	{
		audio.PlayOneShot(phantomAppears);
	}
	
	public void PlayBallSick()
	{
		audio.PlayOneShot(ballSick);
	}
	
	public void PlayClock()
	{
		audio.PlayOneShot(clock);
	}
	
	public void PlayTileRefuse()
	{
		audio.PlayOneShot(tileRefuse);
	}
}
