/*
 * Cutscene action that fades the active scene's background and foreground ambient colours from
 * start to end colours over Duration seconds. Start resets the timer and, outside editor mode, can
 * replace either start colour with the scene's current colour. Each Tick then advances the timer
 * and writes the interpolated colours straight into Scene2d.Active. Every property setter
 * refreshes the UI display text, which shows "current" for start colours taken from the scene.
 */
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Scene;
using Paris;

namespace CalteRia.Cutscenes;

[DisplayName("Fade Playfield Ambient Colors")]
public class FadePlayfieldAmbientColorsAction : CutsceneAction
{
	private float _timer;

	private float _duration;

	/// <summary>
	/// When true, Start overwrites the background start colour with the scene's live colour; the
	/// foreground flag works the same way.
	/// </summary>
	private bool _backgroundColorStartFromCurrent = true;

	private Color _backgroundColorStart;

	private Color _backgroundColorEnd;

	private bool _foregroundColorStartFromCurrent = true;

	private Color _foregroundColorStart;

	private Color _foregroundColorEnd;

	[Category("Specific")]
	public float Duration
	{
		get
		{
			return _duration;
		}
		set
		{
			_duration = value;
			updateUIDisplay();
		}
	}

	[Category("Specific")]
	public bool BackgroundColorFromCurrent
	{
		get
		{
			return _backgroundColorStartFromCurrent;
		}
		set
		{
			_backgroundColorStartFromCurrent = value;
			updateUIDisplay();
		}
	}

	[Category("Specific")]
	public Color BackgroundColorStart
	{
		get
		{
			return _backgroundColorStart;
		}
		set
		{
			_backgroundColorStart = value;
			updateUIDisplay();
		}
	}

	[Category("Specific")]
	public Color BackgroundColorEnd
	{
		get
		{
			return _backgroundColorEnd;
		}
		set
		{
			_backgroundColorEnd = value;
			updateUIDisplay();
		}
	}

	[Category("Specific")]
	public bool ForegroundColorFromCurrent
	{
		get
		{
			return _foregroundColorStartFromCurrent;
		}
		set
		{
			_foregroundColorStartFromCurrent = value;
			updateUIDisplay();
		}
	}

	[Category("Specific")]
	public Color ForegroundColorStart
	{
		get
		{
			return _foregroundColorStart;
		}
		set
		{
			_foregroundColorStart = value;
			updateUIDisplay();
		}
	}

	[Category("Specific")]
	public Color ForegroundColorEnd
	{
		get
		{
			return _foregroundColorEnd;
		}
		set
		{
			_foregroundColorEnd = value;
			updateUIDisplay();
		}
	}

	/// <summary>
	/// With Duration 0 this is already true while the timer is still 0.
	/// </summary>
	public override bool IsDone => _timer >= Duration;

	public override string UIDisplay => $"Fade playfield ambient colors over {Duration} seconds. " + $"BG: {((!BackgroundColorFromCurrent) ? ColorHelper.ToHexColorString(BackgroundColorStart) : "current")} -> {ColorHelper.ToHexColorString(BackgroundColorEnd)}, " + $"FG: {((!ForegroundColorFromCurrent) ? ColorHelper.ToHexColorString(ForegroundColorStart) : "current")} -> {ColorHelper.ToHexColorString(ForegroundColorEnd)}";

	public override void Start(CutsceneCast cast, bool fastforward = false)
	{
		base.Start(cast, fastforward);
		_timer = 0f;
		Scene2d active = Scene2d.Active;
		// In editor mode the authored start colours are left alone. A captured colour is stored
		// through the property, so it replaces the start value kept on this action and the one
		// later written by Write.
		if (active != null && !ContextManager.Singleton.EditorMode)
		{
			if (BackgroundColorFromCurrent)
			{
				BackgroundColorStart = active.BackgroundAmbientColor;
			}
			if (ForegroundColorFromCurrent)
			{
				ForegroundColorStart = active.ForegroundAmbientColor;
			}
		}
	}

	public override void Tick(float deltaTime)
	{
		_timer += deltaTime;
		Scene2d active = Scene2d.Active;
		if (active != null)
		{
			// The fraction is timer divided by duration, clamped to 0..1, or 1 when duration is
			// not positive. For example, duration 2 and timer 0.5 give 0.25, a quarter of the way
			// from start to end, and any timer past 2 holds the end colour.
			active.BackgroundAmbientColor = ParisMath.Lerp(BackgroundColorStart, BackgroundColorEnd, (_duration > 0f) ? ParisMath.Clamp(_timer / _duration, 0f, 1f) : 1f);
			active.ForegroundAmbientColor = ParisMath.Lerp(ForegroundColorStart, ForegroundColorEnd, (_duration > 0f) ? ParisMath.Clamp(_timer / _duration, 0f, 1f) : 1f);
		}
		base.Tick(deltaTime);
	}

	public override void Read(BinaryReader reader)
	{
		base.Read(reader);
		// Field order must match Write exactly: duration, then flag, start and end for background,
		// then the same three for foreground.
		Duration = reader.ReadSingle();
		BackgroundColorFromCurrent = reader.ReadBoolean();
		BackgroundColorStart = ColorHelper.ReadRGBA(reader);
		BackgroundColorEnd = ColorHelper.ReadRGBA(reader);
		ForegroundColorFromCurrent = reader.ReadBoolean();
		ForegroundColorStart = ColorHelper.ReadRGBA(reader);
		ForegroundColorEnd = ColorHelper.ReadRGBA(reader);
	}

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(Duration);
		writer.Write(BackgroundColorFromCurrent);
		ColorHelper.WriteRGBA(writer, BackgroundColorStart);
		ColorHelper.WriteRGBA(writer, BackgroundColorEnd);
		writer.Write(ForegroundColorFromCurrent);
		ColorHelper.WriteRGBA(writer, ForegroundColorStart);
		ColorHelper.WriteRGBA(writer, ForegroundColorEnd);
	}
}
