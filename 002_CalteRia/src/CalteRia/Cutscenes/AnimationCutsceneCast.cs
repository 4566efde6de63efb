/*
 * Puts an AnimatedObject2d on the cutscene stage and forwards the cast's position, flip and alpha
 * to it. The animator exists only once AnimationSet is assigned, directly or by Read. Init then
 * initializes it and binds StartAnimation to it, so the set must be assigned before Init. Reset
 * replays the start animation with the start flip and current alpha. Tick advances it only while
 * visible, and Render draws it at world position, then restores its local position.
 */
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using Paris;

namespace CalteRia.Cutscenes;

[DisplayName("Animation")]
public class AnimationCutsceneCast : CutsceneCast, ICutsceneCastWithAnimator, ICutsceneCast
{
	[Browsable(false)]
	[XmlIgnore]
	public AnimatedObject2d Animator { get; protected set; }

	[AnimationPath]
	public string AnimationSet
	{
		get
		{
			if (Animator == null)
			{
				return string.Empty;
			}
			return Animator.AnimationSetPath;
		}
		// This setter creates the animator on first use, so it is what makes every
		// Animator-dependent member usable; in editor mode StartAnimation is bound here instead of
		// waiting for Init.
		set
		{
			if (Animator == null)
			{
				Animator = new AnimatedObject2d();
			}
			Animator.AnimationSetPath = value;
			if (ContextManager.Singleton.EditorMode)
			{
				StartAnimation.Source = Animator;
			}
		}
	}

	public AnimationID StartAnimation { get; set; } = new AnimationID();


	public bool StartHorizontalFlipped { get; set; }

	public override bool IgnoreCutsceneSkippingOnGameSync => false;

	public override bool HorizontalFlipped
	{
		get
		{
			return Animator.HorizontalFlipped;
		}
		set
		{
			if (Animator != null)
			{
				Animator.HorizontalFlipped = value;
			}
		}
	}

	public override Vector3 Position
	{
		get
		{
			return Animator.Position2D.ToVector3();
		}
		set
		{
			if (Animator != null)
			{
				Animator.SetPosition(value);
			}
		}
	}

	public override float Alpha
	{
		get
		{
			return base.Alpha;
		}
		set
		{
			base.Alpha = value;
			if (Animator != null)
			{
				Animator.AnimColor = Animator.AnimColor.WithAlpha(value);
			}
		}
	}

	public bool RenderFlashTexture { get; set; }

	[Browsable(false)]
	[XmlIgnore]
	public Color FlashColor { get; set; }

	public AnimationCutsceneCast()
	{
	}

	public override void Init()
	{
		base.Init();
		Animator.Init();
		StartAnimation.Source = Animator;
	}

	public override void Reset()
	{
		// base.Reset already sets Alpha to 1 and, by default, Position to zero through the
		// overrides below; after Animator.Reset the alpha is applied to the colour again.
		base.Reset();
		if (Animator != null)
		{
			Animator.Reset();
			Play(StartAnimation.ID);
			Animator.HorizontalFlipped = StartHorizontalFlipped;
			Animator.AnimColor = Animator.AnimColor.WithAlpha(Alpha);
		}
	}

	public override void Tick(float deltaTime)
	{
		base.Tick(deltaTime);
		if (IsVisible && Animator != null)
		{
			Animator.Tick(deltaTime);
		}
	}

	public override void Render(Vector3 parentPosition, float renderPriority)
	{
		if (IsVisible && Animator != null)
		{
			// The animator keeps the local position between frames and is moved to local plus
			// parent plus Offset only for drawing. For example, local (10,5) with parent (100,0)
			// draws at (110,5). It is then restored so Position keeps returning the local value.
			Vector3 localPosition = Position;
			Animator.SetPosition(localPosition + parentPosition + Offset);
			Animator.Render(renderPriority);
			if (RenderFlashTexture)
			{
				// Second pass over the same animation and frame, drawn in FlashColor.
				Animator.Render(renderPriority, Animator.CurrentAnimationID, Animator.CurrentFrameID, 1, FlashColor);
			}
			Animator.SetPosition(localPosition);
		}
	}

	public override Rectangle GetSelectionZone()
	{
		if (Animator != null)
		{
			return Animator.GetCurrentFrameRect(true);
		}
		return Rectangle.Empty;
	}

	public void Play(string anim)
	{
		Animator.Play(anim);
	}

	public override void Read(BinaryReader reader)
	{
		base.Read(reader);
		AnimationSet = reader.ReadString();
		StartAnimation.ID = reader.ReadString();
		StartHorizontalFlipped = reader.ReadBoolean();
		RenderFlashTexture = reader.ReadBoolean();
	}

	public override void Write(BinaryWriter writer)
	{
		base.Write(writer);
		writer.Write(AnimationSet);
		writer.Write(StartAnimation.ID);
		writer.Write(StartHorizontalFlipped);
		writer.Write(RenderFlashTexture);
	}
}
