/*
 * A survival-mode portal actor that shows a reward or travel icon, collects votes from local
 * players who walk into its elliptical reach, and keeps its portal type, reward and votes in step
 * across networked instances. Init builds three secondary animators (overlay, icon, mini icon) and
 * preloads the icon animation sets. Reset dereferences those animators, so it needs Init to have
 * run first; it clears the votes, records the players already inside, and puts the state machine
 * in Hidden, or in Opened in the editor. Open picks the icons from PortalType and RewardType and
 * enters Opening or Opened; Activate, Deactivate, Transform and FakeOpen drive the later states.
 * While Opened, each tick tests local players and calls SubmitVote, which broadcasts a vote
 * message that ProcessMessage applies on the other instances.
 */
using System.ComponentModel;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Data;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Networking;
using Paris.System.FSM;
using Paris.Game.Data;
using Paris.Game.System;
using Paris.System.Utilities;
using System.Collections.Generic;
using System;
using CalteRia.Messaging;
using Paris.Game.System.Network;
using System.Linq;
using CalteRia.Context;

using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;

using Renderer = CalteRia.Graphics.Renderer;
using CalteRia.Graphics;
using Microsoft.Xna.Framework.Audio;


namespace Paris.Game.Actor
{
	public class SurvivalPortal : Actor2d
	{
		/// <summary>
		/// The icon bobs between 0 and this many units on Y, moving one unit every
		/// FloatingIconStepDuration seconds (see Tick).
		/// </summary>
		private const int FloatingIconSteps = 3;
		private const float FloatingIconStepDuration = 0.096f;

		/// <summary>
		/// All five sets are preloaded in Init; Open assigns one of them to the icon animator, and
		/// the mini icon animator copies it.
		/// </summary>
		private const string ANIMATIONSET_ICONS_CRYSTAL = "2d\\Animations\\HUD\\SurvivalRewards\\Crystal\\Crystal";
		private const string ANIMATIONSET_ICONS_PERK = "2d\\Animations\\HUD\\SurvivalRewards\\Perk\\Perk";
		private const string ANIMATIONSET_ICONS_PIZZA = "2d\\Animations\\HUD\\SurvivalRewards\\Pizza\\Pizza";
		private const string ANIMATIONSET_ICONS_TRANSFORMATION = "2d\\Animations\\HUD\\SurvivalRewards\\Transformation\\Transformation";
		private const string ANIMATIONSET_ICONS_DIMENSIONAL_CONTROLS = "2d\\Animations\\HUD\\SurvivalRewards\\Extract\\Extract";

		private static readonly FontID ICON_AMOUNT_FONT = new FontID("NutshellNewsOutline");
		/// <summary>
		/// The SINGLE offsets are used when the amount is below 10 and the DOUBLE ones otherwise;
		/// only the X of the ICON_WITH_AMOUNT offsets is used, to push the icon left of the text.
		/// </summary>
		private static readonly Vector2 ICON_WITH_AMOUNT_OFFSET_DOUBLE = new Vector2(-11, 5);
		private static readonly Vector2 AMOUNT_OFFSET_DOUBLE = new Vector2(-2, 5);
		private static readonly Vector2 ICON_WITH_AMOUNT_OFFSET_SINGLE = new Vector2(-7, 5);
		private static readonly Vector2 AMOUNT_OFFSET_SINGLE = new Vector2(2, 5);

		/// <summary>
		/// Members are cast to byte as FSM state IDs, and AddStates registers one handler per
		/// member in this order; Count has no handler.
		/// </summary>
		public enum State
		{
			Hidden,
			Opening,
			Opened,
			Activating,
			Activated,
			Deactivating,
			Deactivated,
			Transform,
			FakeOpening,
			FakeOpened,
			Count
		}

		/// <summary>
		/// Uses the portal's own animation set and plays the tier overlay ("Moderate" or "Hard"),
		/// drawn with the portal animator's current texture ID.
		/// </summary>
		protected AnimatedObject2d _overlayAnimator;
		protected AnimatedObject2d _iconAnimator;
		/// <summary>
		/// Plays a per-perk or per-transformation sub-icon from the same set as the icon animator;
		/// it is stopped for other rewards.
		/// </summary>
		protected AnimatedObject2d _miniIconAnimator;

		/// <summary>
		/// Null means no "xN" text is drawn; Open sets it only for the crystal shard rewards.
		/// </summary>
		protected int? _iconAmount;

