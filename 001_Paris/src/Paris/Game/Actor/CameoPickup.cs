/*
 * Runs a collectible cameo outside arcade mode. It hides itself when every player save already
 * records it as freed. Otherwise it switches to the collected state as soon as it is idle, pickup
 * is enabled and a local host player actor exists. Collection plays the pickup animation, a
 * voice-over and a sliding celebration message, while ApplyPickupEffect marks the cameo freed in
 * each local save, awards score and requests a save. After the pickup animation ends, the
 * post-pickup animation plays and the sprite turns toward a nearby player.
 */
using Microsoft.Xna.Framework;
using System.ComponentModel;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.GameObject;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.System;
using CalteRia.System.Localisation;
using CalteRia;
using CalteRia.Scene;
using CalteRia.Audio;
using CalteRia.Graphics;
using Paris.Game.System.Achievements;
using Paris.Game.Data;
using Paris.Game.Effects;
using Paris.Game.System;
using Paris.System.FSM;

namespace Paris.Game.Actor;

public class CameoPickup : Pickup
{
	/// <summary>
	/// Timings in seconds, measured against _localTimer, which starts at minus the slide-in delay
	/// on collection. The message is hidden for 0.5 s, slides and fades in over 0.3 s, holds until
	/// the timer reaches 4.0, then slides out over 0.3 s.
	/// </summary>
	private const float CELEBRATION_MESSAGE_SLIDE_IN_DELAY = 0.5f;
	private const float CELEBRATION_MESSAGE_SLIDE_IN_DURATION = 0.3f;
	private const float CELEBRATION_MESSAGE_SLIDE_OUT_DURATION = 0.3f;
	private const float CELEBRATION_MESSAGE_SLIDE_OUT_DELAY = 4.0f;

	private static readonly FontID CELEBRATION_FONT_ID = new FontID("AverageJoe");
	private static readonly Color CELEBRATION_FONT_COLOR = new Color(255, 255, 255);
	private static readonly Color CELEBRATION_OUTLINE_COLOR  = new Color(0,   0,   0);

	/// <summary>
	/// Vertical placement of the message relative to the top of the current frame rectangle. The
	/// slide offset is added in full when the message is invisible and shrinks to zero as it
	/// becomes fully visible.
	/// </summary>
	private const int CELEBRATION_Y_OFFSET = -4;
	private const int CELEBRATION_Y_SLIDE_OFFSET = 8;

	private string _celebrationMessage = "";

	/// <summary>
	/// Set once the pickup animation has finished, or no pickup animation exists, and the
	/// post-pickup animation has been started. Cleared in the collected state's constructor step.
	/// </summary>
	private bool _postPickupStarted;
	private float _postPickupTimer;

	public enum CameoType
	{
		Burne,
		Dask,
		Irma,
		Attila,
		Genghis,
		Kala,
		Napoleon,
		Rasputin,
		Vernon,
		Zak,

		/// <summary>
		/// Count equals the number of named cameos before it (ten); Count and Invalid are not cameo
		/// identities.
		/// </summary>
		Count,
		Invalid
	}

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class - General")]
	[Description("Type of Cameo")]
	public CameoType CameoPickupType { get; set; }
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Animation")]
	[Description("Idle Animation")]
	public AnimationID IdleAnim { get; set; } = new AnimationID("Idle");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Animation")]
	[Description("Pickup animation")]
	public AnimationID PickupAnim { get; set; } = new AnimationID("Pickup");

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Animation")]
	[Description("Post-pickup animation")]
	public AnimationID PostPickupAnim { get; set; } = new AnimationID("PostPickup");

	private bool _hasShadow = true;
	
	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class")]
	[Description("")]
	public bool HasShadow
	{
		get => _hasShadow;
		set
		{
			 _hasShadow = value;
			 _shadow.Visible = value;
		} 
	}

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class - UI")]
	[Description("UI celebration name")]
	public LocID UICelebrationMessage { get; set; } = new LocID();

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class - UI")]
	[Description("UI celebration name")]
	public LocID UICelebrationName { get; set; } = new LocID();

