using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;

using Paris;
using CalteRia;
using CalteRia.System.Attributes;
using CalteRia.Physic;
using CalteRia.GameObject;
using CalteRia.Graphics;
using CalteRia.Scene;
using CalteRia.Context;
using CalteRia.Messaging;

namespace Paris.Game
{
	/// <summary>
	/// Bumpers are invisible, LineMap-aligned collision boxes useful to simulate to prevent traveling further. The most well-known usage for a bumper
	/// would be a barrier that prevents the player from going into a bottomless death pit.
	/// </summary>
	[DirectInstance]
	public class Bumper : GameObject2d, CalteRia.Physic.IObjectWithBodyComponent
	{
		/// <summary>
		/// Defaults to one tile. An empty box means CreateBody never makes a body.
		/// </summary>
		private Rectangle _collisionBox = new Rectangle(0, 0, Constants.TILE_WIDTH, Constants.TILE_HEIGHT);

		#region Editor Settings

		/// <summary>
		/// The bumper's collision box dimensions
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Collision box")]
		public Rectangle CollisionBox
		{
			get
			{ 
				return _collisionBox;
			}
			set
			{
				_collisionBox = value;

				// In the editor this creates the body if none exists yet, and the line below then
				// resizes it.
				if (ContextManager.Singleton != null && ContextManager.Singleton.EditorMode)
					CreateBody(); // When we're in the editor, this lets us see the collisionbox change in real time!
					
				// Outside the editor this only resizes an existing body. The body itself is
				// created in Init.
				if (BodyComponent != null)
					BodyComponent.CollisionRect = value;
			}
		}
		
		/// <summary>
		/// Whether or not this bumper will allow in-air enemies to cross into it
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Does this bumper permit in-air enemies to cross into it?")]
		public bool PermitAirEnemies { get; set; }
		
		/// <summary>
		/// Whether or not this bumper will allow projectiles to cross into it
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Does this bumper permit projectiles to cross into it?")]
		public bool PermitProjectiles { get; set; }
		
		/// <summary>
		/// Whether or not to disable repelling objects away from the bumper on the X axis
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Disable repelling objects on the X axis?")]
		public bool DisableRepulseOnX { get; set; }
		
		/// <summary>
		/// Whether or not to disable repelling objects away from the bumper on the Y axis
		/// </summary>
		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
		[Category("Instance")]
		[Description("Disable repelling objects on the Y axis?")]
		public bool DisableRepulseOnY { get; set; }

		#endregion

		public RigidBody BodyComponent { get; set; }

		public override bool ShouldRecord
		{
			get { return false; }
		}

		public override bool Active
		{
			get
			{
				return base.Active;
			}

			set
			{
				base.Active = value;

				// Keeps the body's collision checks in step with the object's active state.
				if (BodyComponent != null)
					BodyComponent.Enabled = value;
			}
		}

		public override Microsoft.Xna.Framework.Vector3 Position
		{
			get
			{
				return base.Position;
			}

			set
			{
				base.Position = value;

				if (BodyComponent != null)
					BodyComponent.Position = Position;
			}
		}

		public override void Init()
		{
			// Creating the body before base.Init means it already exists for the rest of
			// initialisation.
			CreateBody();

			base.Init();
		}

		public override void Uninit()
		{
			base.Uninit();

			if (BodyComponent != null)
			{
				BodyComponent.Destroy();
				BodyComponent = null;
			}
		}

		public override void Reset()
		{
			base.Reset();

			if (BodyComponent != null)
			{
				BodyComponent.Reset();
				// Re-enabling here undoes a BumperStop.
				BodyComponent.Enabled = true;

				// Collider, Terrain, Decoration, Bumper
				BodyComponent.CollisionType = CollisionFlag.PLAYFIELD;
				// Nothing collides with Bumpers (Bumpers will instead push-back objects only when the bumper is overlapping or the forbidden direction is being used)
				BodyComponent.CollisionMask = (CollisionFlag)0;
				BodyComponent.CollideWithTiles = (PlayfieldFlag)0;

				// Collider, Main, Bumper bits
				BodyComponent.PlayfieldType = PlayfieldFlag.WALL | PlayfieldFlag.PHYSICALS | PlayfieldFlag.MODIFY_SPEED;

				// From here on, the Position setter keeps the body in sync.
				BodyComponent.Position = Position;

				// Displacement is off so the bumper itself is never moved by physics.
				BodyComponent.Displacement.Enabled = false;
				
				BodyComponent.DisableRepulseOnX = DisableRepulseOnX;
				BodyComponent.DisableRepulseOnY = DisableRepulseOnY;
			}
		}

		protected override void AddMessageLinks()
		{
			base.AddMessageLinks();

			LinkMessage((int)MessageType.BumperStop);
		}