		/// <summary>
		/// X and Y radii of the ellipse that IsTouching tests players against and that the debug
		/// and editor views draw.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class"), Description("")]
		public Vector2 PortalReach { get; set; } = new Vector2(32, 16);

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class"), Description("")]
		public float SpawnHeightOffset { get; set; } = 42;

		/// <summary>
		/// Played from every Tick of the Opened state through AudioManager.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("Class"), Description("")]
		public SoundID OpenedSound { get; set; } = new SoundID("SurvivalPortal_Idle");

		/// <summary>
		/// Count acts as "not set yet" and is restored by Reset; Open reads both values to pick the
		/// icons.
		/// </summary>
		public SurvivalPortalType PortalType { get; set; } = SurvivalPortalType.Count;
		public SurvivalRewardType RewardType { get; set; } = SurvivalRewardType.Count;

		/// <summary>
		/// Players who voted here, in vote order; written to game-sync packets as a count followed
		/// by one player ID each.
		/// </summary>
		List<GamePlayerInfo> _votes = new List<GamePlayerInfo>();
		public List<GamePlayerInfo> Votes => _votes;

		private int _currentFloatingIconStep;
		private int _currentFloatingIconStepDirection;
		private float _currentFloatingIconStepDuration;

		/// <summary>
		/// Players touching the portal at Reset; they cannot vote until they have stepped out of
		/// the reach once, so a player standing on it when it appears does not vote straight away.
		/// </summary>
		List<GamePlayerInfo> _startedInside = new List<GamePlayerInfo>();

		public bool IsOpen => _fsm.IsInState((byte)State.Opened);
		public bool IsActivated => _fsm.IsInState((byte)State.Activated);
		public bool IsClosed => _fsm.IsInState((byte)State.Deactivated);

		public Vector3 SpawnPosition => Position + Vector3.UnitZ * SpawnHeightOffset;

		#region Public Override Methods

		/// <summary>
		/// When connected, the host is Authority; a client is SharedAuthority if local players are
		/// authoritative and SimulatedProxy otherwise. Offline the base role is used.
		/// </summary>
		public override NetworkRole Role
		{
			get
			{
				if (NetworkManager.Singleton.IsConnected)
				{
					if (EngineSettings.Singleton.LocalPlayersAuthoritative)
						return NetworkManager.Singleton.IsHost ? NetworkRole.Authority : NetworkRole.SharedAuthority;
					else
						return NetworkManager.Singleton.IsHost ? NetworkRole.Authority : NetworkRole.SimulatedProxy;
				}
				return base.Role;
			}
		}

		/// <summary>
		/// The reverse of Role: the role the other side of the connection holds for this portal.
		/// </summary>
		public override NetworkRole RemoteRole
		{
			get
			{
				if (NetworkManager.Singleton.IsConnected)
				{
					if (EngineSettings.Singleton.LocalPlayersAuthoritative)
						return NetworkManager.Singleton.IsHost ? NetworkRole.SharedAuthority : NetworkRole.Authority;
					else
						return NetworkManager.Singleton.IsHost ? NetworkRole.SimulatedProxy : NetworkRole.Authority;
				}
				return base.RemoteRole;
			}
		}

		/// <summary>
		/// Always on, so the forGameSync branches of WritePacket and ReadPacket carry the portal
		/// type, reward and votes.
		/// </summary>
		public override bool ShouldGameSync => true;

		/// <summary>
		/// Custom Init logic.
		/// </summary>
		public override void Init()
		{
			base.Init();

			_overlayAnimator = new AnimatedObject2d();
			_overlayAnimator.AnimationSetPath = AnimationSet;
			_overlayAnimator.Init();

			// Preloading every icon set here lets Open switch AnimationSetPath later without
			// loading data mid-game.
			AnimatedObject2dData.Load(ANIMATIONSET_ICONS_CRYSTAL);
			AnimatedObject2dData.Load(ANIMATIONSET_ICONS_PERK);
			AnimatedObject2dData.Load(ANIMATIONSET_ICONS_PIZZA);
			AnimatedObject2dData.Load(ANIMATIONSET_ICONS_TRANSFORMATION);
			AnimatedObject2dData.Load(ANIMATIONSET_ICONS_DIMENSIONAL_CONTROLS);

			_iconAnimator = new AnimatedObject2d();
			_miniIconAnimator = new AnimatedObject2d();

			// The activation effect pool is only set up outside the editor.
			if (!ContextManager.Singleton.EditorMode)
				GameObjectPoolManager.Singleton.AddPool(@"FX\PortalActivate", 1, true);

		}

