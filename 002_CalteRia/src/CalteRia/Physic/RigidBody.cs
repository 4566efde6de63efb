/*
 * Keeps a game object's collision body: its position lives in a Vector3Displacement, and each
 * frame the body is moved, swept against a tile collision layer, clamped to the camera and used to
 * carry other bodies linked to it. Tick stores the start point in IntermediatePosition and clears
 * last frame's collision results, then moves the displacement. Next, DoPlayfieldCollision for
 * side-view scenes or DoPlayfieldCollision3D for heightmapped scenes reads the move as
 * Displacement.Position minus IntermediatePosition, pushes the body out of tiles and records the
 * push in PlayfieldCollision and PlayfieldCollisionType. TickLinks then moves linked children by
 * the parent's PreviousDisplacement, and PostTick refreshes FloorHeight in 3D scenes. WritePacket
 * and ReadPacket replicate enabled state, displacement and links, while PostReadPacket and
 * GetPredictedAndBlendedPosition let a simulated player proxy glide from its local position toward
 * the received one.
 */
namespace CalteRia.Physic
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Runtime.CompilerServices;

    using Microsoft.Xna.Framework;

    using global::CalteRia.Data;
    using global::CalteRia.GameObject;
    using global::CalteRia.Graphics;
    using global::CalteRia.Graphics.Playfield;
    using global::CalteRia.Scene;
    using global::CalteRia.Types;
    using Paris.System.Utilities;
    using Paris;

    /// <summary>
    /// Collision body owned by a GameObject2d, positioned by Displacement and shaped by
    /// CollisionRect, which is an offset from that position rather than a world rectangle. Per-tick
    /// results (PlayfieldCollision, PlayfieldCollisionType, PushedAgainst, IsInsidePit) are cleared
    /// at the start of Tick and filled by the collision passes, so they describe only the current
    /// frame. Several fields are reset in two places, the constructor and Reset, so a new default
    /// usually has to be added to both.
    /// </summary>
    public class RigidBody
    {
        /// <summary>
        /// Values 0, 1 and 2 match the component indices used by GetItem and WithItem on Vector3,
        /// so DoPlayfieldCollision3D can walk the axes X, Y, Z in that order by incrementing the
        /// enum; Count only marks the end of that walk.
        /// </summary>
        private enum AxisOrder
        {
            X,
            Y,
            Z,
            Count
        }

        /// <summary>
        /// Pixels by which DoPlayfieldCollision stretches the bounds of tiles in the first or last
        /// column or row when ExtendTileBoundaryX or ExtendTileBoundaryY is set, so a body that has
        /// moved up to 512 pixels past the map edge still overlaps those edge tiles and is pushed
        /// back.
        /// </summary>
        private const int EXTENDED_TILE_BOUND = 512;

        /// <summary>
        /// Backing value for Enabled; written only at the end of the Enabled setter, after the
        /// collision manager has been told and links have been dropped.
        /// </summary>
        private bool _enabled = true;

        /// <summary>
        /// Backing field kept separate because the collision passes change single components such
        /// as _playfieldCollision.Y; a component of a struct returned by a property cannot be
        /// assigned in C#, so they write the field directly.
        /// </summary>
        private Vector3 _playfieldCollision;

        private Vector3 _cameraCollision;

        /// <summary>
        /// Bitwise OR of the tile masks that produced a push this frame, plus PHYSICALS when a
        /// level boundary pushed the body; cleared in Tick and Reset.
        /// </summary>
        private PlayfieldFlag _playfieldCollisionType;

        /// <summary>
        /// Dirty flag for the cached Quadrant. Set when X or Y of the position changes through the
        /// setter, after a displacement tick that reports movement, and by Reset; cleared only when
        /// Quadrant recomputes.
        /// </summary>
        private bool _invalidQuadrant;

        private Point _quadrant;

        /// <summary>
        /// True between ReadPacket and the moment PostReadPacket finds local and received positions
        /// close enough; while true, Tick takes the predicted-and-blended path instead of
        /// Displacement.Tick.
        /// </summary>
        private bool _hasReceivedPacket = false;

        /// <summary>
        /// Where this body was locally when the last packet started being read, taken before
        /// Displacement.ReadPacket runs. Null means no snapshot, in which case the local prediction
        /// starts from the current Position.
        /// </summary>
        private Vector3? _localPositionAtLastPacketReceived = null;

        /// <summary>
        /// Position right after the last packet was applied, stored by PostReadPacket; being null
        /// is how PostReadPacket recognises the first update after a sync or after
        /// ResetNetworkPredictAndBlendDisplacement.
        /// </summary>
        private Vector3? _remotePositionAtLastPacketReceived = null;

        /// <summary>
        /// Time accumulated from deltaTime since the last ReadPacket; drives both the extrapolation
        /// distance and the blend progress in GetPredictedAndBlendedPosition.
        /// </summary>
        private float _timeSinceLastPacketReceived;

        /// <summary>
        /// Height of the floor under the body in 3D scenes, computed in PostTick as the lower of
        /// the sampled floor height and the body's own Z; it stays 0 in non-3D scenes.
        /// DoCameraCollision uses it to place the body's rectangle on screen.
        /// </summary>
        public float FloorHeight
        {
            get;
            private set;
        } = 0;

        /// <summary>
        /// When false, fall-through tiles in DoPlayfieldCollision also block the body while it
        /// moves upward or starts below their top; when true, such tiles only stop a body that
        /// lands on them from above.
        /// </summary>
        public bool CanGoUpThroughFallThrough
        {
            get;
            set;
        } = true;

        /// <summary>
        /// Makes CanCollideWithTileOnAxis reject every X and Y wall in DoPlayfieldCollision3D while
        /// still letting the Z axis collide, so the body keeps landing on floors but walks through
        /// height steps.
        /// </summary>
        public bool IgnoreWalls
        {
            get;
            set;
        } = false;

        /// <summary>
        /// Sets up a body that collides with everything (CollisionMask ALL) but is itself of no
        /// collision type (NONE), clamps to level boundaries on both axes and to both camera edges,
        /// and extends edge tiles only vertically.
        /// </summary>
        public RigidBody(GameObject2d owner, Rectangle collisionRect)
        {
            this.LinkWithCollidedObjects = false;
            this.LinkParent = null;
            this.LinkDisplacement = Vector3.Zero;
            this.PushedAgainst = null;
            // The displacement is created with the owner and holds the actual position; every
            // Position read and write below goes through it.
            this.Displacement = new Vector3Displacement(owner);
            this.PreviousPosition = Vector3.Zero;
            this.PlayfieldCollision = Vector3.Zero;
            this.CollisionMask = CollisionFlag.ALL;
            this.CollisionType = CollisionFlag.NONE;
            this.FallThru = false;
            this.PlayfieldType = PlayfieldFlag.NONE;
            this.CollideWithTiles = PlayfieldFlag.ALL;
            this.Owner = owner;
            this.CollisionRect = collisionRect;
            this.LinkedChildren = new List<RigidBody>();
            this.CollideWithBoundaryX = true;
            this.CollideWithBoundaryY = true;
            this.CollideWithCameraBoundaryTop = true;
            this.CollideWithCameraBoundaryBottom = true;
            this.ExtendTileBoundaryX = false;
            this.ExtendTileBoundaryY = true;
        }

        /// <summary>
        /// Position stored in Displacement. The setter compares X and Y with a float.Epsilon
        /// tolerance and keeps any pending dirty flag, so the Quadrant cache is invalidated only
        /// for horizontal or vertical moves; Z-only changes leave it valid because Quadrant ignores
        /// Z.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return this.Displacement.Position;
            }

            set
            {
                this._invalidQuadrant = this._invalidQuadrant || Math.Abs(
                        this.Displacement.Position.X - value.X) > float.Epsilon || Math.Abs(
                        this.Displacement.Position.Y - value.Y) > float.Epsilon;
                this.Displacement.Position = value;
            }
        }

        /// <summary>
        /// Position at the start of the current frame, taken in Tick when IsMovedByTick is set and
        /// in PostTick otherwise; PreviousDisplacement is measured from it.
        /// </summary>
        public Vector3 PreviousPosition
        {
            get;
            private set;
        }

        /// <summary>
        /// Starting point of the collision sweep. Tick sets it to the pre-move position, the
        /// collision passes sweep from it to Displacement.Position and then set it equal to the
        /// resolved Position, so a second collision call in the same frame sees no movement.
        /// </summary>
        public Vector3 IntermediatePosition
        {
            get;
            set;
        }

        /// <summary>
        /// True when any axis of PlayfieldCollision is non-zero; RenderDebug colours the box red
        /// from this.
        /// </summary>
        public bool CollidingWithPlayfield
        {
            get
            {
                return this.PlayfieldCollision != Vector3.Zero;
            }
        }

        public GameObject2d Owner
        {
            get;
            private set;
        }

        public Vector3Displacement Displacement
        {
            get;
            private set;
        }

        /// <summary>
        /// Push applied by the last collision pass on each axis, in pixels; the sign gives the
        /// direction the body was pushed. Level-boundary pushes overwrite a tile push on the same
        /// axis.
        /// </summary>
        public Vector3 PlayfieldCollision
        {
            get
            {
                return this._playfieldCollision;
            }

            set
            {
                this._playfieldCollision = value;
            }
        }

        /// <summary>
        /// Offset DoCameraCollision applied to keep the body inside the camera rectangle this
        /// frame, zero on an axis that needed no correction.
        /// </summary>
        public Vector3 CameraCollision
        {
            get
            {
                return this._cameraCollision;
            }

            set
            {
                this._cameraCollision = value;
            }
        }

        /// <summary>
        /// Inset, in pixels, applied to each side of the camera rectangle in DoCameraCollision;
        /// positive values keep the body further from the screen edges.
        /// </summary>
        public int CameraBoundsOffsetHorizontal { get; set; }

        public int CameraBoundsOffsetVertical { get; set; }

        public CollisionFlag CollisionType { get; set; }

        public CollisionFlag CollisionMask { get; set; }

        /// <summary>
        /// Any assignment, even of the current value, first invalidates this body and its owner in
        /// the active scene's collision manager. Disabling also clears the playfield collision and
        /// detaches all linked children before the flag changes.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this._enabled;
            }

            set
            {
                // Bodies may be toggled when no scene is active, so the collision manager is only
                // notified when one exists.
                if (Scene2d.Active != null)
                {
                    Scene2d.Active.CollisionManager.InvalidateRigidBody(this);
                    Scene2d.Active.CollisionManager.InvalidateGameObject(this.Owner);
                }

                if (!value)
                {
                    this.PlayfieldCollision = Vector3.Zero;
                    this.CleanupLinkedChildren();
                }

                this._enabled = value;
            }
        }

        /// <summary>
        /// Request to drop through fall-through tiles; read by DoPlayfieldCollision and TickLinks
        /// and cleared by TickFallThru and Reset.
        /// </summary>
        public bool FallThru { get; set; }

        /// <summary>
        /// Latched by DoPlayfieldCollision once the body is falling through, which keeps further
        /// fall-through tiles ignored until TickFallThru or Reset clears it.
        /// </summary>
        public bool FellThru { get; set; }

        /// <summary>
        /// Collision box relative to Position; GetCollisionAtWorldPos adds the truncated position
        /// to get world pixels.
        /// </summary>
        public Rectangle CollisionRect { get; set; }

        /// <summary>
        /// Tile mask this body reacts to. Besides filtering tiles in DoPlayfieldCollision, the
        /// PHYSICALS bit must be present for the level-boundary clamps in both collision passes to
        /// run.
        /// </summary>
        public PlayfieldFlag CollideWithTiles { get; set; }

        /// <summary>
        /// Flags describing this body when it serves as ground for other bodies; the FALLTHRU bit
        /// decides in TickLinks whether a child asking to fall through is let go, and RayCast
        /// compares these flags with the ray's tile mask.
        /// </summary>
        public PlayfieldFlag PlayfieldType { get; set; }

        /// <summary>
        /// With CollideWithBoundaryY, enables clamping the body inside the level width (and height)
        /// after tile collision; ApplyAutoScrollMotion turns both off.
        /// </summary>
        public bool CollideWithBoundaryX
        {
            get;
            set;
        }

        public bool CollideWithBoundaryY
        {
            get;
            set;
        }

        /// <summary>
        /// When false, DoCameraCollision lets the body pass below the bottom of the camera
        /// rectangle.
        /// </summary>
        public bool CollideWithCameraBoundaryBottom
        {
            get;
            set;
        }

        /// <summary>
        /// When false, DoCameraCollision lets the body pass above the top of the camera rectangle.
        /// </summary>
        public bool CollideWithCameraBoundaryTop
        {
            get;
            set;
        }

        /// <summary>
        /// With ExtendTileBoundaryY, selects which edge tiles get their bounds stretched by
        /// EXTENDED_TILE_BOUND in DoPlayfieldCollision.
        /// </summary>
        public bool ExtendTileBoundaryX
        {
            get;
            set;
        }

        public bool ExtendTileBoundaryY
        {
            get;
            set;
        }

        /// <summary>
        /// Coarse cell of the collision box centre, recomputed only when the dirty flag is set. The
        /// centre is truncated to an int and shifted right by 8, giving cells 256 pixels wide; for
        /// example, Position.X 600 with a rect at X -8 and width 16 gives 600 - 8 + 8 = 600, and
        /// 600 &gt;&gt; 8 = 2. The arithmetic shift rounds negative values down, so -10 lands in
        /// cell -1.
        /// </summary>
        public Point Quadrant
        {
            get
            {
                if (this._invalidQuadrant)
                {
                    this._invalidQuadrant = false;
                    this._quadrant.X = (int)(this.Position.X + this.CollisionRect.X + this.CollisionRect.Width / 2) >> 8;
                    this._quadrant.Y = (int)(this.Position.Y + this.CollisionRect.Y + this.CollisionRect.Height / 2) >> 8;
                }

                return this._quadrant;
            }
        }

        /// <summary>
        /// The comparison binds tighter than ==, so the first test is true when the push and
        /// MaxSpeed.X point in opposite directions: a push of -2 with MaxSpeed.X 3 gives (false) ==
        /// (false). Otherwise it still counts as a collision when the current X speed differs from
        /// the X distance moved since PreviousPosition. A zero push on X always gives false.
        /// </summary>
        public bool HasCollidedWithPlayfieldOnX
        {
            get
            {
                return this.PlayfieldCollision.X != 0 && (this.PlayfieldCollision.X > 0 == this.Displacement.MaxSpeed.X < 0 ||
                        this.Displacement.Speed.X != this.PreviousDisplacement.X);
            }
        }

        /// <summary>
        /// Same test as the X version, applied to the Y components of the push, MaxSpeed, Speed and
        /// PreviousDisplacement.
        /// </summary>
        public bool HasCollidedWithPlayfieldOnY
        {
            get
            {
                return this.PlayfieldCollision.Y != 0 && (this.PlayfieldCollision.Y > 0 == this.Displacement.MaxSpeed.Y < 0 ||
                        this.Displacement.Speed.Y != this.PreviousDisplacement.Y);
            }
        }

        /// <summary>
        /// Same test as the X version, applied to the Z components.
        /// </summary>
        public bool HasCollidedWithPlayfieldOnZ
        {
            get
            {
                return this.PlayfieldCollision.Z != 0 && (this.PlayfieldCollision.Z > 0 == this.Displacement.MaxSpeed.Z < 0 ||
                        this.Displacement.Speed.Z != this.PreviousDisplacement.Z);
            }
        }

        /// <summary>
        /// Distance moved since PreviousPosition; TickLinks adds it to each carried child, so
        /// children move by exactly what the parent moved this frame.
        /// </summary>
        public Vector3 PreviousDisplacement => this.Position - this.PreviousPosition;

        public PlayfieldFlag PlayfieldCollisionType => this._playfieldCollisionType;

        /// <summary>
        /// Bodies riding on this one. Each entry is expected to have LinkParent pointing back here;
        /// CleanupLinkedChildren, TickLinks and ReadPacket keep both sides in step.
        /// </summary>
        public List<RigidBody> LinkedChildren
        {
            get;
            set;
        }

        public bool LinkWithCollidedObjects { get; set; }

        public RigidBody LinkParent { get; set; }

        /// <summary>
        /// Keeps a non-network child attached in TickLinks even after its position leaves the
        /// parent's inflated box.
        /// </summary>
        public bool LinkIsPermanent { get; set; }

        public bool LinkIgnore { get; set; }

        /// <summary>
        /// Set in TickLinks when the parent is a fall-through platform and the child wants to fall;
        /// the child then stops being carried but stays in the list until pruned.
        /// </summary>
        public bool FallthroughLink { get; set; }

        /// <summary>
        /// What the parent moved the child by in the last TickLinks, zero when detached or falling
        /// through.
        /// </summary>
        public Vector3 LinkDisplacement { get; set; }

        public RigidBody PushedAgainst { get; set; }

        /// <summary>
        /// Extra speed from tiles or auto-scroll; Tick adds it times deltaTime once and then zeroes
        /// it, so a source has to set it again every frame to keep pushing.
        /// </summary>
        public Vector3 PlayfieldPassiveSpeed { get; set; }

        public bool IsAffectedByPlayfieldPassiveSpeed { get; set; }

        /// <summary>
        /// Chooses where the per-frame snapshots are taken: in Tick when true, in PostTick when
        /// false.
        /// </summary>
        public bool IsMovedByTick { get; set; }

        /// <summary>
        /// Cleared in Tick and set by DoPlayfieldCollision3D when the body's centre is over a pit
        /// tile below its detection height.
        /// </summary>
        public bool IsInsidePit { get; set; }

        public bool DisableRepulseOnX { get; set; }

        public bool DisableRepulseOnY { get; set; }

        /// <summary>
        /// When true, ReadPacket still consumes the enabled flag from the stream but does not apply
        /// it locally.
        /// </summary>
        public bool IgnoreReplicatedEnabled { get; set; }

        public bool NetworkPredictAndBlendDisplacementEnabled { get; set; }

        /// <summary>
        /// Prediction and blending apply only to a player that is a simulated proxy on this machine
        /// and has the toggle on; all other bodies move by Displacement.Tick.
        /// </summary>
        public bool NetworkPredictAndBlendDisplacement => this.Owner is IPlayer && this.Owner.Role == NetworkRole.SimulatedProxy && this.NetworkPredictAndBlendDisplacementEnabled;

        /// <summary>
        /// Returns the body to its default state for reuse. Both snapshots are set to the current
        /// position so PreviousDisplacement reads zero, links are undone through
        /// CleanupLinkedChildren before LinkParent is cleared, and network snapshots and the packet
        /// flag are dropped so prediction waits for a fresh packet.
        /// </summary>
        public void Reset()
        {
            this._invalidQuadrant = true;
            this.PreviousPosition = this.Position;
            this._localPositionAtLastPacketReceived = null;
            this._remotePositionAtLastPacketReceived = null;
            this.IntermediatePosition = this.Position;
            this.FallThru = false;
            this.FellThru = false;
            this.PlayfieldCollision = Vector3.Zero;
            this._playfieldCollisionType = PlayfieldFlag.NONE;
            this.CleanupLinkedChildren();
            this.LinkWithCollidedObjects = false;
            this.LinkParent = null;
            this.LinkIsPermanent = false;
            this.LinkIgnore = false;
            this.FallthroughLink = false;
            this.Displacement.ResetSpeed();
            this.LinkDisplacement = Vector3.Zero;
            this.CollideWithBoundaryX = true;
            this.CollideWithBoundaryY = true;
            this.CollideWithCameraBoundaryTop = true;
            this.CollideWithCameraBoundaryBottom = true;
            this.ExtendTileBoundaryX = false;
            this.ExtendTileBoundaryY = true;
            this.PushedAgainst = null;
            this.IsAffectedByPlayfieldPassiveSpeed = true;
            this.IsMovedByTick = true;
            this.IsInsidePit = false;
            this.DisableRepulseOnX = false;
            this.DisableRepulseOnY = false;
            this.NetworkPredictAndBlendDisplacementEnabled = true;
            this.IgnoreWalls = false;
            this._timeSinceLastPacketReceived = 0.0f;
            this._hasReceivedPacket = false;
        }

        /// <summary>
        /// Does nothing while disabled. Snapshots are taken before moving so PreviousPosition and
        /// IntermediatePosition hold the start of the frame, and collision results are cleared
        /// first so the collision passes that follow start from zero.
        /// </summary>
        public virtual void Tick(float deltaTime)
        {
            if (this.Enabled)
            {
                if (this.IsMovedByTick)
                {
                    this.PreviousPosition = this.Displacement.Position;
                    this.IntermediatePosition = this.Displacement.Position;
                }

                this._playfieldCollisionType = PlayfieldFlag.NONE;
                this.PlayfieldCollision = Vector3.Zero;
                this.PushedAgainst = null;
                this.IsInsidePit = false;

                // A proxy that has received a packet gets its position from the prediction instead
                // of integrating speed; until the first packet, or once PostReadPacket clears the
                // flag, it moves like any other body.
                if (NetworkPredictAndBlendDisplacement && this.Displacement.Enabled && this._hasReceivedPacket)
                {
                    // Writing Displacement.Position directly skips the Position setter's change
                    // check, so the quadrant is marked dirty by hand.
                    this.Displacement.Position = GetPredictedAndBlendedPosition(deltaTime);
                    this._invalidQuadrant = true;
                }
                else
                {
                    // Displacement.Tick reports whether the position changed; only then is the
                    // quadrant cache marked stale.
                    if (this.Displacement.Tick(deltaTime))
                    {
                        this._invalidQuadrant = true;
                    }
                }

                // Passive speed is applied after the regular move and consumed at once; it also
                // writes Displacement.Position directly, hence the manual dirty flag.
                if (this.IsAffectedByPlayfieldPassiveSpeed && this.PlayfieldPassiveSpeed != Vector3.Zero)
                {
                    this.Displacement.Position += this.PlayfieldPassiveSpeed * deltaTime;
                    this._invalidQuadrant = true;
                    this.PlayfieldPassiveSpeed = Vector3.Zero;
                }
            }
        }

        /// <summary>
        /// Extrapolates two paths from the last packet, one from the local snapshot with a speed
        /// blended from local to remote, one from the remote snapshot with the remote speed, both
        /// as v·t + ½·a·t, and mixes them by progress p = min(t / UpdateNetworkFrequency, 1). For t
        /// = 0.05 and UpdateNetworkFrequency 0.1, p = 0.5; with zero acceleration, local X 10 at
        /// speed 100 and remote X 20 at speed 200, the blended speed is 150, the paths reach 17.5
        /// and 30, and the result is 23.75.
        /// </summary>
        Vector3 GetPredictedAndBlendedPosition(float deltaTime)
        {
            _timeSinceLastPacketReceived += deltaTime;
            // Requires Displacement.Factor to be exactly 1, since none of the formulas below scale
            // by it.
            Assert.Throw(this.Displacement.Factor == 1.0f, "Unsupported value for Factor when networking.");
            float actorPredictAndBlendingProgress = MathF.Min(_timeSinceLastPacketReceived / this.Owner.UpdateNetworkFrequency, 1.0f);
            // Speed and max speed are mixed by the same progress, so right after a packet the
            // local values dominate and once p reaches 1 the remote ones are used as is.
            Vector3 blendedspeed = this.Displacement.LocalSpeedAtLastPacketReceived + (this.Displacement.RemoteSpeedAtLastPacketReceived - this.Displacement.LocalSpeedAtLastPacketReceived) * actorPredictAndBlendingProgress;
            Vector3 blendedmaxSpeed = this.Displacement.LocalMaxSpeedAtLastPacketReceived + (this.Displacement.RemoteMaxSpeedAtLastPacketReceived - this.Displacement.LocalMaxSpeedAtLastPacketReceived) * actorPredictAndBlendingProgress;
            // Caps each axis of the blended speed at the blended max speed, but only in the
            // direction of the remote acceleration; an axis with zero acceleration is left alone.
            if ((this.Displacement.RemoteAccelerationAtLastPacketReceived.X > 0 && blendedspeed.X > blendedmaxSpeed.X) || (this.Displacement.RemoteAccelerationAtLastPacketReceived.X < 0 && blendedspeed.X < blendedmaxSpeed.X)) blendedspeed = blendedspeed.WithX(blendedmaxSpeed.X);
            if ((this.Displacement.RemoteAccelerationAtLastPacketReceived.Y > 0 && blendedspeed.Y > blendedmaxSpeed.Y) || (this.Displacement.RemoteAccelerationAtLastPacketReceived.Y < 0 && blendedspeed.Y < blendedmaxSpeed.Y)) blendedspeed = blendedspeed.WithY(blendedmaxSpeed.Y);
            if ((this.Displacement.RemoteAccelerationAtLastPacketReceived.Z > 0 && blendedspeed.Z > blendedmaxSpeed.Z) || (this.Displacement.RemoteAccelerationAtLastPacketReceived.Z < 0 && blendedspeed.Z < blendedmaxSpeed.Z)) blendedspeed = blendedspeed.WithZ(blendedmaxSpeed.Z);
            // Acceleration times elapsed time; with the ½ factor and another t below it becomes
            // the ½·a·t² term. An axis whose speed sits exactly at its cap gets no acceleration
            // term, otherwise the term is capped at the max speed in the acceleration's direction.
            Vector3 predictedDisplacement = this.Displacement.RemoteAccelerationAtLastPacketReceived * _timeSinceLastPacketReceived;
            {
                if (blendedspeed.X == blendedmaxSpeed.X) predictedDisplacement = predictedDisplacement.WithX(0.0f);
                else if ((this.Displacement.RemoteAccelerationAtLastPacketReceived.X > 0 && predictedDisplacement.X > blendedmaxSpeed.X) || (this.Displacement.RemoteAccelerationAtLastPacketReceived.X < 0 && predictedDisplacement.X < blendedmaxSpeed.X)) predictedDisplacement = predictedDisplacement.WithX(blendedmaxSpeed.X);
            }
            {
                if (blendedspeed.Y == blendedmaxSpeed.Y) predictedDisplacement = predictedDisplacement.WithY(0.0f);
                else if ((this.Displacement.RemoteAccelerationAtLastPacketReceived.Y > 0 && predictedDisplacement.Y > blendedmaxSpeed.Y) || (this.Displacement.RemoteAccelerationAtLastPacketReceived.Y < 0 && predictedDisplacement.Y < blendedmaxSpeed.Y)) predictedDisplacement = predictedDisplacement.WithY(blendedmaxSpeed.Y);
            }
            {
                if (blendedspeed.Z == blendedmaxSpeed.Z) predictedDisplacement = predictedDisplacement.WithZ(0.0f);
                else if ((this.Displacement.RemoteAccelerationAtLastPacketReceived.Z > 0 && predictedDisplacement.Z > blendedmaxSpeed.Z) || (this.Displacement.RemoteAccelerationAtLastPacketReceived.Z < 0 && predictedDisplacement.Z < blendedmaxSpeed.Z)) predictedDisplacement = predictedDisplacement.WithZ(blendedmaxSpeed.Z);
            }
            // Without a snapshot the path starts and stays at the current Position, so the blend
            // then only moves toward the remote path.
            Vector3 newLocalPosition = this.Position;
            if (_localPositionAtLastPacketReceived.HasValue)
                newLocalPosition = _localPositionAtLastPacketReceived.Value + blendedspeed * _timeSinceLastPacketReceived + 0.5f * predictedDisplacement * _timeSinceLastPacketReceived;

            Vector3 newRemotePosition = this.Position;
            if (_remotePositionAtLastPacketReceived.HasValue)
                newRemotePosition = _remotePositionAtLastPacketReceived.Value + this.Displacement.RemoteSpeedAtLastPacketReceived * _timeSinceLastPacketReceived + 0.5f * predictedDisplacement * _timeSinceLastPacketReceived;

            Vector3 newPosition = newLocalPosition + (newRemotePosition - newLocalPosition) * actorPredictAndBlendingProgress;

            // When the result is closer in X and Y than NetworkActorPositionCorrectionThreshold,
            // the current X and Y are kept and only Z is taken, which stops tiny corrections from
            // shaking the body.
            if ((this.Position - newPosition).ToVector2().LengthSquared() < MathF.Pow(EngineSettings.Singleton.NetworkActorPositionCorrectionThreshold, 2)) return this.Position.WithZ(newPosition.Z);

            return newPosition;
        }

        /// <summary>
        /// Drops both snapshots; the next PostReadPacket then counts as the first update after a
        /// sync and snaps the owner to the received position.
        /// </summary>
        public void ResetNetworkPredictAndBlendDisplacement()
        {
            _localPositionAtLastPacketReceived = null;
            _remotePositionAtLastPacketReceived = null;
        }

        /// <summary>
        /// Detaches every child (parent link, fall-through state and carried offset) and empties
        /// the list; this body's own LinkParent is left untouched.
        /// </summary>
        public void CleanupLinkedChildren()
        {
            foreach (RigidBody child in this.LinkedChildren)
            {
                child.LinkParent = null;
                child.FallthroughLink = false;
                child.LinkDisplacement = Vector3.Zero;
            }

            this.LinkedChildren.Clear();
        }

        /// <summary>
        /// Carries children by the parent's movement, then prunes the list. A fall-through parent
        /// lets go of a child that asked to fall through, and that child is not moved. Nothing
        /// happens while disabled.
        /// </summary>
        public virtual void TickLinks(float deltaTime)
        {
            if (this.Enabled)
            {
                foreach (RigidBody body in this.LinkedChildren)
                {
                    if ((this.PlayfieldType & PlayfieldFlag.FALLTHRU) != 0 && body.FallThru)
                    {
                        body.FallthroughLink = true;
                        body.LinkDisplacement = Vector3.Zero;
                    }

                    if (!body.FallthroughLink)
                    {
                        // Going through the child's Position setter also marks the child's
                        // quadrant dirty.
                        body.Position += this.PreviousDisplacement;
                        body.LinkDisplacement = this.PreviousDisplacement;
                    }
                }

                // A child stays attached while its position (its origin, not its box) lies within
                // the parent's world box grown by 2 pixels on every side.
                Rectangle rect = this.CollisionRect.OffsetExt(this.Position);
                rect.Inflate(2, 2);

                // Walks backward so removing an entry does not shift the ones still to be visited.
                for (int i = this.LinkedChildren.Count - 1; i >= 0; --i)
                {
                    RigidBody child = this.LinkedChildren[i];

                    bool remove;
                    // Links of network children come from packets, so they are dropped only once
                    // ReadPacket has cleared their LinkParent, never by the position test.
                    if (child.Owner != null && child.Owner.IsNetworkObject)
                        remove = child.LinkParent == null;
                    else
                        remove = !child.LinkIsPermanent && !rect.Contains(child.Position);

                    if (remove)
                    {
                        this.LinkedChildren.Remove(child);
                        child.LinkParent = null;
                        child.FallthroughLink = false;
                        child.LinkDisplacement = Vector3.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the frame snapshots for bodies not moved in Tick. In 3D scenes it also refreshes
        /// FloorHeight; the box is shrunk by 1 pixel on each side so the corner samples stay one
        /// pixel inside it, and the result never exceeds the body's Z.
        /// </summary>
        public virtual void PostTick(float deltaTime)
        {
            if (!this.IsMovedByTick)
            {
                this.PreviousPosition = this.Displacement.Position;
                this.IntermediatePosition = this.Displacement.Position;
            }

            if (Scene2d.Active.Is3D)
            {
                FloorHeight = MathF.Min(FindFloorHeight3D(CollisionRect.InflateExt(-1, -1), this.Position.ToVector2()).Height, this.Position.Z);
            }
        }

        /// <summary>
        /// Base version only clears both fall-through flags, ending a drop-through that was
        /// requested or in progress.
        /// </summary>
        public virtual void TickFallThru(float deltaTime)
        {
            this.FallThru = false;
            this.FellThru = false;
        }

        /// <summary>
        /// The speed is consumed on the next Tick. Boundary clamping is switched off on both axes
        /// so the scroll can carry the body past the level edges; it stays off until Reset or
        /// another assignment turns it back on.
        /// </summary>
        public void ApplyAutoScrollMotion(Vector3 speed)
        {
            this.PlayfieldPassiveSpeed = speed;
            this.CollideWithBoundaryX = false;
            this.CollideWithBoundaryY = false;
        }

        /// <summary>
        /// Tells the active scene's collision manager, if any, to forget this body, then clears
        /// Owner, so anything reading Owner afterwards gets null.
        /// </summary>
        public virtual void Destroy()
        {
            if (Scene2d.Active != null)
                Scene2d.Active.CollisionManager.InvalidateRigidBody(this);

            this.Owner = null;
        }

        /// <summary>
        /// Stream layout: enabled flag; then, if enabled or for a game sync, the displacement
        /// block, a parent flag with the parent owner's id, a byte with the child count and one id
        /// per child. ReadPacket reads the same fields in the same order, so both must change
        /// together.
        /// </summary>
        public void WritePacket(BinaryWriter packetWriter, bool forGameSync)
        {
            packetWriter.Write(this.Enabled);

            if (this.Enabled || forGameSync)
            {
                this.Displacement.WritePacket(packetWriter);

                if (this.LinkParent != null)
                {
                    packetWriter.Write(true);
                    NetworkHelper.Write(packetWriter, this.LinkParent.Owner.Id);
                }
                else
                {
                    packetWriter.Write(false);
                }

                // The count is written as a single byte before the ids that follow.
                packetWriter.Write((byte)this.LinkedChildren.Count);

                foreach (RigidBody linkedChild in this.LinkedChildren)
                    NetworkHelper.Write(packetWriter, linkedChild.Owner.Id);
            }
        }

        /// <summary>
        /// Applies a packet written by WritePacket. For a predicting proxy, the local position is
        /// snapshotted first so the prediction can start from where the body was, not from where
        /// the packet puts it. The received flag, not the local Enabled, decides whether the
        /// payload is read, which keeps the stream aligned when IgnoreReplicatedEnabled leaves the
        /// local state different.
        /// </summary>
        public void ReadPacket(BinaryReader packetReader, bool forGameSync)
        {
            if (NetworkPredictAndBlendDisplacement)
            {
                _localPositionAtLastPacketReceived = this.Position;
            }

            bool enabled = packetReader.ReadBoolean();

            // Only a change triggers the Enabled setter, because any assignment invalidates the
            // body in the collision manager and disabling drops links.
            if (this.Enabled != enabled)
            {
                if (!this.IgnoreReplicatedEnabled)
                    this.Enabled = enabled;
            }

            if (enabled || forGameSync)
            {
                this.Displacement.ReadPacket(packetReader);

                bool hasParent = packetReader.ReadBoolean();

                // The parent is resolved through a GameObjectHandle as an Actor2d; if it cannot be
                // found, or the flag is false, LinkParent keeps its current value.
                if (hasParent)
                {
                    Guid parentId = NetworkHelper.ReadGuid(packetReader);

                    GameObjectHandle gameObjectHandle = new GameObjectHandle(parentId);

                    var parent = gameObjectHandle.To<Actor2d>();

                    if (parent != null)
                    {
                        this.LinkParent = parent.BodyComponent;
                    }
                }

                // The old children lose their parent link before the list is rebuilt from the
                // packet; unlike CleanupLinkedChildren, their fall-through state and carried
                // offset are kept.
                for (int i = 0; i < LinkedChildren.Count; ++i)
                {
                    LinkedChildren[i].LinkParent = null;
                }

                LinkedChildren.Clear();

                byte nbLinkedChildren = packetReader.ReadByte();

                // Ids that do not resolve to an Actor2d are skipped, so the rebuilt list can be
                // shorter than the count read.
                for (int i = 0; i < nbLinkedChildren; i++)
                {
                    Guid childId = NetworkHelper.ReadGuid(packetReader);

                    GameObjectHandle gameObjectHandle = new GameObjectHandle(childId);

                    var child = gameObjectHandle.To<Actor2d>();

                    if (child != null)
                    {
                        LinkedChildren.Add(child.BodyComponent);
                        child.BodyComponent.LinkParent = this;
                    }
                }
            }

            // Marked even when the payload was skipped, so the proxy starts predicting and the
            // elapsed time restarts from zero.
            _hasReceivedPacket = true;
            _timeSinceLastPacketReceived = 0.0f;
        }

        /// <summary>
        /// After a full game sync, the local snapshot, sweep start and previous position are all
        /// set to the synced position, so the next frame neither sweeps from a stale point nor
        /// reports a jump in PreviousDisplacement.
        /// </summary>
        public void DoneGameSync()
        {
            _localPositionAtLastPacketReceived = this.Position;
            this.IntermediatePosition = this.Position;
            this.PreviousPosition = this.Position;
        }

        /// <summary>
        /// Called after ReadPacket. For a predicting proxy with a local snapshot, a received
        /// position within the correction threshold of the snapshot turns prediction off. Otherwise
        /// the received position is stored as the remote snapshot, and the owner is either snapped
        /// to it (first update after a sync) or put back at the local snapshot so
        /// GetPredictedAndBlendedPosition can glide toward it.
        /// </summary>
        public void PostReadPacket(bool forGameSync)
        {
            if (forGameSync)
            {
                DoneGameSync();
            }
            else if (NetworkPredictAndBlendDisplacement)
            {
                bool isFirstUpdateAfterSync = !_remotePositionAtLastPacketReceived.HasValue;
                if (_localPositionAtLastPacketReceived.HasValue)
                {
                    // Compares only X and Y, using squared lengths to avoid a square root.
                    if ((_localPositionAtLastPacketReceived.Value - Owner.Position).ToVector2().LengthSquared() < MathF.Pow(EngineSettings.Singleton.NetworkActorPositionCorrectionThreshold, 2))
                    {
                        _hasReceivedPacket = false;
                    }
                    else
                    {
                        _remotePositionAtLastPacketReceived = this.Position;
                        if (isFirstUpdateAfterSync)
                        {
                            // With no earlier remote snapshot there is nothing to blend from, so
                            // the owner jumps straight to the received position and
                            // PreviousPosition follows, keeping PreviousDisplacement at zero.
                            Owner.Position = _remotePositionAtLastPacketReceived.Value;
                            PreviousPosition = Owner.Position;
                        }
                        else
                            Owner.Position = _localPositionAtLastPacketReceived.Value;
                    }
                }
            }
        }

        public bool CheckCollidingWithPlayfield()
        {
            Vector2 dummy;
            return this.CheckCollidingWithPlayfield(out dummy);
        }

        /// <summary>
        /// Tests the body's current world box against the playfield using CollideWithTiles and
        /// reports the collision direction through collisionDir.
        /// </summary>
        public bool CheckCollidingWithPlayfield(out Vector2 collisionDir)
        {
            Rectangle rect = this.GetCollisionAtWorldPos();

            return Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(
                rect,
                this.CollideWithTiles,
                true,
                true,
                out collisionDir);
        }

        /// <summary>
        /// Looks for a nearby free spot in two ways and returns the closer one: sliding the box
        /// horizontally by the reported X depth until no X collision remains, and sliding it upward
        /// by the reported Y depth until no Y collision remains. The right flag sets the horizontal
        /// search toward negative X, the other way toward positive X. With origin (100, 50), a
        /// horizontal result at (120, 50) and a vertical one at (100, 40), the distances are 20 and
        /// 10, so the vertical spot wins.
        /// </summary>
        public Vector2 GetSpawnSpot2D(bool right)
        {
            Rectangle rect = this.GetCollisionAtWorldPos();
            Vector2 origin = new Vector2(this.Position.X, this.Position.Y);

            Vector2 newPosCollision = Vector2.Zero;
            Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(
                rect,
                this.CollideWithTiles,
                true,
                true,
                out newPosCollision);

            float dirX = right ? -1f : 1f;
            Rectangle updatedRect = rect;
            while (newPosCollision.X != 0)
            {
                updatedRect.X += (int)(dirX * Math.Abs(newPosCollision.X));
                Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(
                    updatedRect,
                    this.CollideWithTiles,
                    true,
                    true,
                    out newPosCollision);
            }

            // The vertical search restarts from the original box, and the playfield is queried
            // again because the horizontal loop overwrote newPosCollision.
            Rectangle updatedRect2 = rect;
            Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(
                rect,
                this.CollideWithTiles,
                true,
                true,
                out newPosCollision);

            while (newPosCollision.Y != 0)
            {
                // Y always decreases here, so the vertical candidate only ever lies upward.
                updatedRect2.Y -= (int)Math.Abs(newPosCollision.Y);

                Scene2d.Active.CollisionManager.IsRectCollidingWithPlayfield(
                    updatedRect2,
                    this.CollideWithTiles,
                    true,
                    true,
                    out newPosCollision);
            }

            // Both candidates are turned back from box corners into body positions by removing the
            // CollisionRect offset before measuring.
            Vector2 posX = new Vector2(
                updatedRect.X - this.CollisionRect.X,
                updatedRect.Y - this.CollisionRect.Y);
            float distX = (posX - origin).Length();

            Vector2 posY = new Vector2(
                updatedRect2.X - this.CollisionRect.X,
                updatedRect2.Y - this.CollisionRect.Y);
            float distY = (posY - origin).Length();

            return distX < distY ? posX : posY;
        }

        /// <summary>
        /// Tries up to 32 candidates: the do-while runs for tries 32 down to 1, each failure
        /// stepping 4 pixels along dir (default +Y). A candidate is accepted when its floor is a
        /// FLOOR tile (or PIT when the scene allows spawning over pits), valid, and less than 8
        /// above position.Z; for Z 10 a floor at 16 is taken but one at 20 is not. The accepted
        /// spot keeps the original Z. An empty heightmap reading or 32 failures give back the input
        /// position.
        /// </summary>
        public Vector3 FindPositionOutsideWalls3D(Vector3 position, Vector2? dir = null)
        {
            Vector2 newPosition = position.ToVector2();
            Vector2 forwardDir = dir ?? Vector2.UnitY;
            // The collision layer's rectangle marks the level bounds each candidate is pulled back
            // inside.
            var playLayer = Scene2d.Active.Playfield.CollisionLayer.GetLayerRect();
            int tries = 32;
            do
            {
                // Keep the candidate rect inside the level bounds
                Rectangle newRect = this.CollisionRect.OffsetExt(newPosition);

                if (!playLayer.Contains(newRect))
                {
                    if (playLayer.X > newRect.X) newPosition = newPosition.WithX(playLayer.X);
                    else if (newRect.X + newRect.Width > playLayer.X + playLayer.Width) newPosition = newPosition.WithX(playLayer.X + playLayer.Width - newRect.Width);

                    if (playLayer.Y > newRect.Y) newPosition = newPosition.WithY(playLayer.Y);
                    else if (newRect.Y + newRect.Height > playLayer.Y + playLayer.Height) newPosition = newPosition.WithY(playLayer.Y + playLayer.Height - newRect.Height);
                }

                HeightmapInfo info = FindFloorHeight3D(CollisionRect, newPosition);

                // An empty reading ends the search at once and returns the original position.
                if (info == HeightmapInfo.Empty)
                {
                    break;
                }

                PlayfieldFlag flag = Scene2d.Active.AllowSpawningOverPits
                    ? PlayfieldFlag.FLOOR | PlayfieldFlag.PIT
                    : PlayfieldFlag.FLOOR;

                if ((info.Flag & flag) != 0)
                {
                    // Accept the floor only if it is valid and at most a small step above the given position.
                    if (info.Height < short.MaxValue && info.Height - position.Z < 8)
                    {
                        return new Vector3(newPosition, position.Z);
                    }
                }

                // If unable to find a ground, we take a step in the playfield direction
                newPosition += forwardDir * 4;
            }
            while (--tries > 0);

            return position;
        }

        /// <summary>
        /// Keeps the body's on-screen box inside the camera rectangle shrunk by the bounds offsets,
        /// and only when CollisionMask includes CAMERA. Corrected coordinates are floored to whole
        /// pixels, and the applied offsets go to CameraCollision. Bounds 0 with horizontal offset
        /// 16 give a left edge of 16; a box at 10 gets offset 6, so X 20.3 becomes floor(26.3) =
        /// 26.
        /// </summary>
        public void DoCameraCollision(Rectangle cameraBounds)
        {
            this.CameraCollision = Vector3.Zero;
            if ((this.CollisionMask & CollisionFlag.CAMERA) == CollisionFlag.CAMERA)
            {
                Vector3 position = this.Position;

                // Difference between the owner's camera follow point (or its position) and this
                // body; its Z part shifts the screen rectangle with the point the camera follows.
                Vector3 entityDelta = (this.Owner.CameraFollowPosition ?? this.Owner.Position) - position;
                var cameraAdjustedBounds = cameraBounds.InflateExt(-CameraBoundsOffsetHorizontal, -CameraBoundsOffsetVertical);
                float floorHeight = FloorHeight;

                // A negative floor height or one at or above short.MaxValue falls back to the
                // body's own Z.
                if (floorHeight < 0 || floorHeight >= short.MaxValue) floorHeight = position.Z; // Adjust rect Y for slope from cached result

                Vector3 cameraCollision = Vector3.Zero;
                // The screen Y subtracts the floor height, so in 3D scenes the box is placed where
                // the ground under the body is drawn. In other scenes FloorHeight stays 0 and only
                // the follow delta applies.
                Rectangle collisionRect = new Rectangle((int)position.X + CollisionRect.X, (int)(position.Y - floorHeight - entityDelta.Z) + CollisionRect.Y, CollisionRect.Width, CollisionRect.Height);

                if (collisionRect.Left < cameraAdjustedBounds.Left)
                {
                    float offset = cameraAdjustedBounds.Left - collisionRect.Left;
                    position.X = (float)Math.Floor(position.X + offset);
                    cameraCollision.X = offset;
                }
                else if (collisionRect.Right > cameraAdjustedBounds.Right)
                {
                    float offset = cameraAdjustedBounds.Right - collisionRect.Right;
                    position.X = (float)Math.Floor(position.X + offset);
                    cameraCollision.X = offset;
                }

                if (collisionRect.Top < cameraAdjustedBounds.Top && this.CollideWithCameraBoundaryTop)
                {
                    float offset = cameraAdjustedBounds.Top - collisionRect.Top;
                    position.Y = (float)Math.Floor(position.Y + offset);
                    cameraCollision.Y = offset;
                }
                else if (collisionRect.Top > cameraAdjustedBounds.Bottom && this.CollideWithCameraBoundaryBottom)
                {
                    float offset = cameraAdjustedBounds.Bottom - collisionRect.Top;
                    position.Y = (float)Math.Floor(position.Y + offset);
                    cameraCollision.Y = offset;
                }

                this.CameraCollision = cameraCollision;
                // Assigned even when nothing changed; the Position setter then keeps the quadrant
                // valid.
                this.Position = position;
            }
        }

        /// <summary>
        /// Static floor lookup for a box at pos, returning the highest of the sampled heights, or
        /// Empty when no scene is active. The four corners are always sampled, using Right - 1 and
        /// Bottom - 1 so the last pixel inside the box is read. The centre is added only when the
        /// box is wider or taller than a tile, where a tile under the middle could lie between the
        /// corners. Ties keep the earlier sample, in the order centre, top-left, top-right,
        /// bottom-left, bottom-right.
        /// </summary>
        public static HeightmapInfo FindFloorHeight3D(Rectangle bounds, Vector2 pos)
        {
            var scene = Scene2d.Active;

            if (scene == null)
            {
                return HeightmapInfo.Empty;
            }

            HeightmapInfo info = HeightmapInfo.Empty;

            var playfield = scene.Playfield;
            var collisionLayer = playfield.CollisionLayer;

            if (collisionLayer != null &&
                (bounds.Width > collisionLayer.TileScale ||
                bounds.Height > collisionLayer.TileScale))
                info = playfield.GetHeightAtPos(new Vector2(bounds.Center.X, bounds.Center.Y) + pos, handlePits: true);

            HeightmapInfo tl = playfield.GetHeightAtPos(new Vector2(bounds.Left,      bounds.Top)       + pos, handlePits: true);
            HeightmapInfo tr = playfield.GetHeightAtPos(new Vector2(bounds.Right - 1, bounds.Top)       + pos, handlePits: true);
            HeightmapInfo bl = playfield.GetHeightAtPos(new Vector2(bounds.Left,      bounds.Bottom - 1) + pos, handlePits: true);
            HeightmapInfo br = playfield.GetHeightAtPos(new Vector2(bounds.Right - 1, bounds.Bottom - 1) + pos, handlePits: true);

            info = tl.Height > info.Height ? tl : info;
            info = tr.Height > info.Height ? tr : info;
            info = bl.Height > info.Height ? bl : info;
            info = br.Height > info.Height ? br : info;

            return info;
        }

        /// <summary>
        /// Decides whether a tile blocks movement along X or Y in the 3D sweep by comparing its
        /// height with the tile the body comes from, one tile back against the sign of offset:
        /// moving +X checks tileX - 1. Z always collides and IgnoreWalls rejects X and Y.
        /// Out-of-range coordinates or an empty height on either side count as a wall; a tile not
        /// higher than its neighbour never does. A higher tile blocks unless posZ reaches both
        /// heights: with current 16 and neighbour 0, Z 8 is blocked but Z 16 passes.
        /// </summary>
        private bool CanCollideWithTileOnAxis(
            Playfield playfield, TileLayer collisionLayer,
            int tileX, int tileY,
            Vector2 heightLookupPos,
            float posZ,
            AxisOrder axis,
            float offset)
        {
            if (axis == AxisOrder.Z) return true;
            else if (this.IgnoreWalls) return false;

            Vector2 neighbourHeightLookupPos = heightLookupPos;

            int neighbourTileX = tileX;
            int neighbourTileY = tileY;

            if (axis == AxisOrder.X)
            {
                neighbourTileX -= Math.Sign(offset);
                neighbourHeightLookupPos.X -= Math.Sign(offset) * playfield.CollisionLayer.TileScale;
            }
            else
            {
                neighbourTileY -= Math.Sign(offset);
                neighbourHeightLookupPos.Y -= Math.Sign(offset) * playfield.CollisionLayer.TileScale;
            }

            // The heightmap is indexed [row][column] with the same coordinates as the tile map.
            Vector2 tileHeightMapCoords = new Vector2(tileX, tileY);
            Vector2 neighbourHeightMapCoords = new Vector2(neighbourTileX, neighbourTileY);

            if (neighbourHeightMapCoords.X < 0 ||
                neighbourHeightMapCoords.X >= collisionLayer.Width ||
                neighbourHeightMapCoords.Y < 0 ||
                neighbourHeightMapCoords.Y >= collisionLayer.Height ||
                tileHeightMapCoords.X < 0 ||
                tileHeightMapCoords.X >= collisionLayer.Width ||
                tileHeightMapCoords.Y < 0 ||
                tileHeightMapCoords.Y >= collisionLayer.Height)
                return true;

            HeightmapInfo currentHeight = playfield.Heightmap[(int)tileHeightMapCoords.Y][(int)tileHeightMapCoords.X];
            HeightmapInfo neighbourHeight = playfield.Heightmap[(int)neighbourHeightMapCoords.Y][(int)neighbourHeightMapCoords.X];

            if (neighbourHeight == HeightmapInfo.Empty || currentHeight == HeightmapInfo.Empty)
                return true;

            if (!(currentHeight.Height > neighbourHeight.Height))
                return false;

            if (posZ >= currentHeight.Height && posZ >= neighbourHeight.Height)
                return false;

            return true;
        }

        /// <summary>
        /// Sweeps the body from IntermediatePosition toward Displacement.Position over a
        /// heightmapped tile layer, axis by axis (X, Y, then Z), in substeps shorter than a tile.
        /// Each substep places the body at the cumulative fraction of the move, checks the tiles it
        /// spans, pushes it out of walls or up onto floors, and records the push. A substep that
        /// collided ends the sweep and keeps its resolved position. Afterwards it flags pits,
        /// clamps to the level edges and writes the result to Position and, when this is the
        /// owner's body component, to the owner.
        /// </summary>
        public virtual void DoPlayfieldCollision3D(Playfield playfield, TileLayer collisionLayer)
        {
            Vector3 diff = this.Displacement.Position - this.IntermediatePosition;
            Vector3 originalDiff = diff;

            Rectangle box = this.CollisionRect;

            float length = diff.Length();
            float step = 1.0f;

            // Moves longer than a tile are split so each substep covers at most TileScale - 1
            // pixels, keeping the body from skipping a tile. With TileScale 16 and a 45-pixel
            // move, step is 15/45, giving substeps at one third, two thirds and the full move. The
            // 0.01 floor caps very long moves at 100 substeps.
            if (length > collisionLayer.TileScale)
            {
                step = Math.Min(1, (collisionLayer.TileScale - 1) / length);
                const float minStep = 0.01f;
                if (step < minStep)
                {
                    step = minStep;
                }
            }

            float delta = 0;
            Vector3 origin = this.IntermediatePosition;
            bool hit = false;

            while (length > 0 && !hit && delta < 1)
            {
                AxisOrder axix = AxisOrder.X;
                do
                {
                    bool hitOnThisAxis = false;
                    // The offset is measured from IntermediatePosition using the cumulative
                    // fraction step + delta, capped at 1, so each substep places the body
                    // absolutely instead of adding to the previous substep.
                    float orderOffset = diff.GetItem((int)axix) * Math.Min(1, (step + delta));
                    if (!(orderOffset == 0))
                    {
                        float orderOrigin = this.IntermediatePosition.GetItem((int)axix);
                        Vector3 originalOrigin = origin;
                        origin = origin.WithItem((int)axix, orderOrigin + orderOffset);

                        int xMinTile = 0;
                        int xMaxTile = 0;
                        int yMinTile = 0;
                        int yMaxTile = 0;

                        // The tile range covers the area swept between the previous and new origin
                        // in the direction of travel; without movement on the axis only the
                        // current box is covered.
                        if (diff.X > 0)
                        {
                            xMinTile = (int)(box.X + originalOrigin.X) / collisionLayer.TileScale;
                            xMaxTile = (int)Math.Ceiling((box.Right + origin.X) / collisionLayer.TileScale) - 1;
                        }
                        else if (diff.X < 0)
                        {
                            xMinTile = (int)(box.X + origin.X) / collisionLayer.TileScale;
                            xMaxTile = (int)Math.Ceiling((box.Right + originalOrigin.X) / collisionLayer.TileScale) - 1;
                        }
                        else
                        {
                            xMinTile = (int)(box.X + origin.X) / collisionLayer.TileScale;
                            xMaxTile = (int)Math.Ceiling((box.Right + origin.X) / collisionLayer.TileScale) - 1;
                        }

                        if (diff.Y > 0)
                        {
                            yMinTile = (int)(originalOrigin.Y + box.Y) / collisionLayer.TileScale;
                            yMaxTile = (int)Math.Ceiling((origin.Y + box.Y + box.Height) / collisionLayer.TileScale) - 1;
                        }
                        else if (diff.Y < 0)
                        {
                            yMinTile = (int)(origin.Y + box.Y) / collisionLayer.TileScale;
                            yMaxTile = (int)Math.Ceiling((originalOrigin.Y + box.Y + box.Height) / collisionLayer.TileScale) - 1;
                        }
                        else
                        {
                            yMinTile = (int)(origin.Y + box.Y) / collisionLayer.TileScale;
                            yMaxTile = (int)Math.Ceiling((origin.Y + box.Y + box.Height) / collisionLayer.TileScale) - 1;
                        }

                        // Indices are clamped into the layer, so a body partly outside the map
                        // checks the edge tiles; an empty layer gives index 0.
                        xMinTile = xMinTile.Clamp(0, collisionLayer.Width > 0 ? collisionLayer.Width - 1 : 0);
                        yMinTile = yMinTile.Clamp(0, collisionLayer.Height > 0 ? collisionLayer.Height - 1 : 0);
                        xMaxTile = xMaxTile.Clamp(0, collisionLayer.Width > 0 ? collisionLayer.Width - 1 : 0);
                        yMaxTile = yMaxTile.Clamp(0, collisionLayer.Height > 0 ? collisionLayer.Height - 1 : 0);

                        for (int loopY = yMinTile; loopY <= yMaxTile && !hitOnThisAxis; loopY++)
                        {
                            // Loop in direction we're going to avoid getting stuck by tiny tiles
                            int y = loopY;
                            if (originalDiff.Y <= 0) y = yMaxTile - (loopY - yMinTile);

                            for (int loopX = xMinTile; loopX <= xMaxTile && !hitOnThisAxis; loopX++)
                            {
                                // Loop in direction we're going to avoid getting stuck by tiny tiles
                                int x = loopX;
                                if (originalDiff.X < 0) x = xMaxTile - (loopX - xMinTile);

                                box = CollisionRect;

                                // Heights are sampled at the tile centre, except on the edge tiles
                                // of the range, which use the box's actual edge, and on inner
                                // tiles, which use the leading edge in the direction of travel.
                                Vector2 heightLookupPos = new Vector2(x * collisionLayer.TileScale + collisionLayer.TileScale / 2, y * collisionLayer.TileScale + collisionLayer.TileScale / 2);

                                if (x == xMinTile)
                                    heightLookupPos.X = box.X + origin.X;
                                else if (x == xMaxTile)
                                    heightLookupPos.X = box.Right + origin.X;
                                else
                                {
                                    if (originalDiff.X < 0)
                                        heightLookupPos.X = box.X + origin.X;
                                    else if (originalDiff.X > 0)
                                        heightLookupPos.X = box.Right + origin.X;
                                }

                                if (y == yMinTile)
                                    heightLookupPos.Y = origin.Y + box.Y;
                                else if (y == yMaxTile)
                                    heightLookupPos.Y = origin.Y + box.Y + box.Height;
                                else
                                {
                                    if (originalDiff.Y < 0)
                                        heightLookupPos.Y = origin.Y + box.Y;
                                    else if (originalDiff.Y > 0)
                                        heightLookupPos.Y = origin.Y + box.Y + box.Height;
                                }

                                HeightmapInfo info = playfield.GetHeightAtPos(heightLookupPos, handlePits: true);

                                float tileHeight = info.Height;

                                // Standing on the tile means the floored start Z is already at or
                                // above its height and the body is moving down in Z; such bodies
                                // are never pushed sideways below.
                                bool onFloor = Math.Floor(this.IntermediatePosition.Z) >= tileHeight && diff.Z < 0;

                                int collidedTileX = x;
                                int collidedTileY = y;

                                Tile tile = collisionLayer.TileMap[collidedTileY][collidedTileX];
                                // Walls the body can step over or walk along are skipped, and so
                                // is the floor speed modifier check at the end of the loop for
                                // that tile.
                                if (!CanCollideWithTileOnAxis(playfield, collisionLayer, x, y, heightLookupPos, originalOrigin.Z, axix, orderOffset)) continue;

                                PlayfieldFlag flag = tile.Mask;

                                // A tile higher than the body's current Z means the body is inside
                                // it; otherwise the tile is below and nothing is resolved.
                                if (tileHeight > origin.Z)
                                {
                                    Vector2 tilemapSpace = playfield.ConvertPosToHeightMapTile(heightLookupPos);
                                    Rectangle tileRect = collisionLayer.GetTileBounds(x, y);
                                    Vector3 collisionAdjust = Vector3.Zero;
                                    Vector2 adjustXY = origin.ToVector2();

                                    // If hitting stairs, adjust Z but not velocity
                                    if (origin.Z < tileHeight && axix == AxisOrder.Z && (flag & PlayfieldFlag.PIT) == 0)
                                    {
                                        // On the Z pass over a non-pit tile, a negative adjustment
                                        // records how far below the tile surface the body is.
                                        collisionAdjust.Z = origin.Z - tileHeight;
                                    }

                                    // Resolve collision we went in
                                    if (origin.Z < tileHeight)
                                    {
                                        // If falling, do not try to resolve XY.
                                        if (!onFloor)
                                        {
                                            Vector2 moveDirXY = Vector2.Zero;

                                            // Adjust Y and/or X
                                            if (axix == AxisOrder.Z)
                                                moveDirXY = diff.ToVector2();
                                            else
                                                moveDirXY = moveDirXY.WithItem((int)axix, orderOffset);

                                            // The tile computes how deep the box sits inside it
                                            // along the move direction, using the tile's shape and
                                            // height info. On the Z pass the whole XY move is
                                            // used, on X or Y passes only that axis.
                                            collisionAdjust = tile.GetIntersectionDepth(adjustXY, box, moveDirXY, tileRect, info).ToVector3();

                                            // The push back may not exceed what was moved on this
                                            // axis, so the body never ends behind its starting
                                            // point: a 3-pixel move with a 5-pixel depth is pushed
                                            // back only 3.
                                            if (Math.Abs(collisionAdjust.GetItem((int)axix)) > Math.Abs(orderOffset))
                                            {
                                                collisionAdjust = collisionAdjust.WithItem((int)axix, -orderOffset);
                                            }
                                        }
                                    }

                                    if (collisionAdjust != Vector3.Zero)
                                    {
                                        bool collided = false;

                                        if (axix == AxisOrder.Y)
                                        {
                                            // Y moves are resolved only when there is Y movement;
                                            // the push changes both the remaining move and the
                                            // current origin.
                                            if (!(diff.Y == 0))
                                            {
                                                diff.Y += collisionAdjust.Y;
                                                origin.Y = origin.Y + collisionAdjust.Y;
                                                collided = true;

                                                Vector2 collisionPosAdjustedXY = heightLookupPos;
                                                collisionPosAdjustedXY.Y += collisionAdjust.Y;

                                                int adjustedTileX = ((int)collisionPosAdjustedXY.X / collisionLayer.TileScale).Clamp(0, collisionLayer.Width - 1);
                                                // The tile row is found after subtracting the body's
                                                // height from the adjusted Y.
                                                int adjustedTileY = (int)((collisionPosAdjustedXY.Y - origin.Z) / collisionLayer.TileScale).Clamp(0f, collisionLayer.Height - 1);

                                                // When a push smaller than a tile lands the sample
                                                // point in a different tile that is diagonal and
                                                // still intersects the box, the Y origin goes back
                                                // to the sweep start, so the body does not flip
                                                // between wall and floor collision.
                                                if ((int)Math.Abs(collisionAdjust.Y) < collisionLayer.TileScale)
                                                {
                                                    if (adjustedTileX != collidedTileX || adjustedTileY != collidedTileY)
                                                    {
                                                        // If we are to the edge of colliding with a tile while fighting Y collision,
                                                        // detect if we're about to flip Z collision.
                                                        // If so, remove Y collision.
                                                        // This is to reduce the chance of getting stuck in walls when facing a wall and moving up/downwards

                                                        Vector2 tilemapSpaceXY = playfield.ConvertPosToHeightMapTile(collisionPosAdjustedXY);
                                                        Rectangle tileRectXY = collisionLayer.GetTileBounds((int)tilemapSpaceXY.X, (int)tilemapSpaceXY.Y);
                                                        Tile xyTile = collisionLayer.TileMap[adjustedTileY][adjustedTileX];

                                                        if ((xyTile.Mask & (PlayfieldFlag.DIAGONAL_TL_BR | PlayfieldFlag.DIAGONAL_TR_BL)) != 0)
                                                        {
                                                            var intersectXY = xyTile.GetIntersectionDepth(
                                                                collisionPosAdjustedXY,
                                                                box,
                                                                diff.ToVector2(),
                                                                tileRectXY,
                                                                info);

                                                            if (intersectXY.Length() != 0)
                                                            {
                                                                // Restore last position if we would flip Z collision otherwise
                                                                float lastOrderOrigin = this.IntermediatePosition.GetItem((int)axix);
                                                                origin = origin.WithItem((int)axix, lastOrderOrigin);
                                                                diff.Y += collisionAdjust.Y;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // Only a push larger than the one recorded so far is
                                            // added, so the largest push on the axis dominates
                                            // PlayfieldCollision.
                                            if (Math.Abs(collisionAdjust.Y) > Math.Abs(this.PlayfieldCollision.Y) & collided)
                                            {
                                                this._playfieldCollisionType |= flag;
                                                this._playfieldCollision.Y += collisionAdjust.Y;
                                            }
                                        }
                                        else if (axix == AxisOrder.X)
                                        {
                                            // Same resolution as the Y branch above, applied to X.
                                            if (!(diff.X == 0))
                                            {
                                                diff.X += collisionAdjust.X;
                                                origin.X = origin.X + collisionAdjust.X;
                                                collided = true;

                                                Vector2 collisionPosAdjustedXY = heightLookupPos;
                                                collisionPosAdjustedXY.X += collisionAdjust.X;

                                                int adjustedTileX = ((int)collisionPosAdjustedXY.X / collisionLayer.TileScale).Clamp(0, collisionLayer.Width - 1);
                                                int adjustedTileY = (int)((collisionPosAdjustedXY.Y - origin.Z) / collisionLayer.TileScale).Clamp(0f, collisionLayer.Height - 1);

                                                if ((int)Math.Abs(collisionAdjust.X) < collisionLayer.TileScale)
                                                {
                                                    if (adjustedTileX != collidedTileX || adjustedTileY != collidedTileY)
                                                    {
                                                        Vector2 tilemapSpaceXY = playfield.ConvertPosToHeightMapTile(collisionPosAdjustedXY);
                                                        Rectangle tileRectXY = collisionLayer.GetTileBounds((int)tilemapSpaceXY.X, (int)tilemapSpaceXY.Y);
                                                        Tile xyTile = collisionLayer.TileMap[adjustedTileY][adjustedTileX];

                                                        if ((xyTile.Mask & (PlayfieldFlag.DIAGONAL_TL_BR | PlayfieldFlag.DIAGONAL_TR_BL)) != 0)
                                                        {
                                                            var intersectXY = xyTile.GetIntersectionDepth(
                                                                collisionPosAdjustedXY,
                                                                box,
                                                                diff.ToVector2(),
                                                                tileRectXY,
                                                                info);

                                                            if (intersectXY.Length() != 0)
                                                            {
                                                                // Restore last position if we would flip Z collision otherwise
                                                                float lastOrderOrigin = this.IntermediatePosition.GetItem((int)axix);
                                                                origin = origin.WithItem((int)axix, lastOrderOrigin);
                                                                diff.X += collisionAdjust.X;
                                                            }

                                                        }
                                                    }
                                                }
                                            }

                                            if (Math.Abs(collisionAdjust.X) > Math.Abs(this.PlayfieldCollision.X) & collided)
                                            {
                                                this._playfieldCollisionType |= flag;
                                                this._playfieldCollision.X += collisionAdjust.X;
                                            }
                                        }
                                        else
                                        {
                                            // On the Z pass the body is set onto the tile surface,
                                            // and Z collision is recorded while it is still below
                                            // that surface.
                                            if (!(collisionAdjust.Z == 0))
                                            {
                                                if (origin.Z < tileHeight)
                                                {
                                                    this._playfieldCollision.Z = collisionAdjust.Z;
                                                    this._playfieldCollisionType |= flag;
                                                }

                                                if (!(diff.Z == 0))
                                                {
                                                    origin.Z = tileHeight;
                                                    collided = true;
                                                }
                                            }
                                        }

                                        // Any collision on any axis ends the substep loop after
                                        // the remaining axes of this substep have been processed.
                                        hit |= collided;
                                    }
                                }

                                // A body that has just landed exactly on a speed-modifying floor
                                // while falling gets the tile's passive push, picked by its
                                // direction of travel; Tick applies it next frame. Unlike the
                                // side-view pass, speed multipliers are not used here.
                                if (onFloor && axix == AxisOrder.Z && origin.Z == tileHeight && this.Displacement.Speed.Z < 0)
                                {
                                    var modifier = tile.Modifier;
                                    if ((flag & PlayfieldFlag.MODIFY_SPEED) == PlayfieldFlag.MODIFY_SPEED &&
                                        !Scene2d.Active.FreezeTileSpeedModifiers && (!modifier.Solid | onFloor))
                                    {
                                        bool left = this.Displacement.Speed.X < 0;
                                        bool up = this.Displacement.Speed.Y < 0;

                                        this.PlayfieldPassiveSpeed = new Vector3(left ? modifier.AddLeft : modifier.AddRight, up ? modifier.AddUp : modifier.AddDown, 0);
                                    }
                                }
                            }
                        }
                    }

                    if (!hitOnThisAxis)
                        axix++;
                }
                while (axix < AxisOrder.Count);

                delta += step;
            }

            // The tile under the box centre decides pit detection; the row again subtracts the
            // body's height (at least 0) from Y.
            box = this.CollisionRect;
            int adjustedCollisionX = (int)(box.X + box.Width / 2 + origin.X) / collisionLayer.TileScale;
            int adjustedCollisionY = (int)(box.Y + box.Height / 2 + origin.Y) / collisionLayer.TileScale;
            Vector2 heightMapLookup = new Vector2(adjustedCollisionX * collisionLayer.TileScale + collisionLayer.TileScale / 2, adjustedCollisionY * collisionLayer.TileScale + collisionLayer.TileScale / 2);
            HeightmapInfo atPosition = playfield.GetHeightAtPos(heightMapLookup, handlePits: true);

            //
            // Get the tile we're standing on
            //

            int currentTileX = (int)(heightMapLookup.X + collisionLayer.TileScale / 2) / collisionLayer.TileScale;
            currentTileX = currentTileX.Clamp(0, collisionLayer.Width - 1);

            int currentTileY = (int)((heightMapLookup.Y - Math.Max(origin.Z, 0) + collisionLayer.TileScale / 2) / collisionLayer.TileScale);
            currentTileY = currentTileY.Clamp(0, collisionLayer.Height - 1);
            currentTileX = currentTileX.Clamp(0, collisionLayer.Width > 0 ? collisionLayer.Width - 1 : 0);
            currentTileY = currentTileY.Clamp(0, collisionLayer.Height > 0 ? collisionLayer.Height - 1 : 0);

            Tile currentTile = collisionLayer.TileMap[currentTileY][currentTileX];

            // A body over a pit tile whose truncated Z is below the pit detection height at that
            // spot is flagged as inside the pit.
            if ((currentTile.Mask & PlayfieldFlag.PIT) != 0 && (int)origin.Z < atPosition.PitDetectionHeight)
            {
                this.IsInsidePit = true;
            }

            //
            // Detect collision with level boundaries
            //

            if (this.CollideWithBoundaryX && (this.CollideWithTiles & PlayfieldFlag.PHYSICALS) != 0)
            {
                // Level-edge clamps overwrite the recorded push on that axis. With origin.X -3 and
                // box.Left 2, the box starts at -1, so it is moved by 1 and ends flush with 0.
                if (origin.X + box.Left < 0)
                {
                    this._playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                    float by = -origin.X - box.Left;
                    this._playfieldCollision.X = by;
                    origin.X += by;
                }

                if (origin.X + this.CollisionRect.Right > collisionLayer.Width * collisionLayer.TileScale)
                {
                    this._playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                    float by = -(origin.X + this.CollisionRect.Right - (collisionLayer.Width * collisionLayer.TileScale));
                    this._playfieldCollision.X = by;
                    origin.X += by;
                }
            }

            if (this.CollideWithBoundaryY && (this.CollideWithTiles & PlayfieldFlag.PHYSICALS) != 0)
            {
                if (origin.Y + box.Top < 0)
                {
                    this._playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                    float by = -origin.Y - box.Top;
                    this._playfieldCollision.Y = by;
                    origin.Y += by;
                }

                if (origin.Y + this.CollisionRect.Bottom > collisionLayer.Height * collisionLayer.TileScale)
                {
                    this._playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                    float by = -(origin.Y + this.CollisionRect.Bottom - (collisionLayer.Height * collisionLayer.TileScale));
                    this._playfieldCollision.Y = by;
                    origin.Y += by;
                }
            }

            // Going through the setter dirties the quadrant; IntermediatePosition then matches
            // Position so a repeated call this frame sweeps nothing.
            this.Position = new Vector3(origin.X, origin.Y, origin.Z);
            this.IntermediatePosition = this.Position;

            // The owner is moved only when this body is its BodyComponent, so extra bodies on the
            // same owner do not drag it.
            if (this.Owner as IObjectWithBodyComponent is { } objectWithBodyComponent)
                if (objectWithBodyComponent.BodyComponent == this)
                    this.Owner.Position = this.Position;
        }

        /// <summary>
        /// Side-view counterpart of the 3D sweep: the move is split into substeps, and each substep
        /// moves X and then Y incrementally from the previous origin, checking the tiles under the
        /// current box. Quicksand and tiles outside CollideWithTiles are ignored, fall-through
        /// tiles block only a body landing on them, and non-solid speed tiles change speed instead
        /// of blocking X. After the loop FellThru is latched, the body is clamped to the level
        /// edges, and the result goes to Position (keeping Z) and possibly the owner.
        /// </summary>
        public virtual void DoPlayfieldCollision(TileLayer collisionLayer)
        {
            Vector3 diff = this.Displacement.Position - this.IntermediatePosition;
            Rectangle box = this.CollisionRect;

            // maximum number of steps there can be
            // any faster vertically and the player can "warp" through platforms
            float length = diff.Length();
            float step = 1.0f;

            if (length > collisionLayer.TileScale)
            {
                // Same split as the 3D pass, keeping each substep under one tile, but with no
                // minimum step.
                step = Math.Min(1, (collisionLayer.TileScale - 1) / length);
            }

            float delta = 0;
            Vector2 origin = new Vector2(this.IntermediatePosition.X, this.IntermediatePosition.Y);
            bool hit = false;
            bool wantsToFall = false;
            while (length > 0 && !hit && delta < 1)
            {
                // False for the X pass and true for the Y pass; the do-while flips it twice, so
                // each substep runs X then Y.
                bool orderFlag = false;

                do
                {
                    if (orderFlag)
                    {
                        origin.Y += diff.Y * step;
                    }
                    else
                    {
                        origin.X += diff.X * step;
                    }

                    // Ignore small deltas
                    if ((orderFlag && diff.Y != 0) || (!orderFlag && diff.X != 0))
                    {
                        // Works with boxes of negative height by taking the lower edge as highest
                        // and measuring up by the absolute height.
                        int highest = Math.Max(box.Top, box.Bottom);

                        int xMinTile = (int)(box.X + origin.X) / collisionLayer.TileScale;
                        int yMinTile = (int)(highest - Math.Abs(box.Height) + origin.Y) / collisionLayer.TileScale;
                        int xMaxTile = (int)Math.Ceiling((box.Right + origin.X) / collisionLayer.TileScale) - 1;
                        int yMaxTile = (int)Math.Ceiling((highest + origin.Y) / collisionLayer.TileScale) - 1;

                        xMinTile = xMinTile.Clamp(0, collisionLayer.Width > 0 ? collisionLayer.Width - 1 : 0);
                        yMinTile = yMinTile.Clamp(0, collisionLayer.Height > 0 ? collisionLayer.Height - 1 : 0);
                        xMaxTile = xMaxTile.Clamp(0, collisionLayer.Width > 0 ? collisionLayer.Width - 1 : 0);
                        yMaxTile = yMaxTile.Clamp(0, collisionLayer.Height > 0 ? collisionLayer.Height - 1 : 0);

                        for (int y = yMinTile; y <= yMaxTile; y++)
                        {
                            for (int x = xMinTile; x <= xMaxTile; x++)
                            {
                                box = CollisionRect;

                                Tile tile = collisionLayer.TileMap[y][x];

                                if (tile.CollidableWithTile(this.CollideWithTiles))
                                {
                                    PlayfieldFlag flag = tile.Mask;

                                    if ((flag & PlayfieldFlag.QUICKSAND) == PlayfieldFlag.QUICKSAND)
                                        continue;

                                    Rectangle otherBox = collisionLayer.GetTileBounds(x, y);

                                    // Edge tiles are stretched outward by EXTENDED_TILE_BOUND so a
                                    // body past the map edge still overlaps them.
                                    if (this.ExtendTileBoundaryX)
                                    {
                                        if (x <= 0)
                                        {
                                            otherBox.X -= EXTENDED_TILE_BOUND;
                                            otherBox.Width += EXTENDED_TILE_BOUND;
                                        }
                                        else if (x >= collisionLayer.Width - 1)
                                        {
                                            otherBox.Width += EXTENDED_TILE_BOUND;
                                        }
                                    }

                                    if (this.ExtendTileBoundaryY)
                                    {
                                        if (y <= 0)
                                        {
                                            otherBox.Y -= EXTENDED_TILE_BOUND;
                                            otherBox.Height += EXTENDED_TILE_BOUND;
                                        }
                                        else if (y >= collisionLayer.Height - 1)
                                        {
                                            otherBox.Height += EXTENDED_TILE_BOUND;
                                        }
                                    }

                                    // The body's bottom at the start of the frame was at or above
                                    // the tile's top, meaning it came from above.
                                    bool fellOnTop = (int)Math.Floor(this.IntermediatePosition.Y) + this.CollisionRect.Bottom <= otherBox.Top;

                                    // A fall-through tile collides only on the Y pass of a body
                                    // that is not falling through, and then only if it lands from
                                    // above while not moving up, or if CanGoUpThroughFallThrough
                                    // is off. Any other case skips the tile; on the bottom row of
                                    // the range, a body asking to fall sets wantsToFall, which
                                    // makes later fall-through tiles in the same call skip too.
                                    if ((flag & PlayfieldFlag.FALLTHRU) == PlayfieldFlag.FALLTHRU)
                                    {
                                        if (!((!wantsToFall && !this.FallThru && !this.FellThru && orderFlag) &&
                                            ((diff.Y >= 0 && fellOnTop) || !this.CanGoUpThroughFallThrough)))
                                        {
                                            if (y == yMaxTile)
                                            {
                                                wantsToFall = this.FallThru || this.FellThru;
                                            }

                                            continue;
                                        }
                                    }

                                    // Smallest overlap between the box at origin and the tile, as
                                    // a signed push per axis.
                                    Vector2 intersection = ParisMath.GetMinimumIntersectionDepth(
                                        origin,
                                        box,
                                        Vector2.Zero,
                                        otherBox);

                                    if (intersection != Vector2.Zero)
                                    {
                                        bool collided = false;
                                        SpeedModifer modifier = tile.Modifier;
                                        Vector3 speed = this.Displacement.Speed;

                                        // A push in the same direction as the move means the body
                                        // went past the tile's middle; it is replaced by a push
                                        // out of the near side. Moving right into a 16-pixel tile
                                        // with a depth of +4 gives (16 - 4) × -1 = -12.
                                        if (intersection.X != 0 && Math.Sign(diff.X) == Math.Sign(intersection.X))
                                        {
                                            intersection.X = (otherBox.Width - Math.Abs(intersection.X)) * -Math.Sign(intersection.X);
                                        }

                                        if (intersection.Y != 0 && Math.Sign(diff.Y) == Math.Sign(intersection.Y))
                                        {
                                            // the object was higher up than the tile, so push it up
                                            intersection.Y = (otherBox.Height - Math.Abs(intersection.Y)) * -Math.Sign(intersection.Y);
                                        }

                                        // collided on y-axis
                                        if (orderFlag &&
                                            (flag & PlayfieldFlag.MODIFY_SPEED) == PlayfieldFlag.MODIFY_SPEED &&
                                            !Scene2d.Active.FreezeTileSpeedModifiers && y == yMaxTile && (!modifier.Solid | fellOnTop))
                                        {
                                            // factor in speed
                                            bool left = this.Displacement.Speed.X < 0;
                                            bool up = this.Displacement.Speed.Y < 0;
                                            float multY = up ? modifier.MultUp : modifier.MultDown;

                                            speed.X = speed.X * (left ? modifier.MultLeft : modifier.MultRight);
                                            speed.Y = speed.Y * multY;

                                            // add passive movement
                                            this.PlayfieldPassiveSpeed = new Vector3(left ? modifier.AddLeft : modifier.AddRight, up ? modifier.AddUp : modifier.AddDown, 0);

                                            // shave off tail end of decreasing Y speed to smooth movement
                                            if (multY < 0)
                                            {
                                                if (Math.Abs(speed.Y) < Math.Abs((this.Displacement.MaxSpeed.Y * 0.5f)))
                                                {
                                                    speed.Y = 0;
                                                }
                                                else
                                                {
                                                    origin.Y = origin.Y + box.Y + intersection.Y - this.CollisionRect.Y;
                                                    collided = true;
                                                }
                                            }

                                            this.Displacement.Speed = speed;
                                            collided = true;
                                        }

                                        if (orderFlag)
                                        {
                                            if (!(diff.Y == 0))
                                            {
                                                origin.Y = origin.Y + box.Y + intersection.Y - this.CollisionRect.Y;
                                                collided = true;
                                            }

                                            // A Y push is recorded when larger than the recorded
                                            // one or when it points upward (negative), so landing
                                            // on a floor is always reported.
                                            if ((Math.Abs(intersection.Y) > Math.Abs(this.PlayfieldCollision.Y) || Math.Sign(intersection.Y) < 0) && collided)
                                            {
                                                this._playfieldCollisionType |= flag;
                                                this._playfieldCollision.Y = intersection.Y;
                                            }
                                        }
                                        else
                                        {
                                            // X is resolved only when moving horizontally and the
                                            // tile is not an active non-solid speed tile; such
                                            // tiles, while modifiers are not frozen, let the body
                                            // pass sideways.
                                            if (!(diff.X == 0) && ((flag & PlayfieldFlag.MODIFY_SPEED) != PlayfieldFlag.MODIFY_SPEED || Scene2d.Active.FreezeTileSpeedModifiers ||
                                                                     modifier.Solid))
                                            {
                                                origin.X = origin.X + box.X + intersection.X - this.CollisionRect.X;
                                                collided = true;
                                            }

                                            if (Math.Abs(intersection.X) > Math.Abs(this.PlayfieldCollision.X) && collided)
                                            {
                                                this._playfieldCollisionType |= flag;
                                                this._playfieldCollision.X = intersection.X;
                                            }
                                        }

                                        hit = hit || collided;
                                    }
                                }
                            }
                        }
                    }

                    orderFlag = !orderFlag;
                }
                while (orderFlag);

                delta += step;
            }

            // FellThru stays set until TickFallThru clears it, so the body keeps ignoring
            // fall-through tiles for the rest of the drop.
            if ((this.FallThru || this.FellThru) | wantsToFall)
            {
                this.FellThru = true;
            }

            box = this.CollisionRect;
            // Level-edge clamps work as in the 3D pass and overwrite any tile push recorded on the
            // same axis.
            if (this.CollideWithBoundaryX && (this.CollideWithTiles & PlayfieldFlag.PHYSICALS) != 0)
            {
                if (origin.X + box.Left < 0)
                {
                    this._playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                    float posOffset = -origin.X - box.Left;
                    this._playfieldCollision.X = posOffset;
                    origin.X += posOffset;
                }

                if (origin.X + this.CollisionRect.Right > collisionLayer.Width * collisionLayer.TileScale)
                {
                    this._playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                    float posOffset = -(origin.X + this.CollisionRect.Right - (collisionLayer.Width * collisionLayer.TileScale));
                    this._playfieldCollision.X = posOffset;
                    origin.X += posOffset;
                }
            }

            if (this.CollideWithBoundaryY && (this.CollideWithTiles & PlayfieldFlag.PHYSICALS) != 0)
            {
                if (origin.Y + box.Top < 0)
                {
                    this._playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                    float posOffset = -origin.Y - box.Top;
                    this._playfieldCollision.Y = posOffset;
                    origin.Y += posOffset;
                }

                if (origin.Y + this.CollisionRect.Bottom > collisionLayer.Height * collisionLayer.TileScale)
                {
                    this._playfieldCollisionType |= PlayfieldFlag.PHYSICALS;
                    float posOffset = -(origin.Y + this.CollisionRect.Bottom - (collisionLayer.Height * collisionLayer.TileScale));
                    this._playfieldCollision.Y = posOffset;
                    origin.Y += posOffset;
                }
            }

            // Only X and Y come from the sweep; Z is kept from the current position.
            this.Position = new Vector3(origin.X, origin.Y, this.Position.Z);
            this.IntermediatePosition = this.Position;

            if (this.Owner as IObjectWithBodyComponent is { } objectWithBodyComponent)
                if (objectWithBodyComponent.BodyComponent == this)
                    this.Owner.Position = this.Position;
        }

        /// <summary>
        /// Tests the ray against this body's world box unless a filter excludes it. A ray that hits
        /// the playfield and ignores fall-through skips fall-through bodies. A ray that hits the
        /// playfield also hits bodies of playfield type only when it does not ignore playfield
        /// bodies and its tile mask shares a flag with this body's PlayfieldType. Excluded bodies
        /// return false with a zero intersection.
        /// </summary>
        public bool RayCast(RayCastInfo ray, out Vector2 resultIntersection)
        {
            resultIntersection = Vector2.Zero;

            if (((ray.CollisionMask & CollisionFlag.PLAYFIELD) == 0 || !ray.IgnoreFallThru ||
                 (this.PlayfieldType & PlayfieldFlag.FALLTHRU) == 0) &&
                (!((ray.CollisionMask & CollisionFlag.PLAYFIELD) != 0 && (this.CollisionType & CollisionFlag.PLAYFIELD) != 0) ||
                 !ray.IgnorePlayfieldBodies && (this.PlayfieldType & ray.TileMask) != 0))
            {
                Rectangle rect = this.GetCollisionAtWorldPos();

                return rect.Raycast(ray, out resultIntersection);
            }

            return false;
        }

        /// <summary>
        /// Position is truncated toward zero before the offset is added: X 10.7 with a rect at -4
        /// gives 6.
        /// </summary>
        public virtual Rectangle GetCollisionAtWorldPos()
        {
            Rectangle collisionBox = this.CollisionRect;
            collisionBox.X += (int)this.Position.X;
            collisionBox.Y += (int)this.Position.Y;
            return collisionBox;
        }

        /// <summary>
        /// Draws the world box, shifted up by Z in 3D scenes to match where the body appears, red
        /// while pushed by the playfield and grey otherwise.
        /// </summary>
        public virtual void RenderDebug()
        {
            Renderer renderer = Renderer.Singleton;

            Rectangle rect = GetCollisionAtWorldPos();
            if (Scene2d.Active?.Is3D ?? false)
                rect.Y -= (int)this.Position.Z;

            renderer.DrawRectangle(rect, this.CollidingWithPlayfield ? Color.Red : Color.Gray, 0f, false);
        }

        public void LogDump()
        {
            // Forwards to the displacement, skipping the call when there is none.
            this.Displacement?.LogDump();
        }
    }
}
