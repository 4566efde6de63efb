using Microsoft.Xna.Framework;
using CalteRia.Context;
using CalteRia.Damage;
using CalteRia.Data;
using CalteRia.GameObject;
using CalteRia.Physic;
using CalteRia.Scene;
using Paris.System.FSM;
using Paris.System.Utilities;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace CalteRia
{
    /// <summary>
    /// Core Actor2d object
    /// </summary>
    public class Actor2d : AnimatedGameObject, IObjectWithBodyComponent
    {
        /// <summary>
        /// Finite state machine.
        /// </summary>
        protected FSM _fsm = new FSM();

        /// <summary>
        /// Timer for sync logic (rather than using frames).
        /// </summary>
        protected float _localTimer = 0.0f;

        /// <summary>
        /// Initializes a new instance of the <see cref="Actor2d"/> class.
        /// </summary>
        public Actor2d()
            : base()
        {
            // all 2D characters are facing to the right by default
            FaceRightOnStart = true;

            // The body is only created by CreateBody, and only when CollisionBox is not empty.
            BodyComponent = null;
        }

        /// <summary>
        /// Gets a value indicating whether the sprite is facing the right.
        /// </summary>
        public override bool IsFacingRight { get { return !HorizontalFlipped; } }

        /// <summary>
        /// Gets or sets the object position.
        /// </summary>
        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                // The body receives the position as read back after the base setter has stored it.
                base.Position = value;      // also computes the anchor point
                if (BodyComponent != null)
                {
                    BodyComponent.Position = Position;
                }
            }
        }

        /// <summary>
        /// Gets or sets the rigid body child enabled value.
        /// </summary>
        public override bool Active
        {
            get
            {
                return base.Active;
            }
            set
            {
                // The body's Enabled follows Active, and it is set before the base setter runs.
                if (BodyComponent != null)
                    BodyComponent.Enabled = value;
                base.Active = value;
            }
        }

        Rectangle _collisionBox = Rectangle.Empty;

        /// <summary>
        /// Gets or sets the char collision box
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [global::System.ComponentModel.DescriptionAttribute("Collision box")]
        [global::System.ComponentModel.Category("Class")]
        public virtual Rectangle CollisionBox
        {
            get
            {
                return _collisionBox;
            }
            set
            {
                _collisionBox = value;

                // In editor mode a body is created as soon as a box is set. CreateBody does
                // nothing when a body already exists, so a resize only reaches the body through
                // the next line.
                if (ContextManager.Singleton != null && ContextManager.Singleton.EditorMode)
                    CreateBody();

                if (BodyComponent != null)
                    BodyComponent.CollisionRect = value;
            }
        }

        int _collisionCameraBoundsOffsetHorizontal = 0;
        /// <summary>
        /// Gets or sets the character collision box horizontal offset for camera collision
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [global::System.ComponentModel.DescriptionAttribute("Collision box offset for camera collision")]
        [global::System.ComponentModel.Category("Class")]
        public int CollisionCameraBoundsOffsetHorizontal
        {
            get
            {
                return _collisionCameraBoundsOffsetHorizontal;
            }
            set
            {
                _collisionCameraBoundsOffsetHorizontal = value;
                // Offsets set before the body exists are copied into it by CreateBody.
                if (BodyComponent != null) BodyComponent.CameraBoundsOffsetHorizontal = value;
            }
        }

        int _collisionCameraBoundsOffsetVertical = 0;
        /// <summary>
        /// Gets or sets the character collision box vertical offset for camera collision
        /// </summary>
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.Class)]
        [global::System.ComponentModel.DescriptionAttribute("Collision box offset for camera collision")]
        [global::System.ComponentModel.Category("Class")]
        public int CollisionCameraBoundsOffsetVertical
        {
            get
            {
                return _collisionCameraBoundsOffsetVertical;
            }
            set
            {
                _collisionCameraBoundsOffsetVertical = value;
                if (BodyComponent != null) BodyComponent.CameraBoundsOffsetVertical = value;
            }
        }

        /// <summary>
        /// Gets or sets the character name.
        /// </summary>
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Gets or sets the rigidbody component.
        /// </summary>
        public RigidBody BodyComponent { get; set; }

        /// <summary>
        /// Gets a boolean indicating whether the char is fully on screen or not.
        /// </summary>
        public bool IsFullyOnScreen { get => IsVisibleOnScreen && IsPositionFullyOnScreen(Position); }

        /// <summary>
        /// Gets a value indicating whether this object is entirely inside a pit.
        /// </summary>
        public override bool IsInsidePit { get => BodyComponent?.IsInsidePit ?? false; }

        /// <summary>
        /// Gets a value indicating whether the object is moving toward the ground.
        /// </summary>
        public virtual bool GoingTowardsTheFloor { get => this.Scene == null || BodyComponent == null || !BodyComponent.Displacement.Enabled || ((this.Scene.Is3D) ? BodyComponent.Displacement.Speed.Z <= 0.0 : -BodyComponent.Displacement.Speed.Y <= 0.0); }

        /// <summary>
        /// Zero means grounded this tick. UpdateGroundDetection adds deltaTime to it while the
        /// object is not on the floor.
        /// </summary>
        protected float _timeOffGround = 0f; // time in seconds since the object is not on the ground/floor

        /// <summary>
        /// Gets a value indicating whether the object is currently on the ground (or in the air).
        /// </summary>
        public virtual bool IsOnGround { get => (_timeOffGround <= 0f && GoingTowardsTheFloor); }

        /// <summary>
        /// Gets the time in seconds since the object is not on the ground.
        /// </summary>
        public virtual float TimeOffGround { get => _timeOffGround; }

        /// <summary>
        /// Gets a value indicating whether the FSM should be replicated during network sync.
        /// </summary>
        protected virtual bool ReplicateFSM { get => true; }

        /// <summary>
        /// Gets a value indicating whether rigid body properties should be replicated during network sync.
        /// </summary>
        protected virtual bool ReplicateRigidBody { get => true; }

        /// <summary>
        /// True if the object should be synchronized.
        /// </summary>
        public override bool ShouldUpdateNetwork { get { return CanReplicate && _fsm.HasChanged || base.ShouldUpdateNetwork; } }

        /// <summary>
        /// Called when the game object is created, is responsible for initializing the object's state.
        /// </summary>
        public override void Init()
        {
            // CreateBody does nothing when a body exists or the box is empty, so a second Init
            // keeps the current body.
            CreateBody();

            // The FSM's current state is cleared without running its Destructor. States are added
            // only while Initialized is false, which keeps their indices stable.
            _fsm.Init();

            if (!Initialized)
                AddStates();

            base.Init();
        }

        /// <summary>
        /// This method is called to add the object's state.
        /// </summary>
        protected virtual void AddStates()
        {
        }

        /// <summary>
        /// Update the gameobject2d animation play/pause state.
        /// </summary>
        public override void PreTick()
        {
            base.PreTick();
            // The FSM's changed flag is cleared after the base pre-tick, at the start of every
            // tick.
            _fsm.PreTick();
        }

        ///  <summary>
        ///  This method is called once every frame, to update the character data.
        ///  </summary>
        /// <param name="deltaTime"></param>
        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);
            // The state logic runs after the base tick has updated the object.
            _fsm.Tick(deltaTime);


            // A despawning body ignores the Enabled value that comes from replication.
            if (BodyComponent != null)
                BodyComponent.IgnoreReplicatedEnabled = IsDespawning;
        }

        /// <summary>
        /// Serializes this gameobject2d in a packet.
        /// </summary>
        /// <param name="packetWriter"></param>
        /// <param name="forGameSync"></param>
        public override void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            // The write order must match ReadPacket exactly: FSM flag and state, body flag and
            // body, time off ground, then base. ReplicateFSM must agree on both ends, because no
            // flag is written when it is false.
            if (ReplicateFSM)
            {
                // A full game sync always sends the state. Otherwise the state is sent only when
                // it changed this tick, and clearing CanChangeBetweenTicks keeps it from being
                // reported as changed again later.
                bool writeFsm = (forGameSync || _fsm.HasChanged);
                packetWriter.Write(writeFsm);
                if (writeFsm)
                {
                    packetWriter.Write(_fsm.CurrentState);
                    _fsm.CanChangeBetweenTicks = false;
                }
            }

            // A full game sync sends the body even when ReplicateRigidBody is false.
            bool writeBody = ((ReplicateRigidBody || forGameSync) && BodyComponent != null);
            packetWriter.Write(writeBody);
            if (writeBody)
            {
                BodyComponent.WritePacket(packetWriter, forGameSync);
            }

            packetWriter.Write(_timeOffGround);

            base.WritePacket(packetWriter, forGameSync);
        }

        /// <summary>
        /// Notifies the object that the synchronization process with the game server is complete.
        /// </summary>
        /// <remarks>This method is typically called after all necessary data has been transmitted or
        ///  received during a game sync operation, allowing the object to perform any required post-synchronization
        ///  actions.</remarks>
        public override void DoneGameSync()
        {
            base.DoneGameSync();
            if (BodyComponent != null) BodyComponent.DoneGameSync();
        }

        /// <summary>
        /// Reads a packet from a binary reader into this object2d
        /// </summary>
        /// <param name="packetReader"></param>
        /// <param name="forGameSync"></param>
        /// <returns></returns>
        public override bool ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            if (ReplicateFSM)
            {
                bool hasFsm = packetReader.ReadBoolean();
                if (hasFsm)
                {
                    byte stateOrig = packetReader.ReadByte();

                    // A full game sync bypasses CanNetworkChangeToState. ChangeState runs the
                    // Destructor and Constructor locally, even for the same state, and it marks
                    // HasChanged on this side too.
                    if (forGameSync || CanNetworkChangeToState(stateOrig))
                    {
                        // change state
                        _fsm.ChangeState(stateOrig);
                    }
                }
            }

            var hasBody = packetReader.ReadBoolean();
            if (hasBody)
            {
                if (BodyComponent == null)
                {
                    // Without a body, its data cannot be skipped, so reading stops here and the
                    // rest of the packet is not consumed.
                    Assert.Throw(false, "No body to read replication data");
                    return false;
                }

                BodyComponent.ReadPacket(packetReader, forGameSync);
            }

            _timeOffGround = packetReader.ReadSingle();

            bool ret = base.ReadPacket(packetReader, forGameSync);

            // The body's post-read step runs only after the base fields have been read.
            if (hasBody)
            {
                BodyComponent?.PostReadPacket(forGameSync);
            }

            return ret;
        }

        /// <summary>
        /// Determines whether the object can network change to a new state.
        /// </summary>
        /// <remarks>This method can be overridden in derived classes to validate state transitions,
        /// ensuring that the object adheres to specific rules before changing its state.</remarks>
        /// <param name="newState">The new state to which the object is being changed.</param>
        /// <returns><see langword="true"/> if the object can change to the specified state; otherwise, <see langword="false"/>.</returns>
        public virtual bool CanNetworkChangeToState(byte newState)
        {
            return true;
        }

        /// <summary>
        /// Update the state machine after the logic.
        /// </summary>
        /// <param name="deltaTime"></param>
        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);
            _fsm.PostTick(deltaTime);

            // post tick body position normally (otherwise kind of async positions is kind of a mess)
            if (BodyComponent != null && BodyComponent.Enabled)
            {
                // While the body is enabled it drives the object's position, and this runs after
                // the FSM's PostTick. A disabled body leaves the position alone.
                Position = BodyComponent.Position;
            }
        }

        /// <summary>
        /// This method is called when the object is no longer used and can be destroyed.
        /// </summary>
        public override void Uninit()
        {
            base.Uninit();
            // The FSM's states are dropped without calling the current Destructor. The body is
            // destroyed and cleared, so the next Init builds a new one.
            _fsm.Uninit();

            if (BodyComponent != null)
            {
                // destroy rigid body
                BodyComponent.Destroy();

                // clean body object
                BodyComponent = null;
            }
        }

        /// <summary>
        /// Resets the component members to their initial state.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            _timeOffGround = 0f;

            // Facing is restored from FaceRightOnStart, since facing right means not flipped.
            HorizontalFlipped = !FaceRightOnStart;

            if (BodyComponent != null)
            {
                BodyComponent.Reset();
                // The body is copied the object's position after its own Reset.
                BodyComponent.Enabled = StartActive;
                BodyComponent.FallThru = false;
                BodyComponent.Position = Position;
                BodyComponent.Displacement.Enabled = true;
            }
        }

        /// <summary>
        /// Create the body component.
        /// </summary>
        public virtual void CreateBody()
        {
            // The box is read only once. Changing CollisionBox later only updates CollisionRect
            // and never rebuilds the body.
            if (!CollisionBox.IsEmpty && BodyComponent == null)
            {
                // create body
                BodyComponent = new RigidBody(this, CollisionBox);
                BodyComponent.CameraBoundsOffsetHorizontal = CollisionCameraBoundsOffsetHorizontal;
                BodyComponent.CameraBoundsOffsetVertical = CollisionCameraBoundsOffsetVertical;

                BodyComponent.Position = Position;
                BodyComponent.Reset();
            }
        }

        /// <summary>
        /// Test if this object is fully on screen W.R.T. an arbitrary position.
        /// </summary>
        /// <returns></returns>
        public bool IsPositionFullyOnScreen(Vector3 position)
        {
            // Without a Scene or a body this returns false. Only X is tested. Example: camera X 100,
            // width 320, rect X -8, width 16, position X 200 gives 192 > 100 and 208 < 420, so
            // true.
            return (Scene != null) && (BodyComponent != null)
                && (position.X + BodyComponent.CollisionRect.X > Scene.CurrentCamera.Position.X)
                && (position.X + BodyComponent.CollisionRect.X + BodyComponent.CollisionRect.Width < Scene.CurrentCamera.Position.X + Scene.CurrentCamera.Size.X);
        }

        /// <summary>
        /// Render character.
        /// </summary>
        public override void Render()
        {
            base.Render();
            _fsm.Render();
        }

        /// <summary>
        /// Gets the world position of the anchor point with the specified key.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override Vector2 GetAnchorPoint(int index)
        {
            // anchors/weapon positions are easier to work with in screen coordinates
            Vector2 ptAnchor = Animator.GetAnchorPoint(index, true);
            // A zero anchor is treated as missing and falls back to the centre of the body's
            // rectangle. An anchor that really sits at (0,0) falls back too.
            if (ptAnchor == Vector2.Zero && BodyComponent != null)
            {
                return BodyComponent.GetCollisionAtWorldPos().Center.ToVector2();
            }

            return base.GetAnchorPoint(index);
        }

        /// <summary>
        /// Gets the state name associated to the char.
        /// </summary>
        /// <returns></returns>
        public virtual string GetStateName()
        {
            // Every "State" in the name is removed, so "StateIdle" becomes "Idle".
            string ret = _fsm.CurrentStateName.Replace("State", "");
            return ret;
        }
        /// <summary>
        /// Render debug information.
        /// </summary>
        public override void RenderDebug()
        {
        }

        /// <summary>
        /// Render additional information.
        /// </summary>
        public override void RenderEditor()
        {
            base.RenderEditor();

            if (Selected)
            {
                if (BodyComponent != null)
                {
                    BodyComponent.RenderDebug();
                }
            }
        }

        /// <summary>
        /// Gets the char collision zone
        /// </summary>
        /// <returns></returns>
        public override Rectangle GetCollisionZone()
        {
            if (BodyComponent != null)
            {
                return BodyComponent.GetCollisionAtWorldPos();
            }
            else
                return base.GetCollisionZone();
        }

        /// <summary>
        /// This method is called after the RigidBody has been updated after a collision, allowing objects to handle
        /// further logic when a correction has been applied.
        /// </summary>
        /// <param name="contact"></param>
        public override void PostCollision(RigidBody contact)
        {
            base.PostCollision(contact);
            // This assumes a body exists, and the object snaps to the position the body was
            // corrected to.
            Position = BodyComponent.Position;
        }

        /// <summary>
        /// Update ground detection, to help detect if the object is falling into a pit or not.
        /// </summary>
        /// <param name="deltaTime"></param>
        protected void UpdateGroundDetection(float deltaTime)
        {
            if (BodyComponent != null && BodyComponent.Displacement.Enabled && this.Scene != null)
            {
                // A negative collision on the floor axis means contact with the floor. That axis
                // is Z in 3D scenes and Y otherwise.
                float intoFloor = Scene.Is3D ? BodyComponent.PlayfieldCollision.Z : BodyComponent.PlayfieldCollision.Y;
                // A body that is falling through, or is still moving upward, counts as off the
                // ground even while touching the floor.
                if (intoFloor < 0 && !BodyComponent.FallThru && GoingTowardsTheFloor)
                {
                    // ok we're on the ground
                    _timeOffGround = 0.0f;
                }
                else
                {
                    // we are in falling state for some amount
                    _timeOffGround += deltaTime;
                }
            }
        }

        /// <summary>
        /// Returns true if current object is standing on a floor/wall of specified type.
        /// </summary>
        /// <param name="mask">The tile type.</param>
        /// <returns>True if the object is standing on the specified collidable tile, else false.</returns>
        public bool PlayfieldMaskStandingOn(PlayfieldFlag mask)
        {
            // This requires a body; a null BodyComponent throws here.
            if (!BodyComponent.CollisionRect.IsEmpty)
            {
                // test left border
                Rectangle collRect = Rectangle.Empty;
                collRect.Width = BodyComponent.CollisionRect.Width - 2;    // don't test on exactly the first pixel on the border of the rigidbody
                collRect.X = (int)Position.X + BodyComponent.CollisionRect.X;
                collRect.Y = (int)Position.Y + BodyComponent.CollisionRect.Bottom;
                collRect.Height = 1;

                // test the first pixel below the char left border
                return Scene2d.Active.Playfield.CollisionLayer.HasCollidableTileOfType(mask, collRect);
            }

            return false;
        }


        /// <summary>
        /// Teleports the entity to a specified position.
        /// </summary>
        /// <remarks>This method updates the entity's position and invalidates its spatial and collision state.
        /// If the entity has a body, it also invalidates the body's state. Use this method when you need to move an entity
        /// instantaneously rather than over time.</remarks>
        /// <param name="position">The new position to which the entity should be teleported. Represents the target coordinates in
        /// three-dimensional space.</param>
        public virtual void TeleportTo(Vector3 position)
        {
            Position = position;
            Scene2d.Active.CollisionManager.InvalidateGameObject(this);
            if (BodyComponent != null)
            {
                Scene2d.Active.CollisionManager.InvalidateRigidBody(BodyComponent);
            }
        }

        /// <summary>
        /// Apply motion during auto scroll
        /// </summary>
        /// <param name="speed"></param>
        public virtual void ApplyAutoScrollMotion(Vector3 speed)
        {
            // This requires a body.
            BodyComponent.ApplyAutoScrollMotion(speed);
        }

        /// <summary>
        /// Logs dump for debugging purpose.
        /// </summary>
        public override void LogDump()
        {
            base.LogDump();
            BodyComponent?.LogDump();
        }
    }
}