		/// <summary>
		/// Custom UnInit logic.
		/// </summary>
		public override void Uninit()
		{
			// The null-conditional calls skip animators that have already been released, and
			// nulling them stops later calls from reusing them.
			_overlayAnimator?.Uninit();
			_overlayAnimator = null;

			_iconAnimator?.Uninit();
			_iconAnimator = null;

			_miniIconAnimator?.Uninit();
			_miniIconAnimator = null;

			base.Uninit();
		}

		/// <summary>
		/// Custom Reseting logic.
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			PortalType = SurvivalPortalType.Count;
			RewardType = SurvivalRewardType.Count;

			// Each animator is reset and then stopped, so nothing plays until Open or SetTier
			// starts it again.
			_overlayAnimator.Reset();
			_overlayAnimator.Stop();

			_iconAnimator.Reset();
			_iconAnimator.Stop();

			_miniIconAnimator.Reset();
			_miniIconAnimator.Stop();

			_iconAmount = null;

			// The bob restarts at 0, moving up, with a full step duration.
			_currentFloatingIconStep = 0;
			_currentFloatingIconStepDirection = 1;
			_currentFloatingIconStepDuration = FloatingIconStepDuration;

			_votes.Clear();
			_startedInside.Clear();

			// Captured before the state is set, so the Opened tick can ignore these players until
			// they leave the reach.
			List<GameObject2d> players = Scene2d.Active.GetGameObjectsOfType<Player>();
			foreach (Player player in players)
			{
				if (IsTouching(player))
					_startedInside.Add(player.GamePInfo);
			}

			// In the editor the portal is shown opened at once; in the game it stays hidden until
			// Open or FakeOpen is called.
			if (GameContextManager.Singleton.EditorMode)
				_fsm.SetState((byte)State.Opened);
			else
				_fsm.SetState((byte)State.Hidden);
		}

		/// <summary>
		/// Called once per Update phase, used to update game logic.
		/// </summary>
		public override void Tick(float deltaTime)
		{
			// Animators and the bob only advance while visible, so they are frozen in Hidden and
			// in the invisible phases of Transform.
			if (Visible)
			{
				_overlayAnimator.Tick(deltaTime);
				_iconAnimator.Tick(deltaTime);
				_miniIconAnimator.Tick(deltaTime);

				// Bob trace: with steps up to 3, the value goes 0,1,2,3, then 4 is clamped to 3
				// and the direction flips, then 3,2,1,0, then -1 is clamped to 0. Both ends are
				// therefore held for two periods, giving an eight-step cycle of about 0.768 s.
				_currentFloatingIconStepDuration -= deltaTime;
				if (_currentFloatingIconStepDuration <= 0)
				{
					_currentFloatingIconStep += _currentFloatingIconStepDirection;
					if (_currentFloatingIconStep > FloatingIconSteps)
					{
						_currentFloatingIconStepDirection *= -1;
						_currentFloatingIconStep = FloatingIconSteps;
					}
					else if (_currentFloatingIconStep < 0)
					{
						_currentFloatingIconStepDirection *= -1;
						_currentFloatingIconStep = 0;
					}
					_currentFloatingIconStepDuration = FloatingIconStepDuration;
				}
			}

			base.Tick(deltaTime);
		}

		#endregion

		/// <summary>
		/// Registers the vote message so ProcessMessage receives votes broadcast by other
		/// instances.
		/// </summary>
		protected override void AddMessageLinks()
		{
			base.AddMessageLinks();

			LinkMessage((int)global::Paris.Game.GameNetworkMessageType.SurvivalPortalVote);
		}

		/// <summary>
		/// One handler per State member, added in enum order; each is called with Constructor on
		/// entry, Tick each update and Destructor on exit.
		/// </summary>
		protected override void AddStates()
		{
			base.AddStates();

			_fsm.AddState(new FSM.State(StateHidden));
			_fsm.AddState(new FSM.State(StateOpening));
			_fsm.AddState(new FSM.State(StateOpened));
			_fsm.AddState(new FSM.State(StateActivating));
			_fsm.AddState(new FSM.State(StateActivated));
			_fsm.AddState(new FSM.State(StateDeactivating));
			_fsm.AddState(new FSM.State(StateDeactivated));
			_fsm.AddState(new FSM.State(StateTransform));
			_fsm.AddState(new FSM.State(StateFakeOpening));
			_fsm.AddState(new FSM.State(StateFakeOpened));
		}

