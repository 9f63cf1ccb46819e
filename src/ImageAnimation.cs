using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Component for animating a Unity canvas image. A sequence of sprites will be switched over time to create an animated effect.
/// </summary>
public class ImageAnimation : UIBehaviour
{
	// play direction types
	public enum PlayDirection
	{
		FORWARD,
		REVERSE
	}

	// play loop types
	public enum PlayLoop
	{
		NONE,
		LOOP,
		YOYO
	}

	// image component showing the animation
	[SerializeField]
	public Image image;
	// sprites to use in animation
	[SerializeField]
	private Sprite[] sprites;
	// play when object is enabled?
	[Header("Auto Play")]
	[SerializeField]
	private bool autoPlay;
	// play direction for auto play
	[SerializeField]
	private PlayDirection direction;
	// play loop for auto play
	[SerializeField]
	private PlayLoop loop;
	// delay in seconds before animating
	[SerializeField]
	private float startDelay;
	// delay in seconds between loops
	[SerializeField]
	private float loopDelay;
	// animation speed (FPS) for auto play (sprites per second)
	[SerializeField]
	private int playFps;
	// animation speed (FPS) for manual play (same rules as above)
	private int fps = 20;
	// current frame/sprite index
	private int frame = 0;
	// holder for the coroutine that we are using to animate the frames
	private Coroutine coroutine;
	// utility flag for telling our coroutines when playing
	private bool playing = false;
	// active play direction (for auto or manual play)
	private PlayDirection playDirection;
	// active play loop (for auto or manual play)
	private PlayLoop playLoop;
	// delay in seconds before animating
	private WaitForSeconds delayStart;
	// delay in seconds between loops
	private WaitForSeconds delayLoop;
	// wait time - delay in seconds betweeen new frames of animation
	private WaitForSeconds wait = new WaitForSeconds(1f / 30f);
	// callback delegate
	private UnityAction callback;

	private void OnEnabled()
	{
		Frame = 0;

		DriftwoodIsland.DisplayUtil.SetNativeSizeFromSprite(image, image.sprite);
		image.SetNativeSize();
	}

	// called when the object is enabled
	protected override void OnEnable()
	{
		// if we are supposed to auto play, begin animating
		if(autoPlay)
			Play(direction, loop, null, startDelay, loopDelay, playFps);
	}

	// called when the object is disabled
	protected override void OnDisable()
	{
		// stop animating and rewind to the first sprite in the animation
		Stop(true);
	}

	// get the total frames in this animated set
	public int FrameCount
	{
		// Reads 0 with no sprite set, so a rewind by Stop asks the Frame setter for frame -1.
		get { return sprites == null ? 0 : sprites.Length; }
	}

	// get/set frame
	public int Frame
	{
		get { return frame; }
		set
		{
			// With no sprites, the index and the image stay as they are; this also absorbs that
			// -1.
			if(sprites == null || sprites.Length == 0)
				return;

			// clamp the requested frame within the available range
			frame = Mathf.Clamp(value, 0, sprites.Length - 1);
			// change image to requested frame
			image.overrideSprite = sprites[frame];
		}
	}

	// get/set fps
	public int Fps
	{
		get { return fps; }
		set
		{
			// if this is already the fps value, do nothing
			if(fps == value)
				return;

			// constrain to reasonable frame rates
			fps = Mathf.Clamp(value, 1, 60);
			// update wait parameter to requested fps
			wait = new WaitForSeconds(1f / fps);
		}
	}

