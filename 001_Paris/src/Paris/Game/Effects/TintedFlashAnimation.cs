/*
 * Describes a tint flash as a mode, a per-colour step time and an array of colours to play in
 * order. Three factories sample a curve every 0.01 s into that array: a delayed lerp, a stepped
 * flash with a repeating fade-out, and an alpha pulse. Negative durations are clamped to 0, so
 * all-zero durations produce an empty colour array. Fixed presets at the end supply short
 * hand-written sequences with their own step times.
 */
using System;
using Microsoft.Xna.Framework;

namespace Paris.Game.Effects;

public class TintedFlashAnimation
{
	/// <summary>
	/// Create a lerp from the start color to the end color with the specified durations for each lerp section.
	/// </summary>
	public static TintedFlashAnimation CreateLerp(TintedFlashMode mode, Color startColor, Color endColor, float delayDuration, float blendDuration, float holdDuration)
	{
		// The sampling step is also passed as the animation's Delay, so each array entry covers
		// 0.01 s.
		const float timeStep = 0.01f;

		delayDuration = Math.Max(delayDuration, 0f);
		blendDuration = Math.Max(blendDuration, 0f);
		holdDuration = Math.Max(holdDuration, 0f);

		float totalDuration = delayDuration + blendDuration + holdDuration;
		// Example: delay 0.1, blend 0.2, hold 0.1 add up to 0.4 s, about 40 samples; sample 20 at
		// 0.2 s gets (0.2 - 0.1) / 0.2 = 0.5.
		int frameCount = (int) Math.Ceiling(totalDuration / timeStep);

		Color[] colors = new Color[frameCount];

		for (int i = 0; i < frameCount; i++)
		{
			float time = i * timeStep;

			// Calculate lerp factor for the current time step
			float lerpValue = blendDuration != 0f
				? ParisMath.Clamp((time - delayDuration) / blendDuration, 0f, 1f)
				: (time >= delayDuration ? 1f : 0f);

			var color = Color.Lerp(startColor, endColor, lerpValue);
			colors[i] = color;
		}

		return new TintedFlashAnimation(mode, timeStep, colors);
	}

	/// <summary>
	/// Create a flash that goes flashes quickly then fade to a color along a typical fade curve.
	/// </summary>
	public static TintedFlashAnimation CreateSmoothFlash(TintedFlashMode mode, Color preFlashColor, Color flashStartColor, Color flashEndColor,
		Color postFlashColor, float startDuration, int startStepCount, float blendDuration, int blendStepCount, float holdDuration, float endDuration, int endStepCount, int endRepeats)
	{
		const float timeStep = 0.01f;

		startDuration = Math.Max(startDuration, 0f);
		blendDuration = Math.Max(blendDuration, 0f);
		holdDuration = Math.Max(holdDuration, 0f);
		endDuration = Math.Max(endDuration, 0f);
		// At least one fade-out pass always runs, even when endRepeats is 0 or negative.
		endRepeats = Math.Max(endRepeats, 1);

		float totalDuration = startDuration + blendDuration + holdDuration + endDuration * endRepeats;
		int frameCount = (int) Math.Ceiling(totalDuration / timeStep);

		Color[] colors = new Color[frameCount];

		for (int i = 0; i < frameCount; i++)
		{
			float time = i * timeStep;

			// Linear ramp up
			Color color;
			if (time < startDuration)
			{
				color = Color.Lerp(preFlashColor, flashStartColor, startDuration != 0f ? ParisMath.SnapToFraction(ParisMath.Clamp(time / startDuration, 0f, 1f), startStepCount) : 1f);
			}
			// Linear blend up
			else if (time < startDuration + blendDuration + holdDuration)
			{
				// This branch also covers the hold time, where the clamp keeps the factor at 1 so
				// the flash end colour is held.
				color = Color.Lerp(flashStartColor, flashEndColor, blendDuration != 0f ? ParisMath.SnapToFraction(ParisMath.Clamp((time - startDuration) / blendDuration, 0f, 1f), blendStepCount) : 1f);
			}
			// Repeated blend down
			else 
			{
				// The modulo restarts the fade-out every endDuration, producing endRepeats passes;
				// the last sample is forced to 1 so the sequence ends on postFlashColor.
				color = Color.Lerp(flashEndColor, postFlashColor,
					endDuration != 0 && i < frameCount - 1 ? ParisMath.SnapToFraction(((time - startDuration - blendDuration - holdDuration) % endDuration) / endDuration, endStepCount) : 1f);
			}

			colors[i] = color;
		}

		return new TintedFlashAnimation(mode, timeStep, colors);
	}