	[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
	[Category("Class - Sound")]
	[Description("Voice-over to play when picked up")]
	public SoundID VoiceOverOnPickup { get; set; } = new SoundID();


	private ShadowRenderer _shadow = new ShadowRenderer();

	/// <summary>
	/// Besides moving the actor, keeps the shadow under it. The floor height is zero without a
	/// body, the body's floor height when the body is enabled, and otherwise the playfield height
	/// sampled at the new XY position.
	/// </summary>
	public override Vector3 Position 
	{
		get => base.Position;
		set {
			base.Position = value;
			_shadow.ObjectPosition = value;
			if (BodyComponent == null)
			{
				_shadow.FloorHeight = 0.0f;
			}
			else
			{
				_shadow.FloorHeight = BodyComponent.Enabled ? BodyComponent.FloorHeight : Scene2d.Active.Playfield.GetHeightAtPos(value.ToVector2(), true).Height;
			}
		} 
	}

	/// <summary>
	/// Binds the three animation IDs and the shadow source to this actor's Animator once the base
	/// Init has run.
	/// </summary>
	public override void Init()
	{
		base.Init();

		IdleAnim.Source = Animator;
		PickupAnim.Source = Animator;
		PostPickupAnim.Source = Animator;

		_shadow.ShadowSource = Animator;
		_shadow.Init();
	}

	public override void Uninit()
	{
		base.Uninit();

		_shadow.Uninit();
	}

	public override void Reset()
	{
		base.Reset();

		// The idle animation is set even in editor mode, where the method returns before any mode
		// or save checks.
		Animator.CurrentAnimationID = IdleAnim.GetAnimID();
		if (ContextManager.Singleton.EditorMode) return;

		if (GameInfo.Singleton.GameMode == GameMode.Arcade)
		{
			Active = false;
			return;
		}

		// The cameo stays active only if at least one player with a save has not freed it. Null
		// players or saves are skipped, so with no saved players allFound stays true and the cameo
		// is deactivated.
		bool allFound = true;
		foreach (var playerInfo in PlayerManager.Singleton.Players)
		{
			if (playerInfo == null || playerInfo.Save == null) continue;
			SaveGame saveGame = playerInfo.Save as SaveGame;
			if (!saveGame.IsSideMissionCameoFreed(CameoPickupType, Id))
			{
				allFound = false;
				break;
			}
		}

		// Reached only outside arcade mode. The shadow is reset before the found check, so a cameo
		// deactivated below still has its shadow visibility set.
		_shadow.Reset();
		_shadow.Visible = HasShadow;

		if (allFound)
		{
			Active = false;
			return;
		}
	}

	public override void Tick(float deltaTime)
	{
		base.Tick(deltaTime);
		_shadow.Tick(deltaTime);
	}

	public override void RenderShadow()
	{
		if (IsVisibleOnScreen == true && ShouldRenderAnimator == true)
		{
			float renderFlatPriority = GetRenderFlatPriority();
			_shadow.Render(renderFlatPriority);
		}
		
		base.RenderShadow();
	}
	public override bool CanPickup(Player player)
	{
		return player != null && !player.IsDead;
	}

	/// <summary>
	/// Applies to every player whose save is local, not only the collecting one. The cameo is
	/// recorded as freed under the current stage name, which is null without stage data, and the
	/// achievement is refreshed from that save. The score reward goes to the active in-scene
	/// player, or straight to the player info when there is none.
	/// </summary>
	protected override void ApplyPickupEffect()
	{
		foreach (var playerInfo in PlayerManager.Singleton.Players)
		{
			if (playerInfo == null) continue;

			GamePlayerInfo gamePlayerInfo = (GamePlayerInfo)playerInfo;
			SaveGame saveGame = (SaveGame)playerInfo.Save;

			if (saveGame != null && saveGame.IsLocal)
			{	
				saveGame.OnSideMissionCameoFreed(GameInfo.Singleton.CurrentStageData?.Name, this, true);
				BiggestFanAchievementInfo.UpdateBiggestFanAchievement(saveGame);

				Player player = (Player)Scene2d.Active.GetPlayer(playerInfo);

				if (player != null && player.Active)
				{
					player.IncrementScore(GameSettings.Singleton.CameoFoundScoreReward);
				}
				else
				{
					gamePlayerInfo.Score += GameSettings.Singleton.CameoFoundScoreReward;
				}

				// Re-enables saving and flags a save request so the freed cameo is written out.
				saveGame.SaveDisabled = false;
				saveGame.RequestSave = true;
			}
		}
		
	}

	/// <summary>
	/// Forces collection from outside the idle flow, defaulting the target to the local host
	/// player's in-scene actor when none is set.
	/// </summary>
	public void Collect()
	{
		if (_targetPlayer == null)
		{
			_targetPlayer = (Player)Scene2d.Active.GetPlayer(PlayerManager.Singleton.LocalHostPlayer);
		}

		_fsm.ChangeState((byte)States.Collected);
	}

	protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
	{
		base.StateIdle(stateStep, deltaTime);

		switch (stateStep)
		{
			case FSM.StateStep.Tick:
				// No contact is needed here: while pickup is enabled, the first tick with a local
				// host player actor present switches straight to Collected.
				if (PickupDisabled) break;
				
				if (_targetPlayer == null)
				{
					_targetPlayer = (Player)Scene2d.Active.GetPlayer(PlayerManager.Singleton.LocalHostPlayer);
				}
				
				if (_targetPlayer == null) break;
				
				_fsm.ChangeState((byte)States.Collected);
				break;
		}
	}

	protected override void StateCollected(FSM.StateStep stateStep, float deltaTime)
	{
		switch (stateStep)
		{
			case FSM.StateStep.Constructor:
				Animator.CurrentAnimationID = PickupAnim.GetAnimID();

				_postPickupStarted = false;
				_postPickupTimer = 0;
				// Starting the timer negative delays the message: for the first 0.5 s of the state
				// the slide alpha stays zero.
				_localTimer = -CELEBRATION_MESSAGE_SLIDE_IN_DELAY;

				base.StateCollected(stateStep, deltaTime);
				
				// The voice-over is played for the local host player's ID, whichever player is the
				// target.
				AudioManager.Singleton.PlaySound(VoiceOverOnPickup, (int)PlayerManager.Singleton.LocalHostPlayer.PlayerID);
				
				// UICelebrationMessage serves as a format string, with the celebration name as
				// argument {0}.
				_celebrationMessage = string.Format(UICelebrationMessage.GetString(), UICelebrationName.GetString());

				CompletePickup(true);
				break;
			case FSM.StateStep.Tick:
				_localTimer += deltaTime;
				
				// Once the post-pickup animation has started, each tick only updates facing and
				// then leaves the step.
				if (_postPickupStarted == true)
				{
					int nearbyPlayerCount = 0;
					Vector2 averageNearbyPlayerPos = Vector2.Zero;

					// Picks the first active, non-KO player within 128 units. The loop stops at
					// that player, so the position used is that one player's.
					foreach (IPlayer pl in Scene.Players.Values)
					{
						Player player = (Player)pl;
						if (!player.Active || player.IsKO) continue;

						if (Vector2.Distance(player.Position2D, Position2D) < 128.0f)
						{
							averageNearbyPlayerPos += player.Position2D;
							++nearbyPlayerCount;
							break;
						}
					}

					averageNearbyPlayerPos /= nearbyPlayerCount;

					// A 32-unit dead zone: the sprite flips only when that player is more than 32
					// units to either side, so small moves near the cameo do not flip it back and
					// forth.
					const float BUFFER = 32.0f;
					if (averageNearbyPlayerPos.X - Position.X < -BUFFER || averageNearbyPlayerPos.X - Position.X > BUFFER)
					{
						HorizontalFlipped = averageNearbyPlayerPos.X < Position.X;
					}
					break;
				}
				else if (PickupAnim.GetAnimID() >= 0 && (Animator.CurrentAnimationID != PickupAnim.GetAnimID() || Animator.Finished == false))
				{
					break;
				}
				
				// Reached when the pickup animation has finished or does not exist (ID below
				// zero). The post-pickup animation is switched in only if it exists and is not
				// already playing.
				_postPickupStarted = true;
				if (PostPickupAnim.GetAnimID() >= 0 && Animator.CurrentAnimationID != PostPickupAnim.GetAnimID())
				{
					Animator.CurrentAnimationID = PostPickupAnim.GetAnimID();
				}
				break;
			case FSM.StateStep.Render:
				{
					// The slide alpha is the clamped fade-in minus the clamped fade-out, cubed for
					// easing. At timer 0.15 the linear value is 0.5 and the alpha 0.125. The alpha
					// is 1 from 0.3 to 4.0, back to 0.125 at 4.15, and 0 from 4.3 on.
					float slideAlpha = ParisMath.Clamp(_localTimer / CELEBRATION_MESSAGE_SLIDE_IN_DURATION, 0.0f, 1.0f) - ParisMath.Clamp((_localTimer - CELEBRATION_MESSAGE_SLIDE_OUT_DELAY) / CELEBRATION_MESSAGE_SLIDE_OUT_DURATION, 0.0f, 1.0f);
					slideAlpha = slideAlpha * slideAlpha * slideAlpha;
					
					Rectangle frameRect = Animator.GetFrameRect(Animator.CurrentAnimationID, true);
					int uiYPos = frameRect.Top;
					// At alpha 0 the message sits at frame top minus 4 plus 8; at alpha 1 it sits
					// at frame top minus 4. The result is floored to whole units.
					Vector2 celebrationMessagePos = (new Vector2(Position.X, uiYPos + CELEBRATION_Y_OFFSET + (CELEBRATION_Y_SLIDE_OFFSET * (1.0f - slideAlpha)))).GetFloor();
					Vector2 celebrationMessageSize = Renderer.Singleton.MeasureString(CELEBRATION_FONT_ID.GetFontIndex(), _celebrationMessage);
					Vector3 currentCameraPos = Scene.CurrentCamera.Position;
					// The position is then clamped against bounds built from the camera position,
					// the game resolution, the measured text size and an 8-unit margin.
					celebrationMessagePos = celebrationMessagePos.Clamp(new Vector2(celebrationMessageSize.X / 2.0f + 8.0f + currentCameraPos.X, celebrationMessageSize.Y + 8.0f + currentCameraPos.Y), new Vector2(EngineSettings.Singleton.GameResolution.X + celebrationMessageSize.X / 2.0f + 8.0f + currentCameraPos.X, EngineSettings.Singleton.GameResolution.Y - 8.0f + currentCameraPos.Y));
					
					Renderer.Singleton.DrawTextAligned(CELEBRATION_FONT_ID.GetFontIndex(), celebrationMessagePos, _celebrationMessage, CELEBRATION_FONT_COLOR.WithAlpha(slideAlpha), CELEBRATION_OUTLINE_COLOR.WithAlpha(slideAlpha), Renderer.Alignment.Centered);
				}
				break;
		}
	}
}