		public override void ProcessMessage(ParisObject sender, int messageType, CalteRia.Messaging.MessageExtraInfo param)
		{
			base.ProcessMessage(sender, messageType, param);

			if (messageType == (int)MessageType.BumperStop)
			{
				// The barrier stays off until Reset runs or Active is set to true.
				if (BodyComponent != null)
					BodyComponent.Enabled = false;
			}
		}

		public override string GetEditorTexture()
		{ 
			return "Editor\\Objects\\Bumper";
		}

		public override Rectangle GetSelectionZone()
		{ 
			// If we have a CollisionBox of a valid size, use it!
			if (CollisionBox.Width > Constants.TILE_WIDTH / 4 && CollisionBox.Height > Constants.TILE_HEIGHT / 4)
				return ParisMath.OffsetExt(CollisionBox, Position);
			else
				return base.GetSelectionZone();
		}

		void CreateBody()
		{
			// We don't create bodies when we don't have a CollisionBox or when we already have created a body
			if (!CollisionBox.IsEmpty && BodyComponent == null)
			{
				BodyComponent = new RigidBody(this, CollisionBox);

				BodyComponent.Position = Position;

				// Reset applies the collision flags, so a body made here is configured even before
				// the object's own Reset runs.
				BodyComponent.Reset();
			}
		}

		public override void RenderEditor()
		{
			base.RenderEditor();

			Rectangle rect = ParisMath.OffsetExt(CollisionBox, Position);

			Renderer.Singleton.DrawRectangle(rect, Selected ? Color.Magenta : Color.MediumPurple);
		}

		public override void RenderDebug()
		{
			BodyComponent?.RenderDebug();
		}
		
		// This function will block other game objects from crossing the line (useful for simulating a barrier to a bottomless death pit)
		public override void PostTick(float deltaTime)
		{
			base.PostTick(deltaTime);

			// Only run the verification code if this bumper is enabled, otherwise changing bodyComponent.Enabled having no effect
			if (BodyComponent != null && BodyComponent.Enabled)
			{
				// The bumper's collisionRect relative to its current position. We need to inflate it by 2 pixels (so that the body which is traveling right above
				// the bumper will be detected!
				Rectangle bumperRectRelativeToNewPosition = ParisMath.InflateExt(BodyComponent.GetCollisionAtWorldPos(), 2, 2);

				// Loop through all players in the current scene
				foreach (CalteRia.GameObject.IPlayer iPlayer in Scene2d.Active.Players.Values) {
					// This is a direct cast, so any player object that is not an Actor.Player
					// throws InvalidCastException.
					var player = (Actor.Player)iPlayer;
					
					// Active?
					if (player != null && player.Active)
					{
						// Get the body component of that object
						RigidBody body = player.BodyComponent;

						if (body != null && body.Enabled)
						{
							// Round the old and newest positions so they match the bumper's positions (just like bumper positions are always rounded)
							Vector2 oldBodyPositionRounded = ParisMath.GetRound(ParisMath.ToVector2(body.PreviousPosition));
							Vector2 newBodyPositionRounded = ParisMath.GetRound(ParisMath.ToVector2(body.Position));

							Vector2 bodyPreviousDisplacement = ParisMath.ToVector2(body.PreviousDisplacement);

							// If our bumper collisionRect (x2) contains the body collisionRect (which represents the final position of the body), and if
							// our bumper collisionRect (x2) doesn't contain the entire body collisionRect, at its previous position, it means the body managed to
							// pass through the barrier (we just so happened to have detected the body at its final position, otherwise the HITBOX test would have been missed!)
							// Then, we revert the body to its old position relative to the bumper's collisionRect. This will stop it from crossing the barrier!
							// Also, the body needs to be traveling in a direction, otherwise this would keep sending back bodies into the bumper.
							if (bodyPreviousDisplacement != Vector2.Zero)
							{
								// For example, a body box that lies wholly inside the inflated
								// rect now, but poked out of it at the previous position, has just
								// crossed an edge. It is moved back to its previous X and Y. A
								// body that was already wholly inside last tick is left alone.
								if (bumperRectRelativeToNewPosition.Contains(ParisMath.OffsetExt(body.CollisionRect, newBodyPositionRounded)) &&
									!bumperRectRelativeToNewPosition.Contains(ParisMath.OffsetExt(body.CollisionRect, oldBodyPositionRounded)))
								{
									// We need to round Z here, because we might be getting measurements which are off from the last IsTouchingBumper measurement (this value is being provided by the object's velocity verlet integration)
									body.Position = new Vector3(body.PreviousPosition.X, body.PreviousPosition.Y, Math.Max(body.Position.Z, 0));
								}
							}
						}
					}
				}
			}
		}
	}
}
