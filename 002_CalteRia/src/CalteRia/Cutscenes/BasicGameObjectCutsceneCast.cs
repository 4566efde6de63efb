using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;

namespace CalteRia.Cutscenes;

/// <summary>
/// A cast standing for a game object of the scene. While the object exists, the cast's
/// position, flip, visibility and alpha are the object's (visibility and alpha through its
/// animator); the authored values are kept for when it does not.
/// </summary>
public abstract class BasicGameObjectCutsceneCast : CutsceneCast, ICutsceneCastWithGameObject, ICutsceneCastWithAnimator
{
	private Vector3 _position;
	private bool _horizontalFlipped;

	[Browsable(false)]
	[XmlIgnore]
	public abstract GameObject2d GameObject { get; }

	[Browsable(false)]
	[XmlIgnore]
	public virtual AnimatedObject2d Animator => (GameObject as IAnimatedGameObject)?.Animator;

	/// <summary>
	/// The object's state comes with the game sync, so the cast's actions are skipped when a
	/// cutscene is fast-forwarded for one.
	/// </summary>
	public override bool IgnoreCutsceneSkippingOnGameSync => true;

	/// <summary>
	/// The object stays where it is when the cutscene resets.
	/// </summary>
	public override bool ShouldClearPositionOnReset => false;

	public override Vector3 Position
	{
		get
		{
			return GameObject != null ? GameObject.Position : _position;
		}
		set
		{
			_position = value;
			if (GameObject != null)
			{
				GameObject.Position = value;
			}
		}
	}

	public override bool HorizontalFlipped
	{
		get
		{
			return GameObject != null ? GameObject.HorizontalFlipped : _horizontalFlipped;
		}
		set
		{
			_horizontalFlipped = value;
			if (GameObject != null)
			{
				GameObject.HorizontalFlipped = value;
			}
		}
	}

	public override bool IsVisible
	{
		get
		{
			return Animator != null ? Animator.Visible : base.IsVisible;
		}
		set
		{
			base.IsVisible = value;
			if (Animator != null)
			{
				Animator.Visible = value;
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

	public virtual void Play(string anim)
	{
		Animator?.Play(anim);
	}
}