		/// <summary>
		/// Writes the dynamic segment of this instance to packet.
		/// </summary>
		/// <param name="packetWriter">The packet Writer.</param>
		/// <param name="forGameSync">if set to <c>true</c> this packet is used for game sync between local players.</param>
		public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
		{
			// Layout: portal type byte, reward byte, vote count byte, then the PlayerID of each
			// vote. ReadPacket reads the same fields in the same order before the base data.
			if (forGameSync)
			{
				packetWriter.Write((byte)PortalType);
				packetWriter.Write((byte)RewardType);
				packetWriter.Write((byte)_votes.Count);
				foreach (GamePlayerInfo playerInfo in _votes)
					packetWriter.Write(playerInfo.PlayerID);
			}

			base.WritePacket(packetWriter, forGameSync);
		}

		/// <summary>
		/// Reads the dynamic segment of this instance to packet.
		/// </summary>
		/// <param name="packetReader">The packet Reader.</param>
		/// <param name="forGameSync">if set to <c>true</c> this packet is used for game sync between local players.</param>
		public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
		{
			// Must mirror WritePacket field for field; the vote list is rebuilt from scratch,
			// looking up each player by a one-byte ID.
			if (forGameSync)
			{
				PortalType = (SurvivalPortalType)packetReader.ReadByte();
				RewardType = (SurvivalRewardType)packetReader.ReadByte();
				int voteCount = packetReader.ReadByte();
				_votes.Clear();
				for (int i = 0; i < voteCount; ++i)
				{
					byte ownerID = packetReader.ReadByte();
					GamePlayerInfo pInfo = (GamePlayerInfo)PlayerManager.Singleton.GetPlayerByID(ownerID);
					_votes.Add(pInfo);
				}
			}

			// The base data is read before the IsOpen check so that the check sees the synced
			// state.
			bool result = base.ReadPacket(packetReader, forGameSync);

			// When the synced state is Opened, Open is forced to rebuild the icons and the amount
			// from the types just received, skipping its already-open guard.
			if (IsOpen)
				Open(true, true);

			return result;
		}

		/// <summary>
		/// Local votes are applied in SubmitVote before they are sent; here only votes aimed at
		/// this portal from network players are applied, and CanSubmitVote discards duplicates.
		/// </summary>
		public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
		{
			base.ProcessMessage(sender, messageType, param);

			if (messageType == (int)global::Paris.Game.GameNetworkMessageType.SurvivalPortalVote)
			{
				SurvivalPortalVoteExtraInfo voteInfo = (SurvivalPortalVoteExtraInfo)param;
				GamePlayerInfo playerInfo = (GamePlayerInfo)PlayerManager.Singleton.GetPlayerByID(voteInfo.PlayerID);
				if (voteInfo.GameObject == this && playerInfo != null && playerInfo.IsNetworkPlayer && CanSubmitVote(playerInfo))
					SubmitVote(playerInfo);
			}
		}

		/// <summary>
		/// Restarts the "Activating" animation from frame 1; StateOpened goes back to "Idle" when
		/// it finishes.
		/// </summary>
		public void Flash()
		{
			if (Animator.CurrentAnimationName == "Activating")
				Animator.Replay();
			else
				PlayAnimation("Activating");

			Animator.CurrentFrameID = 1;
		}

		#region Render

