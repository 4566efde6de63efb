/*
 * Drives a background prop for survival arenas. Each tick it switches to a victory or defeat
 * animation when the survival manager reports that state, and otherwise plays its configured
 * animation. It can also turn itself off when any player has picked a named character, with the
 * name resolved to a character index at every Reset.
 */
using System.ComponentModel;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.System;
using CalteRia.System.Attributes;
using Paris.Game.System;

namespace Paris.Game.Actor;

[DirectInstance()]
public class BasicSurvivalBackgroundObject : BasicAnimatedGameObject
{
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("Animation to play when survival arena is cleared.")]
	public AnimationID VictoryAnimation { get; set; } = new AnimationID();

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("Animation to play when survival arena is lost.")]
	public AnimationID DefeatAnimation { get; set; } = new AnimationID();

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
	[Category("Instance")]
	[Description("If character is being played, hide object.")]
	public string HideWhenCharacterInScene { get; set; } = "";

	/// <summary>
	/// A value of -1 means no character hides this object. Reset replaces it only when a name is
	/// set.
	/// </summary>
	private int _hideWhenCharacterInSceneIndex = -1;

	public BasicSurvivalBackgroundObject()
	{
	}

	public override string AnimationSet
	{
		get => base.AnimationSet;
		set
		{
			base.AnimationSet = value;
			// Both survival animations are rebound whenever the animation set changes, so their
			// IDs resolve in the new set.
			VictoryAnimation.Source = base.Animator;
			DefeatAnimation.Source = base.Animator;
		}
	}

	public override void Init()
	{
		base.Init();
		VictoryAnimation.Source = base.Animator;
		DefeatAnimation.Source = base.Animator;
	}

	public override void Uninit()
	{
		base.Uninit();
	}

	public override void Reset()
	{
		base.Reset();
		Animator.CurrentAnimationID = CurrentAnimation.GetAnimID();
		if (!string.IsNullOrEmpty(HideWhenCharacterInScene))
		{
			// The internal name is turned into an index once per reset, and the visibility check
			// each tick compares against that index.
			_hideWhenCharacterInSceneIndex = CharacterManager.Singleton.GetCharacterIndexByInternalName(HideWhenCharacterInScene);
		}

		UpdateCharacterVisibility();
	}

	public void UpdateCharacterVisibility()
	{
		// The check only ever deactivates the object. Nothing in this class turns it back on.
		if (Active)
		{
			if (_hideWhenCharacterInSceneIndex >= 0)
			{
				foreach (PlayerInfo item in PlayerManager.Singleton.Players)
				{
					// Players that are not GamePlayerInfo have no selected character and are
					// skipped.
					GamePlayerInfo? playerInfo = item as GamePlayerInfo;
					if (playerInfo != null)
					{
						if (playerInfo.SelectedCharacter == _hideWhenCharacterInSceneIndex)
						{
							Active = false;
						}
					}
				}
			}
		}
	}

	private int GetSurvivalAnim()
	{
		SurvivalContext? survivalContext = ContextManager.Singleton.CurrentContext as SurvivalContext;
		if (survivalContext != null)
		{
			SurvivalManager manager = survivalContext.Manager;

			// Victory is checked before defeat. Each applies only when its animation ID is valid.
			// Outside a survival context, the configured CurrentAnimation is always returned.
			if (VictoryAnimation.IsValid && manager.IsInVictoryState)
			{
				return VictoryAnimation.GetAnimID();
			}
			if (DefeatAnimation.IsValid && manager.IsInGameOverState)
			{
				return DefeatAnimation.GetAnimID();
			}
		}
		return CurrentAnimation.GetAnimID();
	}

	public override void Tick(float deltaTime)
	{
		base.Tick(deltaTime);

		int newAnimID = GetSurvivalAnim();
		// The animation is reassigned only when the chosen ID changes, so the running animation
		// isn't reset every tick.
		if (Animator.CurrentAnimationID != newAnimID)
		{
			Animator.CurrentAnimationID = newAnimID;
		}

		UpdateCharacterVisibility();
	}
}