	/// <summary>
	/// Create a pulse that goes quickly from transparent to the pulse color, waits a bit, then slowly fades to transparent.
	/// </summary>
	/// <param name="stepCount">Number of steps of the fade in and fade out.</param>
	public static TintedFlashAnimation CreatePulse(TintedFlashMode mode, Color pulseColor, float fadeInDuration, float fadeInHoldDuration, float fadeOutDuration,
		float fadeOutHoldDuration, int stepCount)
	{
		const float timeStep = 0.01f;

		fadeInDuration = Math.Max(fadeInDuration, 0f);
		fadeInHoldDuration = Math.Max(fadeInHoldDuration, 0f);
		fadeOutDuration = Math.Max(fadeOutDuration, 0f);
		fadeOutHoldDuration = Math.Max(fadeOutHoldDuration, 0f);

		float totalDuration = fadeInDuration + fadeInHoldDuration + fadeOutDuration + fadeOutHoldDuration;
		int frameCount = (int) Math.Ceiling(totalDuration / timeStep);

		Color[] colors = new Color[frameCount];

		for (int i = 0; i < frameCount; i++)
		{
			float time = i * timeStep;

			// The factor rises over fadeInDuration, is clamped at 1 through the hold, falls over
			// fadeOutDuration and is clamped at 0 through the final hold; with no fade-out time it
			// drops to 0 right after the hold.
			float pulseFactor = time < fadeInDuration + fadeInHoldDuration 
				? (fadeInDuration > 0f ? ParisMath.Clamp(time / fadeInDuration, 0f, 1f) : 1f) 
				: (fadeOutDuration > 0f ? ParisMath.Clamp(1f - (time - fadeInDuration - fadeInHoldDuration) / fadeOutDuration, 0f, 1f) : 0f);

			pulseFactor = ParisMath.SnapToFraction(pulseFactor, stepCount);

			// The pulse colour's own alpha is scaled, so a 255-alpha colour at factor 0.5 ends up
			// at half alpha.
			colors[i] = pulseColor.WithAlpha(pulseColor.A / 255f * pulseFactor);
		}

		return new TintedFlashAnimation(mode, timeStep, colors);
	}

	/// <summary>
	/// Callers pass the time between colours as delay; the array is kept as given.
	/// </summary>
	public TintedFlashAnimation(TintedFlashMode mode, float delay, Color[] colors)
	{
		Delay = delay;
		Mode = mode;
		Colors = colors;
	}

	public float Delay { get; }

	public TintedFlashMode Mode { get; }

	public Color[] Colors { get; }

	// Customize individual animations
	public static readonly TintedFlashAnimation HURT = new TintedFlashAnimation(TintedFlashMode.Flash, 0.03f,
		new Color[]
		{
			new Color(193, 33, 0),
			Color.Transparent,
			new Color(193, 33, 0)
		});
	/// <summary>
	/// The presets step through a few colours at a fixed Delay, alternating with Transparent or
	/// ramping alpha up or down.
	/// </summary>
	public static readonly TintedFlashAnimation SUCKINPORTAL = new TintedFlashAnimation(TintedFlashMode.Flash, 0.05f,
		new Color[]
		{
			Color.White,
			Color.Transparent,
			Color.White,
		});
	public static readonly TintedFlashAnimation SUCKINSURVIVALPORTAL = new TintedFlashAnimation(TintedFlashMode.Flash, 0.033f,
		new Color[]
		{
			Color.White.WithAlpha(0.33f),
			Color.White.WithAlpha(0.67f),
			Color.White
		});
	public static readonly TintedFlashAnimation SPITOUTSURVIVALPORTAL = new TintedFlashAnimation(TintedFlashMode.Flash, 0.033f,
		new Color[]
		{
			Color.White,
			Color.White.WithAlpha(0.8f),
			Color.White.WithAlpha(0.6f),
			Color.White.WithAlpha(0.4f),
			Color.White.WithAlpha(0.2f),
			Color.Transparent
		});
}
