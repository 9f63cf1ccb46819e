/*
 * Steps an Image's overrideSprite through a list of frames at a fixed rate, either looping or
 * stopping on the last frame. OnEnable can randomise the start frame, starts the coroutine and
 * shows the current frame at once. OnDisable stops playback. The anim field also serves as the
 * playing flag that Play checks, so a second coroutine is never started.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Simple system used to show an animation.
/// </summary>
public class FrameAnimation : MonoBehaviour
{
    public Image image;

	public List<Sprite> frames;
	public float fps = 12.0f;
	public bool isLoopable = true;
	public bool autoPlay = true;
	public bool randomStart = true;

	private int currentFrameIndex;
	private IEnumerator anim;

	private void OnEnable()
	{
		if(randomStart)
			RandomStart();

		if(autoPlay)
			Play();

		UpdateFrame();
	}

	private void OnDisable()
	{
		Stop();
	}

	public void RandomStart()
	{
		currentFrameIndex = UnityEngine.Random.Range(0, frames.Count);
	}

	public void Stop()
	{
		if(anim != null)
		{
			StopCoroutine(anim);
			anim = null;
		}
	}

	public void Play()
	{
		if(anim != null)
			return;

		StartCoroutine(anim = FrameIterator());
	}

	private IEnumerator FrameIterator()
	{
		// A finished one-shot restarts from the beginning: -1 becomes 0 after the first increment.
		if(!isLoopable && currentFrameIndex >= frames.Count - 1)
			currentFrameIndex = -1;

		while(true)
		{
			currentFrameIndex++;

			if(isLoopable)
			{
				// Wraps to the first frame: index 5 in a 5-frame list becomes 0.
				currentFrameIndex = currentFrameIndex % frames.Count;
			}
			else if(currentFrameIndex >= frames.Count)
			{
				currentFrameIndex = frames.Count - 1;
				anim = null;
				yield break;
			}

			UpdateFrame();

			yield return new WaitForSeconds(1 / fps);
		}
	}

	public void UpdateFrame()
	{
		Sprite frame = frames[currentFrameIndex];
		image.overrideSprite = frame;
	}
}
