/*
 * Implements a beam hazard that, while attacking, damages characters crossing a fixed ray and
 * redraws a strip of its own sprite next to characters standing in front of it. Reset derives
 * three rays from Position and BeamAngle: a 3D collision ray for damage, and two 2D rays, offset
 * left and right, that pick which characters get a redrawn strip. In the attack state, each Tick
 * rebuilds the redraw list and applies damage, PostTick draws the strips for that list, and the
 * destructor clears both lists. Paused is set while waiting for a trigger and, once idle, follows
 * on-screen visibility.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Damage;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Physic;
using CalteRia.Types;
using Paris.Game.Damage;
using Paris.System.FSM;
using Paris.System.Utilities;
using System.Collections.Generic;
using System.ComponentModel;

namespace Paris.Game.Actor
{
	public class Laser : StaticHazard
	{
		protected const string CATEGORY_CLASS_LASER = "Class - Laser";
		/// <summary>
		/// Beam direction in radians, with a default of Pi - Pi/4. It is read only in Reset, so a
		/// change takes effect on the next Reset.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]							[Category(CATEGORY_CLASS_LASER)][Description("")]	public float BeamAngle { get; set; } = MathHelper.Pi - MathHelper.PiOver4;
																									//						Defines beam's collision detection shape. USED ONLY TO DETECT WHO CAN BE HURT.
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]							[Category(CATEGORY_CLASS_LASER)][Description("")]	public float BeamRadius { get; set; } = 8f;
		/// <summary>
		/// A 3D ray from Position along BeamAngle; where it meets padded vulnerability boxes
		/// decides who is hurt.
		/// </summary>
		protected Ray _collisionDetectionRay;
		protected RayCastInfo _spriteDetectionRayLeft, _spriteDetectionRayRight;
		/// <summary>
		/// Rebuilt on every attack Tick and read by the following PostTick.
		/// </summary>
		protected List<Character> _renderingCollidingCharacters = new List<Character>();
		/// <summary>
		/// Characters already hit during their current pass through the beam. A character stays
		/// here until it leaves the beam or its hurt state ends, so it is not hit on every Tick.
		/// </summary>
		protected List<Character> _damagedCharacters = new List<Character>();
	
		/// <summary>
		/// The constructor forces AlwaysHurt on for every laser.
		/// </summary>
		public Laser() : base() => AlwaysHurt = true;
		public override void Init()
		{
			base.Init();
		}
		public override void Uninit()
		{
			base.Uninit();
			_renderingCollidingCharacters.Clear();
		}
		/// <summary>
		/// Clears both lists and rebuilds all three rays from the current Position, so a laser
		/// moved after Reset keeps testing at its old place until the next Reset.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			_renderingCollidingCharacters.Clear();
			_damagedCharacters.Clear();
			// Set current values for collision detection.
			Vector2 auxNormal = ParisMath.Vector2FromAngle(BeamAngle);
			// Collision detection ray
			_collisionDetectionRay = new Ray(Position, new Vector3(auxNormal, 0f));
			// Sprite detection rays
			Vector2 auxRayStart = ParisMath.To2D(Position), auxRayStart2 = ParisMath.WithX(auxRayStart, auxRayStart.X - 32f);
			// The sprite rays start 32 units left and 40 units right of the laser at the same Y,
			// and each ends 300 times the beam normal away from its start.
			_spriteDetectionRayLeft = new RayCastInfo(auxRayStart2, auxRayStart2 + auxNormal * 300, PlayfieldFlag.NONE, CollisionFlag.NONE);
			Vector2 auxRayStart3 = ParisMath.WithX(auxRayStart, auxRayStart.X + 40f);
			_spriteDetectionRayRight = new RayCastInfo(auxRayStart3, auxRayStart3 + auxNormal * 300, PlayfieldFlag.NONE, CollisionFlag.NONE);
		}
		public override void RenderEditor()
		{
			base.RenderEditor();
			if(Selected)
			{
				Renderer.Singleton.DrawLine(_spriteDetectionRayLeft.Start, _spriteDetectionRayLeft.End, Color.LightBlue, 0f);
				Renderer.Singleton.DrawLine(_spriteDetectionRayRight.Start, _spriteDetectionRayRight.End, Color.DarkBlue, 0f);
				Renderer.Singleton.DrawLine(ParisMath.To2D(_collisionDetectionRay.Position), ParisMath.To2D(_collisionDetectionRay.Position) + ParisMath.To2D(_collisionDetectionRay.Direction) * 999f, Color.Orange, 0f);
			}
		}
		// ==============
		//  STATE - Base
		// ==============
		protected override void StateWaitingForTrigger(FSM.StateStep stateStep, float deltaTime)
		{
			base.StateWaitingForTrigger(stateStep, deltaTime);
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					Paused = true;
					break;
			}
		}
		protected override void StateIdle(FSM.StateStep stateStep, float deltaTime)
		{
			base.StateIdle(stateStep, deltaTime);
			switch(stateStep)
			{
				case FSM.StateStep.Constructor:
					Animator.Replay(false);
					break;
				case FSM.StateStep.Tick:
					// Paused follows visibility on each idle tick, so an off-screen laser stays
					// paused.
					Paused = !IsVisibleOnScreen;
					break;
			}
		}
		protected override void StateAttack(FSM.StateStep stateStep, float deltaTime)
		{
			switch(stateStep)
			{
				// ===========
				//  TICK
				// ===========
				case FSM.StateStep.Tick:
					// Process rendering raycast
					_renderingCollidingCharacters.Clear();
					// Tests every Character in the scene; inactive ones are skipped for both the
					// redraw test and the damage test.
					foreach(var i in Scene.GetGameObjectsOfType<Character>())
					{
						var characterObj = (Character)i;
						if(characterObj.Active)
						{
							var auxOriginalRect = characterObj.Animator.GetCurrentFrameRect(true);
							// A character is queued for redraw when either sprite ray crosses its
							// current frame rectangle; the hit point itself is discarded.
							if(ParisMath.Raycast(auxOriginalRect, _spriteDetectionRayLeft, out _) || ParisMath.Raycast(auxOriginalRect, _spriteDetectionRayRight, out _))
							{
								_renderingCollidingCharacters.Add(characterObj);
							}
							// Check collision
							if(((AttackTargets == AttackTargetType.PlayersAndEnemies || AttackTargets == AttackTargetType.Players) && characterObj is Player) || ((AttackTargets == AttackTargetType.PlayersAndEnemies || AttackTargets == AttackTargetType.Enemies) && characterObj is Enemy))
							{
								// Reached only for players when AttackTargets is Players or
								// PlayersAndEnemies, and only for enemies when it is Enemies or
								// PlayersAndEnemies. The hit test then runs only where this
								// instance has reaction authority over the character.
								if(characterObj.HasReactionAuthority)
								{
									Rectangle auxWorldVulnerabilityBox = ParisMath.OffsetExt(characterObj.GetVulnerabilityBox(0, false), characterObj.Position2D);
									Range auxRange = characterObj.Get3DVulnerabilityBoxDepth(0);
									// The box widens the vulnerability box by BeamRadius on both X
									// sides, keeps the depth range as Y, and spans Z from
									// Position.Z - BeamRadius to box height + Position.Z +
									// BeamRadius. For example, radius 8, Left 100, Right 120,
									// height 40 and Z 0 give X 92..128 and Z -8..48.
									BoundingBox auxVulnerabilityBox = new(
										new Vector3(auxWorldVulnerabilityBox.Left - BeamRadius, auxRange.Min, characterObj.Position.Z - BeamRadius),
										new Vector3(auxWorldVulnerabilityBox.Right + BeamRadius, auxRange.Max, auxWorldVulnerabilityBox.Height + characterObj.Position.Z + BeamRadius)
									);
									// Ray.Intersects returns the distance along the ray to the
									// box, or null when the ray misses.
									float? auxIntersect = _collisionDetectionRay.Intersects(auxVulnerabilityBox);
									if(auxIntersect != null)
									{
										// A character already in the list takes no new damage. It
										// is dropped once it is no longer hurt, so a character
										// still standing in the beam is hit again on the next
										// Tick.
										if(_damagedCharacters.Contains(characterObj))
										{
											// Remove character from list when hurt ended
											if(!characterObj.IsInStateHurt)
											{
												_damagedCharacters.Remove(characterObj);
											}
										}
										else
										{
											// Set attack damage position horizontally
											float auxAttackX = Position.X + auxIntersect.Value * _collisionDetectionRay.Direction.X;
											// Damage lands where the ray meets the box, at the
											// character's own Y and Z. For example, a ray starting
											// at X 200 with direction X of -0.5 and a distance of
											// 100 gives X 150.
											characterObj.ApplyAttackDirect(characterObj.Position.WithX(auxAttackX), _currentDamageInfo);
											_damagedCharacters.Add(characterObj);
										}
									}
									else
									{
										// Leaving the beam clears the mark, so walking back in
										// deals damage again.
										_damagedCharacters.Remove(characterObj);
									}
								}
							}
						}
					}
					break;
				case FSM.StateStep.PostTick:
					#region Process rendering
					// For each character found by the sprite rays, redraws part of the current
					// frame with the animator's texture, flip and rotation.
					if(Animator.AnimationData != null)
					{
						int auxCurrentAnimationID = Animator.CurrentAnimationID;
						float auxRotation = 0f;
						if(Animator.AnimationData.GetDrawArguments(auxCurrentAnimationID, Animator.CurrentFrameID, Animator.CurrentAnimationTextureID, Animator.HorizontalFlipped, Animator.VerticalFlipped, ref auxRotation, out Texture2D auxTexture, out Rectangle auxSourceRectangle, out Vector2 auxOriginFixOffset, out SpriteEffects auxSpriteEffects))
						{
							foreach(Character characterItem in _renderingCollidingCharacters)
							{
								// Throws if a listed character has a smaller Y than the laser.
								Assert.Throw(characterItem.Position.Y >= Position.Y, "Laser render logic error - Y.");
								// The strip starts lower in the source frame by the character's Y
								// distance from the laser plus the origin-fix Y offset.
								Vector2 auxSrcPos = ParisMath.GetRound(ParisMath.Origin2D(auxSourceRectangle) + new Vector2(0, characterItem.Position.Y - Position.Y + auxOriginFixOffset.Y));
								// Both components take the remaining height plus Position.Z; the
								// clamp below then limits them to the source rectangle, which also
								// caps X at the frame width. For example, height 100, Y distance
								// 30, and zero offsets and Z give a 70 by 70 strip sourced from
								// row 30.
								Vector2 auxSrcSize = ParisMath.GetRound(new Vector2(auxSourceRectangle.Height - (characterItem.Position.Y - Position.Y - auxOriginFixOffset.Y) + Position.Z));
								// Moving the destination down by height minus strip height puts
								// the strip where that part of the frame is normally drawn; in the
								// example, 30 below Position2D.Y.
								Vector2 auxDestPos = ParisMath.WithY(Position2D, Position2D.Y + auxOriginFixOffset.Y + auxSourceRectangle.Height - auxSrcSize.Y);
								// The priority sits 0.0001 under the character's, placing the
								// strip beside that character in draw order; the draw origin keeps
								// only the X of the origin-fix offset.
								float auxPriority = characterItem.GetRenderPriority() - 0.0001f;
								// Fix parameters to avoid crash
								auxSrcSize = ParisMath.Clamp(auxSrcSize, Vector2.Zero, ParisMath.Size(auxSourceRectangle));
								// Render
								Renderer.Singleton.DrawTexture(auxTexture, auxSrcPos, auxSrcSize, auxDestPos, auxSrcSize, auxRotation, ParisMath.WithY(auxOriginFixOffset, 0), auxSpriteEffects, Color.White, auxPriority);
							}
						}
					}
					#endregion
					break;
				// Leaving the attack state forgets both lists, so a later attack can hit the same
				// characters again.
				case FSM.StateStep.Destructor:
					_renderingCollidingCharacters.Clear();
					_damagedCharacters.Clear();
					break;
			}
			// The base handler runs after this one for every step, including Destructor.
			base.StateAttack(stateStep, deltaTime);
		}
	}
}
