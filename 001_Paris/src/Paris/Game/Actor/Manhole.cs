/*
 * Implements a pit that makes players fall in when their ground position lies inside an ellipse
 * centred on Position2D plus ReachOffset. While the pit is open, on screen, not in the Dead state,
 * and the NoPits cheat is off, each Tick tests local players in three steps: a circle check using
 * the larger Reach axis, then the exact ellipse, then a direct attack. A hit can teleport the
 * player, sets a climb-out point and queues a speech bubble that appears after a configured delay.
 * Activate and Deactivate messages open and close the pit and switch its animation.
 */
using CalteRia.Data;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Damage;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Messaging;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.System.Localisation;
using Paris.Game.Data;
using Paris.Game.Effects;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Paris.Game.Actor
{
	public class Manhole : Hazard
	{
		/// <summary>
		/// A pending speech bubble: time since the fall and the localised text to show.
		/// </summary>
		private class BubbleMessage
		{
			public float DelayTimer { get; set; }
			public LocID LocID { get; set; }
		}
		// ===========
		//  VARIABLE
		// ===========
		private Vector2 _reachOrigin = Vector2.Zero;
		/// <summary>
		/// Radius of the circle that encloses the Reach ellipse; set in Init.
		/// </summary>
		private float _reachRadius;
		/// <summary>
		/// Only an open pit swallows players; Reset and the Activate message reopen it.
		/// </summary>
		protected bool _isOpen = true;
		private List<BubbleMessage> _bubbleMessages = [];
		// ===========
		//  PROPERTY
		// ===========
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]							[Category(CATEGORY_CLASS_HAZARD)][Description("The two axis of the ellipse in which another Character's position must be for it to fall in.")] public Vector2 Reach { get; set; } = Vector2.Zero;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]							[Category(CATEGORY_CLASS_HAZARD)][Description("Offset to Reach.")] public Vector2 ReachOffset { get; set; } = Vector2.Zero;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]							[Category(CATEGORY_CLASS_HAZARD)][Description("Message to spawn when someone falls in the manhole.")] public string SpeechBubbleLocPrefix { get; set; } = "txtManholeMessage";
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]							[Category(CATEGORY_CLASS_HAZARD)][Description("Show message bubble when someone falls in")] public bool ShowBubble { get; set; } = true;
		// ======
		//  GET
		// ======
		public bool IsOpen => _isOpen;
		/// <summary>
		/// Keeps the cached reach origin in step with every move, because the fall test reads the
		/// cached value.
		/// </summary>
		public override Vector3 Position { get => base.Position; set
		{
			base.Position = value;
			_reachOrigin = Position2D + ReachOffset;
		} }
		// ========
		//  CORE
		// ========
		public override void Init()
		{
			base.Init();
			// The larger axis bounds the ellipse, so IsPositionClose keeps every point inside it.
			// For example, Reach (40, 20) gives a radius of 40.
			_reachRadius = Math.Max(Reach.X, Reach.Y);
			_reachOrigin = Position2D + ReachOffset;
			if(!GameContextManager.Singleton.EditorMode)
			{
				// Pools one speech bubble per possible player for Tick to spawn.
				GameObjectPoolManager.Singleton.AddPool(GameSettings.Singleton.SpeechBubbleFX, EngineSettings.Singleton.MaxPlayers, true);
			}
		}
		public override void Reset()
		{
			base.Reset();
			_isOpen = true;
			if(!ActiveAnimation.IsEmpty)
			{
				Animator.CurrentAnimationID = ActiveAnimation.GetAnimID();
			}
			_bubbleMessages.Clear();
		}
		// ==============
		//  MESSAGE - IN
		// ==============
		public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
		{
			base.ProcessMessage(sender, messageType, param);
			switch(messageType)
			{
				// Open/Close
				case (int)MessageType.Deactivate:
					// Deactivate closes the pit and shows WaitingAnimation if one is set; Activate
					// reopens it with ActiveAnimation.
					if(WaitingAnimation.IsEmpty == false)
					{
						Animator.CurrentAnimationID = WaitingAnimation.GetAnimID();
					}
					_isOpen = false;
					break;
				case (int)MessageType.Activate:
					if(ActiveAnimation.IsEmpty == false)
					{
						Animator.CurrentAnimationID = ActiveAnimation.GetAnimID();
					}
					_isOpen = true;
					break;
			}
		}
		// ========
		//  CORE
		// ========
		public bool IsPositionClose(Vector2 position)
		{
			// Compares squared distances, so no square root is taken; a point exactly on the
			// circle is not close. For example, radius 40 and distance 30 give 900 < 1600.
			float auxSqrDist = Vector2.DistanceSquared(position, _reachOrigin);
			return auxSqrDist < _reachRadius * _reachRadius;
		}
		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);
			// Skip the check if it's already sucked in
			if(_fsm.IsInState((byte)HazardState.Dead))
			{
				// In the Dead state the early return also skips the pending-bubble loop below.
				return;
			}
			// Check collision on the same height
			if(IsVisibleOnScreen && _isOpen && !CheatManager.Singleton.IsActive((int)CheatType.NoPits))
			{
				// Check against local characters only
				foreach(CalteRia.GameObject.IPlayer i in Scene.Players.Values)
				{
					// Only players with local authority are tested.
					Player playerObj = (Player)i;
					if(playerObj.HasAuthority)
					{
						// The player must be grabbable, alive, on screen and on the ground, at
						// exactly the pit's Z, and inside the enclosing circle.
						if(playerObj.CanCurrentlyBeGrabbed && playerObj.IsDead == false && playerObj.IsVisibleOnScreen && playerObj.OnGround && playerObj.Position.Z == Position.Z && IsPositionClose(playerObj.Position2D))
						{
							// The exact test treats the player as a 0.1 by 0.1 ellipse. The attack
							// is applied only if that test passes, and OnHitTarget follows only if
							// the attack succeeds.
							if(EllipseCollisionManager.Singleton.Collide(_reachOrigin.X, _reachOrigin.Y, Reach.X, Reach.Y, playerObj.Position.X, playerObj.Position.Y, 0.1f, 0.1f) && playerObj.ApplyAttackDirect(Position + ReachOffset.ToVector3(), _currentDamageInfo))
							{
								OnHitTarget(playerObj);
							}
						}
					}
				}
			}
			// Process bubble message
			for(int i = _bubbleMessages.Count - 1; i >= 0; i--)
			{
				// Walks backwards so RemoveAt leaves the indices still to visit unchanged.
				var auxBubbleMessage = _bubbleMessages[i];
				float auxDelayTimer = auxBubbleMessage.DelayTimer;
				auxBubbleMessage.DelayTimer += deltaTime;
				// A bubble fires on the Tick its timer crosses the delay. For example, a delay of
				// 1.0 with steps of 0.4 gives 0.4, 0.8, then 1.2, which spawns the bubble and
				// removes it.
				if(auxBubbleMessage.DelayTimer >= GameSettings.Singleton.FallInHoleMessageDelay && auxDelayTimer < GameSettings.Singleton.FallInHoleMessageDelay)
				{
					var auxSpeechBubble = (SpeechBubbleFX)GameObjectPoolManager.Singleton.SpawnObject(GameSettings.Singleton.SpeechBubbleFX, Position, false, false, true);
					auxSpeechBubble.Start(auxBubbleMessage.LocID, true);
					_bubbleMessages.RemoveAt(i);
				}
			}
		}
		private void OnHitTarget(Player player)
		{
			// A victim that is not a player arrives as null from the AttackResult overload and is
			// ignored.
			if(player != null)
			{
				// Teleport target into the manhole
				if(TeleportTargetOnHit)
				{
					Vector3 auxTargetPos = Position + TeleportOffset;
					// The teleport happens only if the player's collision rectangle at the target
					// overlaps no floor, pit or wall playfield.
					if(!Scene.CollisionManager.IsRectCollidingWithPlayfield(player.BodyComponent.CollisionRect.OffsetExt(auxTargetPos), PlayfieldFlag.FLOOR | PlayfieldFlag.PIT | PlayfieldFlag.WALL, false, true))
					{
						player.TeleportTo(auxTargetPos);
					}
				}
				// Set climb-out point and cooldown
				if(!_isAutoScollLevel)
				{
					// Outside auto-scroll levels, the climb-out point is 64 units along X on the
					// side given by the player's facing, and it is stored only if clear of floor,
					// pit and wall.
					Vector3 auxTargetPos = Position - Vector3.UnitX.InvertFacing(player.IsFacingRight) * 64f;
					if(!Scene.CollisionManager.IsRectCollidingWithPlayfield(player.BodyComponent.CollisionRect.OffsetExt(auxTargetPos), PlayfieldFlag.FLOOR | PlayfieldFlag.PIT | PlayfieldFlag.WALL, false, true))
					{
						player.ClimbOutPosition = auxTargetPos;
					}
				}
				// The reposition delay is set even when no climb-out point was stored.
				player.ClimbOutRepositionDelay = 0.1f;
				// Spawn bubbles
				if(ShowBubble)
				{
					// The text ID is the prefix followed by the character's internal name.
					_bubbleMessages.Add(new BubbleMessage() { DelayTimer = 0f, LocID = new LocID(SpeechBubbleLocPrefix + player.CharacterInfo.InternalName) });
				}
			}
		}
		protected override void OnHitTarget(AttackResult attackResult)
		{
			base.OnHitTarget(attackResult);
			// Only attacks that did damage trigger the fall handling.
			if(attackResult.DidDamage)
			{
				OnHitTarget(attackResult.Victim as Player);
			}
		}
		// ==========
		//  DEBUG
		// ==========
		public override void RenderEditor()
		{
			base.RenderEditor();
			if(Selected)
			{
				// Shows the reach ellipse for a selected pit in the editor; RenderDebug shows it
				// for active pits.
				Renderer.Singleton.DrawEllipse(_reachOrigin, Reach, 2, Color.Red, 0f);
			}
		}
		public override void RenderDebug()
		{
			base.RenderDebug();
			// Center, reach, enabled
			if(Active)
			{
				Renderer.Singleton.DrawEllipse(_reachOrigin, Reach, 2, Color.Red, 0f);
			}
		}
	}
}