	// begin an animation
	public void Play(PlayDirection direction = PlayDirection.FORWARD, PlayLoop loop = PlayLoop.NONE, UnityAction callback = null, float delayStart = 0f, float delayLoop = 0f, int fps = 30)
	{
		// animation has no defined set
		if(sprites == null)
			return;

		// update fps
		Fps = fps;
		// create delay parameters using requested values
		this.delayStart = delayStart > 0 ? new WaitForSeconds(delayStart) : null;
		this.delayLoop = delayLoop > 0 ? new WaitForSeconds(delayLoop) : null;
		// Direction is stored before Stop(true) so the rewind lands on the last sprite for REVERSE
		// and on the first for FORWARD.
		this.playDirection = direction;
		this.playLoop = loop;
		// stop current animation and rewind it
		Stop(true);
		// Assigned after Stop, because Stop clears the callback.
		this.callback = callback;

		// we are successful at enabling the animation
		if(gameObject.activeInHierarchy)
		{
			// StartCoroutine needs an active object. When the object is inactive, End runs the
			// callback at once, so the caller still gets notified.
			coroutine = StartCoroutine(Animate());
			playing = true;
		}
		// could not animate, end.
		else
		{
			End();
		}
	}

	// stop animation
	public void Stop(bool rewind)
	{
		// clear callback
		callback = null;

		// if we have an active coroutine, stop it
		if(coroutine != null)
		{
			StopCoroutine(coroutine);
			coroutine = null;
		}

		// set playing status to false
		playing = false;

		// if rewind is true, reset to first or last frame
		if(rewind)
			Frame = playDirection == PlayDirection.REVERSE ? FrameCount - 1 : 0;
	}

	// coroutine to animate all sprite frames
	private IEnumerator Animate()
	{
		// 1 (forward) or -1 (reverse)
		int playDir = playDirection == PlayDirection.REVERSE ? -1 : 1;
		// next frame to animate
		int frameNext = Frame;

		// wait for start delay if specified
		if(delayStart != null) yield return delayStart;

		// The body always yields before the while test, so playing is already true at the first
		// check even though Play sets it after StartCoroutine returns.
		do
		{
			// wait for next frame
			yield return wait;

			// determine next frame
			frameNext = Frame + playDir;

			// Stepping past either end hands control to the loop mode.
			if(frameNext >= sprites.Length || frameNext < 0)
			{
				// determine if we need to stop, loop, or yoyo forwards and backwards
				switch(playLoop)
				{
					case PlayLoop.NONE:
						// End clears playing, so the loop exits after this pass and the last
						// sprite stays shown.
						End();
						break;
					case PlayLoop.LOOP:
						if(delayLoop != null) yield return delayLoop;
						// Jumps back to the starting end: the last sprite for REVERSE, the first
						// for FORWARD.
						Frame = playDirection == PlayDirection.REVERSE ? sprites.Length - 1 : 0;
						break;
					case PlayLoop.YOYO:
						playDir *= -1;
						// The loop delay applies only when the direction flips back to the
						// configured one. Example: FORWARD with 4 sprites bounces 0..3..0 and
						// pauses only before climbing again.
						if(delayLoop != null && (playDir == 1 && playDirection == PlayDirection.FORWARD || playDir == -1 && playDirection == PlayDirection.REVERSE))
							yield return delayLoop;
						// Takes one step in the new direction at once so the end sprite is not
						// shown twice; with a single sprite this stays at 0.
						Frame = Mathf.Clamp(Frame + playDir, 0, sprites.Length - 1);
						break;
				}
			}
			else
			{
				// set new frame
				Frame = frameNext;
			}
		} while(playing);

		// A finished routine leaves no handle behind for Stop.
		coroutine = null;
	}

	// end animation
	private void End()
	{
		delayStart = null;
		delayLoop = null;
		playing = false;

		// if we have a callback, invoke it and clear it
		if(callback != null)
		{
			callback();
			callback = null;
		}
	}

	// call when you are done
	public void Destroy()
	{
		// After this, Play does nothing until SetSprites supplies a new set.
		delayStart = null;
		delayLoop = null;
		callback = null;
		StopAllCoroutines();
		coroutine = null;
		frame = 0;
		sprites = null;
	}

	/// <summary>
	/// Set the sprite array for this animation.
	/// </summary>
	/// <param name="sprites"></param>
	public void SetSprites(Sprite[] sprites)
	{
		// Null or empty arrays are ignored, so the previous set stays in place.
		if(sprites != null && sprites.Length > 0)
		{
			this.sprites = sprites;
		}
	}
}
