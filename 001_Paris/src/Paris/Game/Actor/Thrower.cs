/*
 * A stationary hazard that picks a character inside a zone around itself and throws a projectile
 * at it. TryAttack chooses the target, and the attack state turns to face it. The animation's
 * Throw event then spawns the projectile on the authority, lifts it, and rescales its horizontal
 * speed so the arc lands at the target's distance. The host sends a ProjectileSpawned message, and
 * clients rebuild the projectile from it and repeat the same speed rescale using the target
 * received through packets.
 */
using Microsoft.Xna.Framework;
using Paris.System.FSM;
using Paris.Game.Combat;
using Paris.Game.Damage;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics.Animations;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Messaging;
using CalteRia.System.Networking;
using Paris.Game.System;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Paris.Game.Data;
using Paris.System.Utilities;
using CalteRia.Data;

namespace Paris.Game.Actor
{
	public class Thrower : StaticHazard
	{
		protected const string CATEGORY_CLASS_THROWER = "Class - Thrower";
		protected const string CATEGORY_INSTANCE_THROWER = "Intance - Thrower";

		public enum TargetSelectionType
		{
			Random,
			Nearest
		};

		/// <summary>
		/// Relative to Position. The default spans 180 units on either side of the thrower and 120
		/// units from its Y.
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category(CATEGORY_INSTANCE_THROWER)]
		[Description("Targets' positions must be in that zone to be considered.")]
		public Rectangle TargetZone { get; set; } = new Rectangle(-180, 0, 360, 120);

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_THROWER)]
		[Description("")]
		public TargetSelectionType TargetSelection { get; set; } = TargetSelectionType.Random;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category(CATEGORY_CLASS_THROWER)]
		[Description("")]
		public bool AdjustHorizontalSpeedToHitTarget { get; set; } = true;

		/// <summary>
		/// Chosen by TryAttack and sent in packets. It is cleared on Reset and at the start of each
		/// TryAttack.
		/// </summary>
		protected Character _target;

		public override void Init()
		{
			base.Init();
			if (!ContextManager.Singleton.EditorMode)
			{
				// Outside the editor, the configured attack must be a projectile attack, since
				// shooting casts it to ProjectileAttackStats.
				Assert.Throw(_currentAttack is ProjectileAttackStats, $"Could not find Projectile Attack named \"{ Attack }\" for {GetType().FullName}!");
			}
		}

		public override void Reset()
		{
			base.Reset();
			_target = null;
		}

		public override void WritePacket(global::System.IO.BinaryWriter packetWriter, bool forGameSync)
		{
			// The target reference goes first, so ReadPacket must read it before the base data.
			NetworkHelper.WriteGORef(packetWriter, _target);
			base.WritePacket(packetWriter, forGameSync);
		}

		public override bool ReadPacket(global::System.IO.BinaryReader packetReader, bool forGameSync)
		{
			_target = (Character)NetworkHelper.ReadGORef(packetReader);
			return base.ReadPacket(packetReader, forGameSync);
		}

		public override void RenderEditor()
		{
			base.RenderEditor();
			if (Selected)
			{
				Renderer.Singleton.DrawRectangle(TargetZone.OffsetExt(Position), Color.MediumPurple);
			}
		}

		protected override void AddMessageLinks()
		{
			base.AddMessageLinks();
			LinkMessage((int)GameNetworkMessageType.ProjectileSpawned);
		}

		public override void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
		{
			base.ProcessMessage(sender, messageType, param);
			// Only clients build the projectile from the message; on the host it was already
			// spawned by ShootProjectileAttack.
			if (messageType == (int)GameNetworkMessageType.ProjectileSpawned 
				&& !NetworkManagerBase.Singleton.IsHost)
			{
				// The cast assumes every ProjectileSpawned message carries a
				// ProjectileSpawnedExtraInfo.
				ProjectileSpawnedExtraInfo spawnInfo = ((ProjectileSpawnedExtraInfo)param);
				Projectile projectile = Projectile.SpawnFromNetwork(this, spawnInfo);

				// Controlling the horizontal speed is acceptable since both host and clients run this piece of code and are not networked separately.
				// The host is simply used for authoritative information.
				if (AdjustHorizontalSpeedToHitTarget && _target != null)
				{
					// 2 * Time To Fall
					// 2 * Speed.z / Acceleration.z
					float ttf = (2 * projectile.BodyComponent.Displacement.Speed.Z) / projectile.BodyComponent.Displacement.Acceleration.Z;

					// Horizontal Distance = DeltaPosition
					float dist = Vector2.Distance(_target.Position2D, projectile.Position2D);

					// With Speed.Z 300 and Acceleration.Z 600, ttf is 1, so a target 150 away
					// gives a horizontal speed of 150 along the received direction.
					float hSpeed = dist / ttf;

					// Horizontal Speed = Velocity.xy
					projectile.BodyComponent.Displacement.Speed = new Vector3(hSpeed * spawnInfo.Direction.ToVector2(), projectile.BodyComponent.Displacement.Speed.Z);
					// The horizontal speed cap is set to the new speed, and the vertical cap is
					// kept.
					projectile.BodyComponent.Displacement.MaxSpeed = projectile.BodyComponent.Displacement.Speed.WithZ(projectile.BodyComponent.Displacement.MaxSpeed.Z);
				}
			}
		}

		public override void AnimationMessageReceived(AnimatedObject2d animator, string messageName)
		{
			base.AnimationMessageReceived(animator, messageName);
			// Throwing is tied to the animation's Throw event and happens only on the side with
			// authority.
			if (messageName == "Throw" && HasAuthority && _currentAttack is ProjectileAttackStats)
			{
				ShootProjectileAttack(_currentAttack as ProjectileAttackStats);
			}
		}

		public void ReplicateProjectileSpawned(Projectile projectile, ProjectileAttackStats attack, Vector3 pos, Vector3 dir)
		{
			if (GameInfo.DebugReplication)
			{
				Assert.Throw(NetworkManagerBase.Singleton.IsHost, "Non-hosted projectile being replicated.");
			}

			// Sends the id, attack, lifted position, direction, ignore list and user data so
			// clients can rebuild a matching projectile.
			SendMessage(this, (int)GameNetworkMessageType.ProjectileSpawned, new ProjectileSpawnedExtraInfo(projectile.Id, attack, pos, dir, projectile.ObjectsToIgnore, projectile.Userdata));
		}

		public virtual Vector3 GetProjectileSpawnPosition(ProjectileAttackStats attack, int anchorIndex = 0)
		{
			// Always reads anchor 0. For example, with Position (100, 50, 0) and an anchor at
			// (110, 20), the spawn point is (110, 50, 30), so an anchor 30 units up on screen
			// becomes a height of 30.
			Vector2 anchorWorldPosition = Animator.GetAnchorPoint(0, true) + new Vector2(0, Position.Z);
			return new Vector3(anchorWorldPosition.X,
				Position.Y,
				Position.Z - (anchorWorldPosition.Y - Position.Y));
		}

		protected virtual Vector3 GetProjectileSpawnDirection(ProjectileAttackStats attack)
		{
			// Points from the spawn point toward the target on the ground plane; with no target it
			// points along the facing direction. The Z component is always 1.
			Vector2 dir = _target != null
				? (_target.Position2D - GetProjectileSpawnPosition(attack).ToVector2()).NormalizedOrZero()
				: HorizontalValue * Vector2.UnitX;
			return new Vector3(dir, 1);
		}

		protected virtual Projectile ShootProjectileAttack(ProjectileAttackStats attack)
		{
			// Without a target nothing is thrown, so the speed rescale below always has a target.
			if (_target == null)
			{
				return null;
			}

			Vector3 dir = GetProjectileSpawnDirection(attack);
			Projectile projectile = Projectile.Spawn(this, attack, GetProjectileSpawnPosition(attack), dir);
			// Moves the projectile up by its collision height plus one on both Y and Z; a box 8
			// high moves by 9.
			int projectileHeight = projectile.CollisionBox.Height + 1;
			projectile.Position = new Vector3(projectile.Position.X,
				projectile.Position.Y + projectileHeight,
				projectile.Position.Z + projectileHeight);

			// Controlling the horizontal speed is acceptable since both host and clients run this piece of code and are not networked separately.
			// The host is simply used for authoritative information.
			if (AdjustHorizontalSpeedToHitTarget && _target != null)
			{
				// 2 * Time To Fall
				// 2 * Speed.z / Acceleration.z
				float ttf = (2 * projectile.BodyComponent.Displacement.Speed.Z) / projectile.BodyComponent.Displacement.Acceleration.Z;

				// Horizontal Distance = DeltaPosition
				float dist = Vector2.Distance(_target.Position2D, projectile.Position2D);

				// Distance is measured from the lifted position, the same position that is
				// replicated, so host and clients compute the same speed.
				float hSpeed = dist / ttf;

				// Horizontal Speed = Velocity.xy
				projectile.BodyComponent.Displacement.Speed = new Vector3(hSpeed * dir.ToVector2(), projectile.BodyComponent.Displacement.Speed.Z);
				projectile.BodyComponent.Displacement.MaxSpeed = projectile.BodyComponent.Displacement.Speed.WithZ(projectile.BodyComponent.Displacement.MaxSpeed.Z);
			}

			// Replication happens after the speed adjustment, using the lifted position and
			// the spawn direction.
			if (HasAuthority)
			{
				// Replication happens after the lift and rescale, so the message carries the
				// lifted position.
				ReplicateProjectileSpawned(projectile, attack, projectile.Position, dir);
			}

			return projectile;
		}

		protected override bool TryAttack()
		{
			// Cleared first, so a search that finds nobody leaves no stale target.
			_target = null;
			List<Character> potentialTargets = new List<Character>();
			if (AttackTargets == AttackTargetType.PlayersAndEnemies
				|| AttackTargets == AttackTargetType.Players)
			{
				foreach (var player in Scene.Players)
				{
					Player character = (Player)player.Value;
					potentialTargets.Add(character);
				}
			}

			if (AttackTargets == AttackTargetType.PlayersAndEnemies
				|| AttackTargets == AttackTargetType.Enemies)
			{
				foreach (var enemy in Scene.GetGameObjectsOfType<Enemy>())
				{
					potentialTargets.Add((Character)enemy);
				}
			}

			// Keeps only active, visible, non-KO characters whose collision box overlaps
			// TargetZone placed at the thrower's position.
			potentialTargets.RemoveAll((target) => target == null 
				||!target.Active 
				|| !target.IsVisibleOnScreen 
				|| target.IsKO
				|| !target.BodyComponent.GetCollisionAtWorldPos().Intersects(TargetZone.OffsetExt(Position)));

			if (potentialTargets.Count > 0)
			{
				switch (TargetSelection)
				{
					case TargetSelectionType.Random:
					{
						// Picks one of the remaining candidates at random.
						_target = potentialTargets[ParisMath.GetRandom(0, potentialTargets.Count - 1)];
						break;
					}
					case TargetSelectionType.Nearest:
					{
						Character nearest = null;
						float minDistSqr = float.MaxValue;
						foreach (var character in potentialTargets)
						{
							// Uses 3D distance, so height counts as well as ground position.
							float distSqr = Vector3.DistanceSquared(character.Position, Position);
							if (distSqr < minDistSqr)
							{
								minDistSqr = distSqr;
								nearest = character;
							}
						}
						if (GameInfo.DebugEnemyCombat)
							Assert.Throw(nearest != null, "Internal logic error");
						// Only reachable if no candidate had a finite squared distance; in that
						// case no attack is made.
						if (nearest == null)
						{
							return false;
						}
						_target = nearest;
						break;
					}
				}
			}

			// True exactly when a target was set, which lets the attack proceed.
			return _target != null;
		}

		protected override void StateAttack(FSM.StateStep stateStep, float deltaTime)
		{
			base.StateAttack(stateStep, deltaTime);
			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
				{
					// On entering the attack state, turns toward the target that TryAttack chose.
					Face(_target);
					break;
				}
			}
		}
	}
}
