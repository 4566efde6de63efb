using CalteRia;
using CalteRia.Effects;
using CalteRia.Scene;
using Paris.System.FSM;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.ComponentModel;

namespace Paris.Game.Actor
{
	/// <summary>
	/// Chrome dome missile entity
	/// </summary>
	public class ChromeDomeMissile : Projectile
	{
		private float _screenEdgeHeight = float.MaxValue;

		private Vector2 _targetPosition = Vector2.Zero;
		private bool _hasTarget = false;
		private FX? _targetFX = null;
		private bool _hasPositionChanged = false;

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("ChromeDomeMissile")]
		[Description("Time between being offscreen and showing the target")]
		public float TimeBeforeTargeting { get; set; } = 0.5f;
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
		[Category("ChromeDomeMissile")]
		[Description("Time between showing the target and falling on the player")]
		public float TimeBeforeFalling { get; set; } = 1f;

		/// <summary>
		/// If true, targets player directly. If false, targets a random position
		/// </summary>
		public bool ShouldTargetPlayer { get; set; } = false;
		/// <summary>
		/// If ShouldTargetPlayer is false, the area where the missile can target
		/// </summary>
		public Rectangle TargetArea { get; set; }
		public override bool ShouldUpdateNetwork => base.ShouldUpdateNetwork || _hasPositionChanged;

		/// <summary>
		/// Initializes the chrome dome missile
		/// </summary>
		public override void Init()
		{
			base.Init();
			MinimumOffScreenTimeBeforeDestroying = float.MaxValue; // We don't want the missile to die if it goes offscreen
		}

		/// <summary>
		/// Resets Chrome Dome missile
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			_hasTarget = false;
			_targetFX = null;
			MinimumOffScreenTimeBeforeDestroying = float.MaxValue; // We don't want the missile to die if it goes offscreen
			_hasPositionChanged = false;

			Deflectable = false;
			DieOnHitTarget = false;
		}

		/// <summary>
		/// Updates the missile's targeting and falling
		/// </summary>
		/// <param name="deltaTime"></param>
		public override void Tick(float deltaTime)
		{
			// Cleared before base.Tick so the network flag is raised only on the tick the missile
			// is moved over its target.
			_hasPositionChanged = false;
			base.Tick(deltaTime);

			if (HasAuthority)
			{
				// Check if fully offscreen
				if (!IsVisibleOnScreen && _screenEdgeHeight == float.MaxValue)
				{
					// Captured once, on the first authoritative tick the missile is off screen;
					// float.MaxValue means not yet captured. The fall later starts one frame
					// height above this.
					_screenEdgeHeight = Position.Z + Animator.GetCurrentFrameRect(true).Height;
				}

				// Time has passed, targetting takes place
				if (_offscreenTimer > TimeBeforeTargeting && !_hasTarget)
				{
					if (ShouldTargetPlayer)
					{
						List<GameObject2d> players = Scene.GetGameObjectsOfType<Player>();
						// With no players, no marker spawns, but the fall still uses the previous
						// _targetPosition.
						if (players != null && players.Count > 0)
						{
							GameObject2d? targetedPlayer = players[ParisMath.GetRandom(0, players.Count - 1)];
							if (targetedPlayer != null)
							{
								_targetPosition = targetedPlayer.Position2D;
								_targetFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(Metalhead.MissileTargetFXPath, targetedPlayer.Position.WithZ((float)Scene2d.Active.Playfield.GetHeightAtPos(targetedPlayer.Position2D).Height))!;
							}
						}
					}
					else
					{
						List<GameObject2d> players = Scene.GetGameObjectsOfType<Player>();
						// At most 100 random picks. If every pick is within 64 units of the owner
						// or a player, no marker spawns, yet the target is still marked as chosen
						// and the last pick is used.
						for (int i = 0; i < 100; i++)
						{
							_targetPosition = ParisMath.GetRandom(TargetArea);
							if (Owner != null && Vector2.DistanceSquared(_targetPosition, Owner.Position2D) < 64 * 64)
							{
								continue; // Try again
							}
							bool tooClose = false;
							foreach (GameObject2d player in players)
							{
								if (Vector2.DistanceSquared(_targetPosition, player.Position2D) < 64 * 64)
								{
									tooClose = true;
								}
							}
							if (!tooClose)
							{
								_targetFX = (FX)GameObjectPoolManager.Singleton.SpawnObject(Metalhead.MissileTargetFXPath, ParisMath.ToVector3(_targetPosition).WithZ((float)Scene2d.Active.Playfield.GetHeightAtPos(_targetPosition).Height))!;
								break;
							}
						}
					}
					_hasTarget = true;
					// Restarted so TimeBeforeFalling counts from when the marker appears.
					_offscreenTimer = 0;
				}
				// ... and then it's time to attack
				else if (_offscreenTimer > TimeBeforeFalling && _hasTarget && BodyComponent.Displacement.Speed.Z > 0)
				{
					// Negating both speed and its cap turns the climb into a fall at the same
					// rate.
					BodyComponent.Displacement.Speed = -BodyComponent.Displacement.Speed;
					BodyComponent.Displacement.MaxSpeed = -BodyComponent.Displacement.MaxSpeed;
					// Teleports over the chosen spot, one frame height above the recorded edge
					// height, so the drop begins out of view.
					Position = new Vector3(_targetPosition, _screenEdgeHeight + Animator.GetCurrentFrameRect(true).Height);
					_hasPositionChanged = true;
					// Cleared so the next time the missile is off screen the edge height is
					// captured again.
					_screenEdgeHeight = float.MaxValue;
				}
			}
		}

		/// <summary>
		/// Idle state
		/// </summary>
		/// <param name="stateStep">Step being updated</param>
		/// <param name="deltaTime">Time since last frame</param>
		public override void StateIdle(FSM.StateStep stateStep, float deltaTime)
		{
			base.StateIdle(stateStep, deltaTime);

			switch (stateStep)
			{
				case FSM.StateStep.Tick:
				{
					// Update Animation
					if (Animator.CurrentAnimationName == ActiveAnimation.ID && BodyComponent.Displacement.Speed.Z < 0)
					{
						PlayAnimation(ActiveVerticalDownAnimation.ID);
					}
				}
				break;
			}
		}
		
		/// <summary>
		/// Dead state
		/// </summary>
		/// <param name="stateStep">Step being updated</param>
		/// <param name="deltaTime">Time since last frame</param>
		public override void StateDead(FSM.StateStep stateStep, float deltaTime)
		{
			base.StateDead(stateStep, deltaTime);

			switch (stateStep)
			{
				case FSM.StateStep.Constructor:
				{
					_targetFX?.Despawn();
					// Cleared so a later death start does not despawn the marker twice.
					_targetFX = null;
				}
				break;
			}
		}
	}

}