		/// <summary>
		/// Icons sit at the portal animation's first anchor point, mirrored for facing, plus the
		/// vertical bob. Example: an amount of 25 draws "x25" at anchor + (-2, 5) and shifts the
		/// icon 11 units left, while an amount of 5 uses (2, 5) and a 7-unit shift.
		/// </summary>
		public override void Render()
		{
			base.Render();

			if (IsVisibleOnScreen && ShouldRenderAnimator && Animator.VisibleAndRendered)
			{
				Vector2 animationOffset = Animator.GetAnchorPoint(0);
				Vector3 anchoredFloatingPosition = Position + ParisMath.InvertFacing(animationOffset.To3D(), IsFacingRight);
				Vector3 textOffset = Vector3.Zero;
				Vector3 currentFloatingIconOffset = Vector3.UnitY * _currentFloatingIconStep;

				if (_iconAnimator.Visible)
				{
					if (_iconAmount != null)
					{
						Renderer.Singleton.DrawTextAligned(
							ICON_AMOUNT_FONT.GetFontIndex(),
							anchoredFloatingPosition.To2D() + currentFloatingIconOffset.ToVector2() + (_iconAmount < 10 ? AMOUNT_OFFSET_SINGLE : AMOUNT_OFFSET_DOUBLE),
							"x" + _iconAmount,
							Color.White,
							Color.Black,
							Renderer.Alignment.Left);

						textOffset = Vector3.UnitX * (_iconAmount < 10 ? ICON_WITH_AMOUNT_OFFSET_SINGLE : ICON_WITH_AMOUNT_OFFSET_DOUBLE).X;
					}

					_iconAnimator.HorizontalFlipped = HorizontalFlipped;
					_iconAnimator.SetPosition(anchoredFloatingPosition + textOffset + currentFloatingIconOffset);
					// Icon and mini icon share a priority just below the portal's; the overlay
					// uses one slightly lower again.
					_iconAnimator.Render(GetRenderPriority() - 0.00002f);
				}

				if (_miniIconAnimator.Visible)
				{
					_miniIconAnimator.HorizontalFlipped = HorizontalFlipped;
					_miniIconAnimator.SetPosition(anchoredFloatingPosition + currentFloatingIconOffset);
					_miniIconAnimator.Render(GetRenderPriority() - 0.00002f);
				}

				if (_overlayAnimator.Visible)
				{
					_overlayAnimator.HorizontalFlipped = HorizontalFlipped;
					// The overlay follows the portal body (Position + AnimationOffset) rather than
					// the floating anchor, and copies the portal's texture ID so it matches the
					// tier.
					_overlayAnimator.SetPosition(Position + AnimationOffset);
					_overlayAnimator.CurrentAnimationTextureID = Animator.CurrentAnimationTextureID;
					_overlayAnimator.Render(GetRenderPriority() - 0.00003f);
				}
			}
		}

		void RenderPortalReach()
		{
			var renderer = Renderer.Singleton;
			renderer.DrawEllipse(Position.To2D(), PortalReach, Color.Red, 0);
		}

		/// <summary>
		/// In the editor the reach is drawn only for the selected portal; RenderDebug draws it
		/// every time.
		/// </summary>
		public override void RenderEditor()
		{
			base.RenderEditor();

			if (Selected)
				RenderPortalReach();
		}

		public override void RenderDebug()
		{
			base.RenderDebug();

			RenderPortalReach();
		}

		#endregion

		public void HideIcons()
		{
			_iconAnimator.Visible = false;
			_miniIconAnimator.Visible = false;
		}

		/// <summary>
		/// The tier is used directly as the portal's texture ID, and then picks the overlay: 2
		/// plays "Moderate", 3 plays "Hard", and any other value stops it.
		/// </summary>
		public void SetTier(int tier)
		{
			Animator.CurrentAnimationTextureID = tier;

			PlayerOverlayAnim(tier);
		}

		/// <summary>
		/// Rejects null, a player already in Votes, and a player whose CanVote flag has been
		/// cleared by an earlier vote.
		/// </summary>
		public bool CanSubmitVote(GamePlayerInfo playerInfo)
		{
			return playerInfo != null && !Votes.Contains(playerInfo) && playerInfo.CanVote;
		}

		/// <summary>
		/// Clearing CanVote right after adding makes any further vote by this player fail at every
		/// portal that checks the flag. Only the authoritative player object is asked to be sucked
		/// in, and only a local voter's vote is broadcast.
		/// </summary>
		public void SubmitVote(GamePlayerInfo playerInfo)
		{
			if (!CanSubmitVote(playerInfo))
				return;

			_votes.Add(playerInfo);
			playerInfo.CanVote = false;

			Player player = (Player)Scene2d.Active.GetPlayer(playerInfo);
			if (player != null && player.HasAuthority)
				player.RequestSuckedInSurvivalPortal(this);

			// Tell all other instances (incl. server/client) that yes, this portal was, indeed, touched.
			if (playerInfo.IsLocalPlayer)
				SendMessageAll((int)global::Paris.Game.GameNetworkMessageType.SurvivalPortalVote, new SurvivalPortalVoteExtraInfo(this, playerInfo.PlayerID));
		}

		public bool IsTouching(Player player)
		{
			// Tests the player's X/Y position, as a 1x1 shape, against the ellipse of PortalReach
			// radii centred on the portal; Z is ignored.
			return EllipseCollisionManager.Singleton.Collide(Position.X, Position.Y, PortalReach.X, PortalReach.Y, player.Position.X, player.Position.Y, 1, 1);
		}

