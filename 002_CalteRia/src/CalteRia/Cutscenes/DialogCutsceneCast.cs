using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia.Audio;
using CalteRia.DialogSystem;
using CalteRia.Graphics.Font;
using Paris;

namespace CalteRia.Cutscenes;

/// <summary>
/// A dialog box in a cutscene: the settings are those of its Dialog, which the cast ticks and
/// draws while visible. Dialog actions show text in it with Play.
/// </summary>
[DisplayName("Dialog")]
public class DialogCutsceneCast : CutsceneCast
{
	private readonly Dialog _dialog = new Dialog();
	private Vector3 _position;

	public override bool IgnoreCutsceneSkippingOnGameSync => false;

	public override Vector3 Position
	{
		get
		{
			return _position;
		}
		set
		{
			_position = value;
			_dialog.Position = value.ToVector2();
		}
	}

	public Vector2 BoxSize
	{
		get => _dialog.BoxSize;
		set => _dialog.BoxSize = value;
	}

	public string BoxTexturePath
	{
		get => _dialog.BoxTexture;
		set => _dialog.BoxTexture = value;
	}

	public bool CenterText
	{
		get => _dialog.CenterTextHorizontal;
		set => _dialog.CenterTextHorizontal = value;
	}

	public Color DropShadowColor
	{
		get => _dialog.DropShadowColor;
		set => _dialog.DropShadowColor = value;
	}

	public Vector2 DropShadowOffset
	{
		get => _dialog.DropShadowOffset;
		set => _dialog.DropShadowOffset = value;
	}

	public bool IsInteractive
	{
		get => _dialog.IsInteractive;
		set => _dialog.IsInteractive = value;
	}

	public Vector2 LineOffset
	{
		get => _dialog.LineOffset;
		set => _dialog.LineOffset = value;
	}

	public string MoreArrowPath
	{
		get => _dialog.MoreArrowPath;
		set => _dialog.MoreArrowPath = value;
	}

	public Color TextColor
	{
		get => _dialog.TextColor;
		set => _dialog.TextColor = value;
	}

	public FontID TextFont
	{
		get => _dialog.TextFont;
		set => _dialog.TextFont = value;
	}

	public Vector2 TextOffset
	{
		get => _dialog.TextOffset;
		set => _dialog.TextOffset = value;
	}

	public SoundID TextSound
	{
		get => _dialog.TextSound;
		set => _dialog.TextSound = value;
	}

	public bool TextSoundEnabled
	{
		get => _dialog.TextSoundEnabled;
		set => _dialog.TextSoundEnabled = value;
	}

	public float TextSpeed
	{
		get => _dialog.TextSpeed;
		set => _dialog.TextSpeed = value;
	}

	/// <summary>
	/// Shows text, advancing on its own so that all of it is shown within duration seconds.
	/// </summary>
	public void Play(string text, float duration)
	{
		_dialog.Play(text, duration);
	}

	public override void Init()
	{
		base.Init();
		_dialog.Init();
	}

	public override void Reset()
	{
		base.Reset();
		_dialog.Stop();
	}

	public override void Uninit()
	{
		base.Uninit();
		_dialog.Uninit();
	}

	public override void Tick(float deltaTime)
	{
		base.Tick(deltaTime);
		if (IsVisible)
		{
			_dialog.Tick(deltaTime);
		}
	}

	/// <summary>
	/// The box follows the cutscene's position and the cast's offset.
	/// </summary>
	public override void Render(Vector3 parentPosition, float renderPriority)
	{
		if (!IsVisible)
		{
			return;
		}
		_dialog.Offset = (parentPosition + Offset).ToVector2();
		_dialog.RenderPriority = renderPriority;
		_dialog.Render();
	}
}
