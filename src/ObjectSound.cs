/*
 * Plays its Inspector-chosen Sound through the scene's AudioManager; subclasses can override Play.
 */
using UnityEngine;

public class ObjectSound : MonoBehaviour
{
	public Sound sound;

	public virtual void Play()
	{
		AudioManager.Instance.Play(sound);
	}
}
