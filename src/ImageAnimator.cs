using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class ImageAnimator : MonoBehaviour
{
	[System.Serializable]
	public class ImageAnimation
	{
		public string animName;
		public Sprite[] images;
		public WrapMode wrapMode;
		public int fps;
	}

	public WrapMode defaultWrapMode = WrapMode.Clamp;

	public bool bPlayOnStart = true;

	// animation to play if nothing else has been started
	public int iPlayOnStartIndex = 0;

	public ImageAnimation[] animList = null;

	// current frame index
	public int iFrame = 0;

	// whether the animation is running
	private bool bPlaying = false;

	// whether the animation is paused
	private bool bPaused = false;

	private bool bChangingFrame = false;

	private int iLastAnimation;

	private Image mainsprite;

	private bool pong = false;

	// play an animation
	public void Play()
	{
		PerformPlay(0);
	}

	// play an animation depending on its string index
	public void Play(string anim)
	{
		// If no name matches, nothing plays and nothing is logged.
		for (int i = 0; i < animList.Length; i++)
		{
			if (animList[i].animName == anim)
			{
				PerformPlay(i);
				return;
			}
		}
	}

	// play an animation depending on its index in the animation array
	public void Play(int animIndex)
	{
		PerformPlay(animIndex);
	}

	public void PlayByName(string anim)
	{
		for (int i = 0; i < animList.Length; i++)
		{
			if (animList[i].animName == anim)
			{
				PerformPlay(i);
				return;
			}
		}
	}

	private void PerformPlay(int animIndex)
	{
		// Replaying the running, unpaused animation does nothing, so it is not reset to frame 0.
		// iLastAnimation starts at 0, so the first Play(0) gets through only because bPlaying is
		// false.
		if ((animIndex != iLastAnimation) || bPaused || !bPlaying)
		{
			StopAllCoroutines();
			StartCoroutine(ChangeSprite(animIndex));
		}
	}

	/// <summary>
	/// This steps one frame per call with no timing and ignores the wrap mode; it always loops back
	/// to 0.
	/// </summary>
	public void EditorPlay(int animIndex)
	{
		ImageAnimation spriteAnim = animList[animIndex];

		if (animIndex != iLastAnimation)
		{
			iLastAnimation = animIndex;
			bChangingFrame = false;
			iFrame = 0;
		}

		if (!bChangingFrame)
		{
			bChangingFrame = true;
			bPlaying = true;

			if (iFrame >= spriteAnim.images.Length)
			{
				iFrame = 0;
			}

			mainsprite.sprite = spriteAnim.images[iFrame];
			bChangingFrame = false;
			iFrame++;
		}
	}

	protected IEnumerator ChangeSprite(int animIndex)
	{
		ImageAnimation spriteAnim = animList[animIndex];
		// A Default wrap mode on the clip falls back to defaultWrapMode. The Default case below is
		// reached only if defaultWrapMode is also Default.
		WrapMode wrap = (spriteAnim.wrapMode == WrapMode.Default) ? defaultWrapMode : spriteAnim.wrapMode;
		bool playNext = true;

		if (animIndex != iLastAnimation)
		{
			iLastAnimation = animIndex;
			bChangingFrame = false;
			iFrame = 0;
			pong = false;
		}

		if (!bChangingFrame)
		{
			bChangingFrame = true;
			bPlaying = true;

			// && binds tighter than ||, so this tests "ran past the end going forward" or "ran
			// past the start going back".
			if (!pong && iFrame >= spriteAnim.images.Length || pong && iFrame <= -1)
			{
				switch (wrap)
				{
					case (WrapMode.Default):
					// WrapMode.Clamp has the same value as Once, so the default Clamp also ends
					// here and holds the last frame.
					case (WrapMode.Once):
					case (WrapMode.ClampForever):
						iFrame = spriteAnim.images.Length - 1;
						playNext = false;
						break;

					case (WrapMode.Loop):
						iFrame = 0;
						break;

					case (WrapMode.PingPong):
						if (!pong)
						{
							// With 5 frames, a forward pass leaves iFrame at 5 and it jumps to 3,
							// so frame 4 is not shown twice. A single-frame clip stays on 0.
							iFrame = (spriteAnim.images.Length > 1) ? spriteAnim.images.Length - 2 : spriteAnim.images.Length - 1;
							pong = true;
						}
						else
						{
							iFrame = (spriteAnim.images.Length > 1) ? 1 : 0;
							pong = false;
						}

						break;
				}
			}

			mainsprite.sprite = spriteAnim.images[iFrame];

			// The frame time is 1/fps seconds; fps 12 gives about 0.083 s. An fps of 0 gives an
			// infinite float wait rather than an exception.
			yield return new WaitForSeconds(1f / spriteAnim.fps);

			bChangingFrame = false;
			iFrame += (pong) ? -1 : 1;

			// Each frame starts a fresh coroutine. Stop resets iFrame to 0, but the image keeps
			// showing the last sprite.
			if (playNext)
				StartCoroutine(ChangeSprite(animIndex));
			else
				Stop();
		}
	}

	// stops playing the current animation and resets to frame 0
	public void Stop()
	{
		StopAllCoroutines();
		iFrame = 0;
		bPlaying = false;
		bPaused = false;
		bChangingFrame = false;
		pong = false;
	}

	// pauses playing the current animation
	public void Pause()
	{
		StopAllCoroutines();
		bPlaying = false;
		bPaused = false;
		bChangingFrame = false;
		pong = false;
	}

	// returns the animation currently playing
	public string Playing()
	{
		return animList[iLastAnimation].animName;
	}

	// checks whether the animator is playing
	public bool isPlaying
	{
		get
		{
			return bPlaying;
		}
	}

	//=============================================================================================
	// This section contains everything that deals with obtaining animation name/index
	//=============================================================================================

	// get animation index, -1 if none
	public int GetAnimationIndex(string requestedAnimationName)
	{
		for (int i = 0; i < animList.Length; i++)
		{
			if (animList[i].animName == requestedAnimationName)
			{
				return i;
			}
		}

		Debug.LogError("No animation \"" + requestedAnimationName + "\" found.");

		return -1;
	}

	public string GetAnimationName(int requestedAnimationIndex)
	{
		if ((requestedAnimationIndex <= (animList.Length - 1)) && (requestedAnimationIndex >= 0))
		{
			return animList[requestedAnimationIndex].animName;
		}
		else
		{
			if ((requestedAnimationIndex < 0) || (requestedAnimationIndex > (animList.Length - 1)))
			{
				Debug.LogError("Requested index is out of range");
				return string.Empty;
			}
		}

		return string.Empty;
	}

	//=============================================================================================
	// This section contains things that don't want to see but that are necessary for the script 
	// to work - like disabling/enabling etc. 
	//=============================================================================================

	void OnEnable()
	{
		// GetComponentInChildren checks this GameObject first, so the required Image is found
		// here.
		mainsprite = GetComponentInChildren<Image>();
		if (bPlayOnStart)
		{
			Play(iPlayOnStartIndex);
		}
	}

	void OnDisable()
	{
		Stop();
	}
}