		/// <summary>
		/// setOpened skips the Opening animation; forced bypasses the guard so that ReadPacket can
		/// rebuild the icons of an already open portal.
		/// </summary>
		public void Open(bool setOpened = false, bool forced = false)
		{
			if (!forced && (_fsm.IsInState((byte)State.Opening) || _fsm.IsInState((byte)State.Opened))) return; // Already open, don't re-open.

			_iconAnimator.Stop();
			_miniIconAnimator.Stop();

			// For a reward, the first switch picks the animation set and the second plays the icon
			// within it. A reward type not listed leaves the previous set path in place.
			if (PortalType == SurvivalPortalType.Reward)
			{
				switch (RewardType)
				{
					case SurvivalRewardType.CrystalShardsLarge:
					case SurvivalRewardType.CrystalShardsMed:
					case SurvivalRewardType.CrystalShardsSmall:
						_iconAnimator.AnimationSetPath = ANIMATIONSET_ICONS_CRYSTAL;
						break;

					case SurvivalRewardType.PartyPizza:
					case SurvivalRewardType.NinjaPizza:
					case SurvivalRewardType.PowerPizza:
						_iconAnimator.AnimationSetPath = ANIMATIONSET_ICONS_PIZZA;
						break;

					case SurvivalRewardType.PerkAllIn:
					case SurvivalRewardType.PerkBrute:
					case SurvivalRewardType.PerkChef:
					case SurvivalRewardType.PerkHealthier:
					case SurvivalRewardType.PerkRush:
					case SurvivalRewardType.PerkTrickster:
					case SurvivalRewardType.PerkUltraRad:
					case SurvivalRewardType.PerkVampire:
						_iconAnimator.AnimationSetPath = ANIMATIONSET_ICONS_PERK;
						break;

					case SurvivalRewardType.BossTransformationBebop:
					case SurvivalRewardType.BossTransformationRocksteady:
					case SurvivalRewardType.BossTransformationShredder:
						_iconAnimator.AnimationSetPath = ANIMATIONSET_ICONS_TRANSFORMATION;
						break;
				}

				_iconAnimator.Init();

				// Texture 0 is the fallback; crystal shards then swap it for the current
				// dimension's crystal palette.
				_iconAnimator.CurrentAnimationTextureID = 0; // default value if something doesn't load.

				switch (RewardType)
				{
					case SurvivalRewardType.CrystalShardsLarge:
					case SurvivalRewardType.CrystalShardsMed:
					case SurvivalRewardType.CrystalShardsSmall:
						_iconAnimator.CurrentAnimationTextureID = GameInfo.Singleton.SurvivalInfo.GetCurrentDimensionCrystalPalette();
						_iconAnimator.Play("Crystalshard");
						break;

					case SurvivalRewardType.PartyPizza:
						_iconAnimator.Play("Partypizza");
						break;

					case SurvivalRewardType.NinjaPizza:
						_iconAnimator.Play("Nppizza");
						break;

					case SurvivalRewardType.PowerPizza:
						_iconAnimator.Play("Powerpizza");
						break;

					case SurvivalRewardType.PerkAllIn:
					case SurvivalRewardType.PerkBrute:
					case SurvivalRewardType.PerkChef:
					case SurvivalRewardType.PerkHealthier:
					case SurvivalRewardType.PerkRush:
					case SurvivalRewardType.PerkTrickster:
					case SurvivalRewardType.PerkUltraRad:
					case SurvivalRewardType.PerkVampire:
						_iconAnimator.Play("Perk");
						break;

					case SurvivalRewardType.BossTransformationBebop:
					case SurvivalRewardType.BossTransformationRocksteady:
					case SurvivalRewardType.BossTransformationShredder:
						_iconAnimator.Play("Transformation");
						break;
				}

				// The mini icon uses the same set as the icon, with clip names built from the enum
				// name: PerkAllIn becomes "Perkallin" and BossTransformationBebop becomes
				// "Transformationbebop".
				_miniIconAnimator.AnimationSetPath = _iconAnimator.AnimationSetPath;
				_miniIconAnimator.Init();

				switch (RewardType)
				{
					case SurvivalRewardType.PerkAllIn:
					case SurvivalRewardType.PerkBrute:
					case SurvivalRewardType.PerkChef:
					case SurvivalRewardType.PerkHealthier:
					case SurvivalRewardType.PerkRush:
					case SurvivalRewardType.PerkTrickster:
					case SurvivalRewardType.PerkUltraRad:
					case SurvivalRewardType.PerkVampire:
						_miniIconAnimator.Play(RewardType.ToString().ToLower().Replace("perk", "Perk"));
						break;

					case SurvivalRewardType.BossTransformationBebop:
					case SurvivalRewardType.BossTransformationRocksteady:
					case SurvivalRewardType.BossTransformationShredder:
						_miniIconAnimator.Play(RewardType.ToString().ToLower().Replace("bosstransformation", "Transformation"));
						break;
					default:
						_miniIconAnimator.Stop();
						break;
				}
			}
			else if (PortalType == SurvivalPortalType.ReturnHome || PortalType == SurvivalPortalType.TravelDeeper)
			{
				_iconAnimator.AnimationSetPath = ANIMATIONSET_ICONS_DIMENSIONAL_CONTROLS;
				_iconAnimator.Init();

				_iconAnimator.CurrentAnimationTextureID = 0;

				switch (PortalType)
				{
					case SurvivalPortalType.ReturnHome:
						_iconAnimator.Play("Returnhome");
						break;
					case SurvivalPortalType.TravelDeeper:
						_iconAnimator.Play("Traveldeeper");
						break;
					default:
						Fail.Throw("Unsupported");
						break;
				}
			}

			// Only the crystal shard rewards show an amount, taken from GameSettings for small,
			// medium or large.
			_iconAmount = null;
			switch (RewardType)
			{
				case SurvivalRewardType.CrystalShardsSmall:
					_iconAmount = GameSettings.Singleton.SurvivalCrystalShardsSmall;
					break;
				case SurvivalRewardType.CrystalShardsMed:
					_iconAmount = GameSettings.Singleton.SurvivalCrystalShardsMedium;
					break;
				case SurvivalRewardType.CrystalShardsLarge:
					_iconAmount = GameSettings.Singleton.SurvivalCrystalShardsLarge;
					break;
			}

			// Both icons stay hidden here; the Opened, Activating and Activated constructors show
			// each one unless its animator is paused.
			_iconAnimator.Visible = false;
			_miniIconAnimator.Visible = false;

			_fsm.ChangeState(setOpened ? (byte)State.Opened : (byte)State.Opening);
		}

		/// <summary>
		/// Plays the opening visuals without icons or an amount; the path runs through FakeOpening
		/// to FakeOpened and never reaches Opened, so no votes are taken.
		/// </summary>
		public void FakeOpen()
		{
			_iconAnimator.Stop();
			_miniIconAnimator.Stop();

			_iconAmount = null;

			_fsm.ChangeState((byte)State.FakeOpening);
		}

		public void Activate()
		{
			_fsm.ChangeState((byte)State.Activating);
		}

		public void Deactivate()
		{
			_fsm.ChangeState((byte)State.Deactivating);
		}

		public void Transform()
		{
			_fsm.ChangeState((byte)State.Transform);
		}

		/// <summary>
		/// Tier 1 and unknown tiers show no overlay.
		/// </summary>
		private void PlayerOverlayAnim(int tier)
		{
			switch (tier)
			{
				case 2:
					_overlayAnimator.Play("Moderate");
					break;
				case 3:
					_overlayAnimator.Play("Hard");
					break;
				case 1:
				default:
					_overlayAnimator.Stop();
					break;
			}
		}

		#region States Methods

		/// <summary>
		/// Hides the portal while in this state; the Destructor makes it visible again on any
		/// transition out.
		/// </summary>
		private void StateHidden(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					Visible = false;
					break;
				case FSM.StateStep.Tick:
					break;
				case FSM.StateStep.Destructor:
					Visible = true;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Stays here until the "Opening" animation finishes, then moves to Opened.
		/// </summary>
		private void StateOpening(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					PlayAnimation("Opening");
					break;
				case FSM.StateStep.Tick:
					if (Animator.Finished)
					{
						_fsm.ChangeState((byte)State.Opened);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Votes happen only in this state. Each tick it checks active local players: one recorded
		/// in _startedInside is dropped from that list once outside the reach, and any other player
		/// inside the reach who can vote submits a vote.
		/// </summary>
		private void StateOpened(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					PlayAnimation("Idle");
					_iconAnimator.Visible = !_iconAnimator.Paused;
					_miniIconAnimator.Visible = !_miniIconAnimator.Paused;
					break;
				case FSM.StateStep.Tick:
					// Returns to the idle loop after a Flash.
					if (Animator.Finished && Animator.CurrentAnimationName == "Activating")
						PlayAnimation("Idle");

					List<GameObject2d> players = Scene2d.Active.GetGameObjectsOfType<Player>();
					foreach (Player player in players)
					{
						if (player.IsActivePlayerObject && player.PInfo.IsLocalPlayer)
						{
							if (_startedInside.Contains(player.GamePInfo))
							{
								if (!IsTouching(player))
									_startedInside.Remove(player.GamePInfo);
							}
							else if (CanSubmitVote(player.GamePInfo) && IsTouching(player))
							{
								SubmitVote(player.GamePInfo);
							}
						}
					}
					AudioManager.Singleton.PlaySound(OpenedSound);
					break;
				case FSM.StateStep.Destructor:
					_iconAnimator.Visible = false;
					_miniIconAnimator.Visible = false;
					break;
				default:
					break;
			}
		}

		private void StateFakeOpening(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					PlayAnimation("Opening");
					break;
				case FSM.StateStep.Tick:
					if (Animator.Finished)
					{
						_fsm.ChangeState((byte)State.FakeOpened);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Idle only: there is no player check, so a fake portal never collects votes.
		/// </summary>
		private void StateFakeOpened(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					PlayAnimation("Idle");
					break;
				case FSM.StateStep.Tick:
				default:
					break;
			}
		}

		/// <summary>
		/// Shows the icons while the "Activating" animation plays, then moves to Activated; the
		/// return right after ChangeState skips the rest of this tick's handling.
		/// </summary>
		private void StateActivating(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					PlayAnimation("Activating");
					_iconAnimator.Visible = !_iconAnimator.Paused;
					_miniIconAnimator.Visible = !_miniIconAnimator.Paused;
					break;
				case FSM.StateStep.Tick:
					if (Animator.Finished)
					{
						_fsm.ChangeState((byte)State.Activated);
						return;
					}
					break;
				case FSM.StateStep.Destructor:
					_iconAnimator.Visible = false;
					_miniIconAnimator.Visible = false;
					break;
				default:
					break;
			}
		}

		private void StateActivated(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					PlayAnimation("Idle");

					_iconAnimator.Visible = !_iconAnimator.Paused;
					_miniIconAnimator.Visible = !_miniIconAnimator.Paused;
					break;
				case FSM.StateStep.Tick:
					break;
				case FSM.StateStep.Destructor:
					_iconAnimator.Visible = false;
					_miniIconAnimator.Visible = false;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// If "Activating" is still playing, from Activate or Flash, it finishes first. Only then
		/// does "Deactivating" play, with the overlay stopped, and the portal moves to Deactivated
		/// when that animation ends.
		/// </summary>
		private void StateDeactivating(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					if (Animator.CurrentAnimationName != "Activating")
					{
						PlayAnimation("Deactivating");
						_overlayAnimator.Stop();
					}
					break;
				case FSM.StateStep.Tick:
					if (Animator.Finished)
					{
						if (Animator.CurrentAnimationName == "Activating")
						{
							PlayAnimation("Deactivating");
							_overlayAnimator.Stop();
						}
						else
							_fsm.ChangeState((byte)State.Deactivated);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Stops all three animators and sets Active to false; IsClosed reports this state.
		/// </summary>
		private void StateDeactivated(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					_iconAnimator.Stop();
					_miniIconAnimator.Stop();
					_overlayAnimator.Stop();
					Active = false;
					break;
				case FSM.StateStep.Tick:
				default:
					break;
			}
		}

		/// <summary>
		/// Blinks for one second and then deactivates. Example: with a blink interval of 0.1, the
		/// timer at 0.85 gives 0.85 % 0.2 = 0.05, below 0.1, so the portal is visible; at 0.75 it
		/// gives 0.15, so the portal is hidden.
		/// </summary>
		private void StateTransform(FSM.StateStep stateStep, float deltaTime)
		{
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
					_localTimer = 1f;
					break;

				case FSM.StateStep.Tick:
					Visible = (_localTimer % (GameSettings.Singleton.DeathBlinkInterval * 2)) < GameSettings.Singleton.DeathBlinkInterval;

					_localTimer -= deltaTime;
					if (_localTimer <= 0)
						_fsm.ChangeState((byte)State.Deactivating);
					break;
				default:
					break;
			}
		}

		#endregion
	}
}
