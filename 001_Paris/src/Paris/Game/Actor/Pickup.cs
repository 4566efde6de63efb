/*
 * A collectible world item run by a three-state machine. In Idle it advances the idle flash timer
 * and tests the scene's players against its own pickup zone and depth. On a hit it either enters
 * Collected (on the authority) or shakes when CanPickup refuses. Collected stops all motion, plays
 * the sound and VO, and after a short flash the authority sends DoPickup; ProcessMessage then
 * calls CompletePickup, which applies ApplyPickupEffect once and may despawn. NPCs carry the item
 * with HoldItem and ThrowItem, and the held status and target player travel in
 * WritePacket/ReadPacket.
 */
using Engine = CalteRia;
namespace Paris.Game.Actor
{
    /// <summary>
    /// Represents a simple pickup that the player can collect. Support classes:
    /// - <see cref="Game.Data.CharacterInfo.PickupVO"/>
    /// </summary>
    public class Pickup : Engine.Actor2d,
        Engine.Scene.IAutoScrollObject,
        IHeldItem,
        Engine.Physic.IObjectWithBodyComponent
    {
        /// <summary>
        /// State IDs are cast to byte for the FSM, so Idle, Collected and HeldByNPC are 0, 1 and 2,
        /// and Count follows as 3.
        /// </summary>
        protected enum States : int
        {
            Idle = 0,
            Collected = 1,
            HeldByNPC = 2,

            Count,
        }

        /// <summary>
        /// Whether this pickup is affected by gravity (falls down onto the nearest collision) or not.
        /// </summary>
        [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.DescriptionAttribute("Whether this pickup is affected by gravity (falls down onto the nearest collision) or not.")]
        [global::System.ComponentModel.Category("Class")]
        public bool UseGravity { get; set; }

        /// <summary>
        /// The collection zone for this pickup must be enabled for the player to be able to collect it.
        /// This is useful in cases where this pickup must be manually enabled, dispersed or, generally,
        /// when complex conditions must be satisfied before the player can collect it.
        /// </summary>
        public bool PickupDisabled { get; set; } = false;

        /// <summary>
        /// If <see langword="true"/>, <see cref="PickupDisabled"/> will be set to <see langword="false"/> as soon as
        /// this object lands on a playfield tile.
        /// </summary>
        /// <remarks>
        /// This is typically set when this pickup is "thrown" in the air during gameplay.
        /// </remarks>
        public bool DisablePickupUntilLanding { get; set; } = false;

        /// <summary>
        /// Passed to the collecting player's CharacterInfo.PlayPickupVO when the Collected state is
        /// entered, and only if that player has CharacterInfo.
        /// </summary>
        [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Description("Vo selection to play.")]
        [global::System.ComponentModel.Category("Class")]
        public Data.CharacterInfo.PickupVO PickupVO { get; set; }

        /// <summary>
        /// Zone where this pickup can be collected, in the XZ plane.
        /// </summary>
        [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Description("Zone where this pickup can be collected, in the XZ plane.")]
        [global::System.ComponentModel.Category("Class")]
        public Microsoft.Xna.Framework.Rectangle ClassPickupZone { get; set; } = new(-8, -8, 16, 16);

        /// <summary>
        /// Zone where this pickup can be collected, in the XZ plane.
        /// </summary>
        /// <remarks>
        /// By default, this is equal to the value of <see cref="ClassPickupZone"/>. However, child classes can
        /// override this with custom conditions (e.g., using <see cref="PickupDisabled"/>).
        /// </remarks>
        public virtual Microsoft.Xna.Framework.Rectangle PickupZone => ClassPickupZone;

        /// <summary>
        /// Range of Y values where this pickup can be collected.
        /// </summary>
        [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Description("Range of Y values where this pickup can be collected.")]
        [global::System.ComponentModel.Category("Class")]
        public Engine.Types.Range ClassPickupDepth { get; set; } = new(-8, 8);

        /// <summary>
        /// Range of Y values where this pickup can be collected.
        /// </summary>
        /// <remarks>
        /// By default, this is equal to the value of <see cref="ClassPickupDepth"/>. However, child classes can
        /// override this with custom conditions (e.g., using <see cref="PickupDisabled"/>).
        /// </remarks>
        public virtual Engine.Types.Range PickupDepth => ClassPickupDepth;

        /// <summary>
        /// Checked by ShouldRenderFlash while not in Collected; when false, no idle flash is drawn
        /// regardless of the timer.
        /// </summary>
        [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Description("Can the pickup flash during its idle animation?")]
        [global::System.ComponentModel.Category("Class")]
        public bool CanFlashDuringIdle { get; set; } = true;

        /// <summary>
        /// When true, the flash is drawn on every frame spent in Collected, which lasts at least
        /// FLASH_COLLECT_DURATION before DoPickup is sent.
        /// </summary>
        [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Description("Can the pickup flash during its collect state?")]
        [global::System.ComponentModel.Category("Class")]
        public bool CanFlashDuringCollect { get; set; } = true;

        /// <summary>
        /// Played once from the Collected constructor.
        /// </summary>
        [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Description("Sound played on pickup.")]
        [global::System.ComponentModel.Category("Sounds")]
        public Engine.Audio.SoundID PickupSound { get; set; } = new();

        /// <summary>
        /// When false, CompletePickup still applies the effect but never calls Despawn, so the
        /// object stays in the scene after collection.
        /// </summary>
        [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Description("Hide the object on pickup.")]
        [global::System.ComponentModel.Category("Class")]
        public bool KillOnPickup { get; set; } = true;

        /// <inheritdoc/>
        public override bool ShouldGameSync => true;

        /// <summary>
        /// Idle flash cycle: the timer is taken modulo 4 s, and the flash is visible for 0.016 s at
        /// the start of each cycle and again 0.1 s later, giving a double blink every 4 seconds.
        /// </summary>
        private const float FLASH_IDLE_DELAY = 4.0f;
        private const float FLASH_IDLE_DURATION = 0.016f;
        private const float FLASH_IDLE_REPEAT_DELAY = 0.1f;
        /// <summary>
        /// One tenth of a second spent in Collected before the authority sends DoPickup.
        /// </summary>
        private const float FLASH_COLLECT_DURATION = 1 / 10.0f;

        /// <summary>
        /// Palette index handed to Animator.Render when drawing the flash over the current frame.
        /// </summary>
        [Engine.GameObjectAttributes(Engine.GameObjectAttributes.PropertyScope.Instance)]
        [global::System.ComponentModel.Description("")]
        [global::System.ComponentModel.Category("Class")]
        public int FlashPalette { get; set; } = 1;

        /// <summary>
        /// Shake state: _shook blocks repeated shakes during one refused contact, _shakeTimer
        /// counts down from SHAKE_DURATION, and _shakeDirection is the angle of the offset.
        /// </summary>
        private bool _shook = false;
        private float _shakeTimer = 0.0f;
        private float _shakeDirection = 0.0f;
        private float _flashIdleTimer = 0.0f;
        /// <summary>
        /// A shake lasts 0.5 s, oscillates as sin(timer * 30), and peaks at 3 units of offset.
        /// </summary>
        private const float SHAKE_DURATION = 0.5f;
        private const float SHAKE_SPEED = 30.0f;
        private const float SHAKE_INTENSITY = 3.0f;

        /// <inheritdoc/>
        public override Engine.NetworkRole Role => Engine.System.Networking.NetworkManagerBase.Singleton.IsHost ? Engine.NetworkRole.Authority : Engine.NetworkRole.SimulatedProxy;

        /// <summary>
        /// Player that collected this pickup.
        /// </summary>
        protected Player? _targetPlayer = null;

        /// <summary>
        /// Lets CompletePickup apply the effect with no target player; set by ForcePickup and by
        /// the DoPickup message value.
        /// </summary>
        protected bool IsAnynymousPickup { get; private set; }

        /// <summary>
        /// Whether the reward effect has been applied.
        /// </summary>
        protected bool _hasApplied = false;

        /// <inheritdoc/>
        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Restores a pooled or respawned pickup: clears flags, timers and the target, reconfigures
        /// the body, then enters Idle.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // Reset pickup settings
            PickupDisabled = false;
            IsAnynymousPickup = false;

            // Render
            _flashIdleTimer = 0.0f;

            // Collection
            _shook = false;
            _shakeTimer = 0.0f;
            _shakeDirection = 0.0f;
            _targetPlayer = null;
            _hasApplied = false;

            // Gravity is applied only along Z, and only when UseGravity is set; otherwise
            // acceleration and max speed are zero, so the pickup stays where it was placed.
            if (BodyComponent != null)
            {
                BodyComponent.Displacement.Acceleration = Microsoft.Xna.Framework.Vector3.UnitZ
                    * (UseGravity ? Game.Data.GameSettings.Singleton.GravityAcceleration : 0.0f);
                BodyComponent.Displacement.MaxSpeed = Microsoft.Xna.Framework.Vector3.UnitZ
                    * (UseGravity ? Game.Data.GameSettings.Singleton.GravityMaxSpeed : 0.0f);
                // The body collides only with PIT and FLOOR tiles, and the PICKUP bit is cleared
                // from its own collision mask.
                BodyComponent.CollideWithTiles =
                    Engine.Physic.PlayfieldFlag.PIT
                    | Engine.Physic.PlayfieldFlag.FLOOR;
                BodyComponent.CollisionMask &= ~Engine.Physic.CollisionFlag.PICKUP;
            }

            // SetState rather than ChangeState, so the state is set directly during reset.
            _fsm.SetState((byte)States.Idle);
        }

        /// <inheritdoc/>
        protected override void AddStates()
        {
            base.AddStates();

            // Registration order must match the States enum values 0, 1 and 2, which the rest of
            // the class uses as state IDs.
            _fsm.AddState(new global::Paris.System.FSM.FSM.State(StateIdle));
            _fsm.AddState(new global::Paris.System.FSM.FSM.State(StateCollected));
            _fsm.AddState(new global::Paris.System.FSM.FSM.State(StateHeldByNPC));
        }

        /// <inheritdoc/>
        public override void ProcessMessage(Engine.ParisObject sender, int messageType, Engine.Messaging.MessageExtraInfo? param)
        {
            base.ProcessMessage(sender, messageType, param);

            switch (messageType)
            {
                // Sent by the authority from StateCollected once the flash time has passed; a
                // value of 1 marks an anonymous pickup, so the effect still applies with no target
                // player.
                case (int)GameNetworkMessageType.DoPickup:
                {
                    // Update player
                    IsAnynymousPickup = (param as Engine.Messaging.IntNetworkMessageExtraInfo)!.Value == 1;
                    CompletePickup();

                    break;
                }

                default:
                    break;
            }
        }

        /// <inheritdoc/>
        public override void LoseFocus()
        {
            base.LoseFocus();

            // Only a pickup already claimed by a player (target set) is finished here, so losing
            // focus doesn't cancel a collection in progress.
            if (Active && _targetPlayer != null)
            {
                CompletePickup();
            }
        }

        /// <inheritdoc/>
        public override void Despawn()
        {
            // Completes a claimed pickup before despawning; canDespawn is false because
            // CompletePickup would otherwise call Despawn again from inside Despawn.
            if (Active && _targetPlayer != null)
            {
                CompletePickup(false);
            }

            base.Despawn();
        }

        /// <summary>
        /// Force this pickup to be collected; typically called by a script.
        /// </summary>
        public void ForcePickup()
        {
            // Only the authority changes state; the target is cleared and the anonymous flag set,
            // so CompletePickup still calls ApplyPickupEffect without a player.
            if (HasAuthority)
            {
                _targetPlayer = null;
                IsAnynymousPickup = true;
                _fsm.ChangeState((byte)States.Collected);
            }
        }

        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);

            // Fix "collision with same Z value as player" issue
            if (BodyComponent != null && BodyComponent.PlayfieldCollision.Z < 0 && BodyComponent.Displacement.Speed.Z < 0)
            {
                BodyComponent.Displacement.Speed = ParisMath.WithZ(BodyComponent.Displacement.Speed, 0);
            }
        }

        /// <summary>
        /// Determines if the flash should be rendered.
        /// </summary>
        protected bool ShouldRenderFlash()
        {
            // COLLECTED
            if (_fsm.IsInState((byte)States.Collected))
            {
                // In Collected the flash is drawn every frame, not blinked.
                if (CanFlashDuringCollect)
                {
                    return true;
                }
            }

            // IDLE
            else if (CanFlashDuringIdle)
            {
                // Example: with _flashIdleTimer at 8.105, the timer is 0.105, which falls in the
                // second window [0.1, 0.116), so the flash is drawn.
                float timer = _flashIdleTimer % FLASH_IDLE_DELAY;

                return (0.0f <= timer && timer < FLASH_IDLE_DURATION)
                    || (FLASH_IDLE_REPEAT_DELAY <= timer
                        && timer < (FLASH_IDLE_REPEAT_DELAY + FLASH_IDLE_DURATION));
            }

            return false;
        }

        /// <inheritdoc/>
        public override void Render()
        {
            base.Render();

            // The flash is skipped in editor mode, so the editor shows only the base sprite.
            if (Engine.Context.ContextManager.Singleton.EditorMode)
            {
                return;
            }

            // Check for flash
            if (ShouldRenderFlash())
            {
                RenderFlash();
            }
        }

        /// <summary>
        /// Renders the flash.
        /// </summary>
        protected virtual void RenderFlash()
        {
            // Redraws the current animation frame at the same render priority with FlashPalette,
            // over the normal sprite drawn by base.Render.
            Animator.Render(this.GetRenderPriority(), Animator.CurrentAnimationID, Animator.CurrentFrameID, FlashPalette, Microsoft.Xna.Framework.Color.White);
        }

        /// <summary>
        /// Renders the collision boxes.
        /// </summary>
        protected virtual void RenderBoxes()
        {
            Microsoft.Xna.Framework.Vector2 pickupGamePosition = ParisMath.To2D(Position);

            // Draws the Class* values, not the overridable PickupZone/PickupDepth, so subclass
            // overrides don't show here.
            Microsoft.Xna.Framework.Rectangle pickupZone = ClassPickupZone;
            Engine.Types.Range pickupDepth = ClassPickupDepth;

            // Cyan box: the zone's horizontal extent with the depth range vertically. For a 2D
            // position of (100, 50) and the default zone and depth, it starts at (92, 42) and is
            // pickupDepth.Spread tall.
            Engine.Graphics.Renderer.Singleton.DrawRectangle(new(
                    (int)pickupGamePosition.X + pickupZone.X,
                    (int)pickupGamePosition.Y + (int)pickupDepth.Min,
                    pickupZone.Width,
                    (int)pickupDepth.Spread
                ),
                Microsoft.Xna.Framework.Color.Cyan, 0.0f, false
            );
            // Magenta box: the XZ zone placed against the top of the depth range. With the
            // defaults and a position of (100, 50), y = 50 + 8 + 8 - 16 = 50, giving (92, 50, 16,
            // 16).
            Engine.Graphics.Renderer.Singleton.DrawRectangle(new(
                    (int)pickupGamePosition.X + pickupZone.X,
                    (int)pickupGamePosition.Y + (int)pickupDepth.Max - pickupZone.Y - pickupZone.Height,
                    pickupZone.Width,
                    pickupZone.Height
                ),
                Microsoft.Xna.Framework.Color.Magenta, 0.0f, false
            );
        }

        /// <inheritdoc/>
        public override void RenderDebug()
        {
            base.RenderDebug();
            RenderBoxes();
        }

        /// <inheritdoc/>
        public override void RenderEditor()
        {
            base.RenderEditor();

            if (Selected)
            {
                RenderBoxes();
            }
        }

        /// <inheritdoc/>
        public override bool CanNetworkChangeToState(byte newState)
        {
            // The held state never arrives as a plain state change; it comes through the held flag
            // in ReadPacket, which calls HoldItem and so also sets Link and disables the body.
            if (newState == (byte)States.HeldByNPC)
            {
                return false;
            }

            return base.CanNetworkChangeToState(newState);
        }

        /// <inheritdoc/>
        public override void WritePacket(global::System.IO.BinaryWriter packetWriter, bool forGameSync)
        {
            // Packet layout is: held flag, the holder reference only when held, then the target
            // player reference, then base data. ReadPacket reads in exactly this order.
            bool IsHeldByNPC = _fsm.IsInState((byte)States.HeldByNPC);

            packetWriter.Write(IsHeldByNPC);
            if (IsHeldByNPC)
            {
                Engine.NetworkHelper.WriteGORef(packetWriter, Link);
            }

            Engine.NetworkHelper.WriteGORef(packetWriter, _targetPlayer);

            base.WritePacket(packetWriter, forGameSync);
        }

        /// <inheritdoc/>
        public override bool ReadPacket(global::System.IO.BinaryReader packetReader, bool forGameSync)
        {
            bool IsHeldByNPC = packetReader.ReadBoolean();
            if (IsHeldByNPC)
            {
                Engine.GameObject2d? playerRef = Engine.NetworkHelper.ReadGORef(packetReader);

                // HoldItem links to the holder, disables the body and enters HeldByNPC on this
                // peer.
                HoldItem(playerRef!);
            }
            else
            {
                // When the packet says it is no longer held, only Link is cleared here.
                if (_fsm.IsInState((byte)States.HeldByNPC))
                {
                    Link = null;
                }
            }

            // Returns null if the reference isn't a Player, which leaves the pickup unclaimed on
            // this peer.
            _targetPlayer = Engine.NetworkHelper.ReadGORef(packetReader) as Player;

            return base.ReadPacket(packetReader, forGameSync);
        }

        /// <summary>
        /// Validates if this pickup can be collected by the specified player.
        /// </summary>
        public virtual bool CanPickup(Player player)
        {
            // Base pickups accept any overlapping player; subclasses refuse some players, which
            // makes the pickup shake instead.
            return true;
        }

        /// <summary>
        /// Completes the collection process and applies the effect.
        /// </summary>
        protected void CompletePickup(bool canDespawn = true)
        {
            // _hasApplied makes the effect and the TotalPickupsCollected increment happen at most
            // once, even though CompletePickup can be reached from DoPickup, LoseFocus and
            // Despawn.
            if (!_hasApplied)
            {
                if (_targetPlayer != null)
                {
                    ++_targetPlayer.TotalPickupsCollected;
                }

                // With no target and no anonymous flag, nothing is applied, but _hasApplied is
                // still set and the despawn still happens.
                if (_targetPlayer != null || IsAnynymousPickup)
                {
                    ApplyPickupEffect();
                }

                _hasApplied = true;
            }

            if (KillOnPickup && canDespawn)
            {
                Despawn();
            }
        }

        /// <summary>
        /// Applies the collect reward.
        /// </summary>
        protected virtual void ApplyPickupEffect()
        {
        }

        /// <summary>
        /// Callback for when a Npc holds this item.
        /// </summary>
        public void HoldItem(Engine.GameObject2d owner)
        {
            // The body is disabled so physics no longer moves the item while Link ties it to its
            // owner.
            Link = owner;
            BodyComponent!.Enabled = false;

            _fsm.ChangeState((byte)States.HeldByNPC);
        }

        /// <summary>
        /// Callback for when a Npc throws this item.
        /// </summary>
        public void ThrowItem(Microsoft.Xna.Framework.Vector3 acceleration, Microsoft.Xna.Framework.Vector3 speed, Microsoft.Xna.Framework.Vector3 maxSpeed)
        {
            // Give back control to the pickup
            Link = null;
            // Restores physics with the thrower's motion values, and keeps the pickup
            // uncollectable until StateIdle sees it land on the playfield.
            BodyComponent!.Enabled = true;
            BodyComponent!.Displacement.Enabled = true;
            BodyComponent.Displacement.Acceleration = acceleration;
            BodyComponent.Displacement.Speed = speed;
            BodyComponent.Displacement.MaxSpeed = maxSpeed;
            PickupDisabled = true;
            DisablePickupUntilLanding = true;

            _fsm.ChangeState((byte)States.Idle);
        }

        #region States
        protected virtual void StateIdle(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case global::Paris.System.FSM.FSM.StateStep.Constructor:
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Tick:
                {
                    // The flash timer advances even while pickup is disabled, so the idle blink
                    // continues while the item is airborne.
                    _flashIdleTimer += deltaTime;

                    // Whether to re-enable pickup after landing
                    if (BodyComponent!.HasCollidedWithPlayfieldOnZ && DisablePickupUntilLanding)
                    {
                        PickupDisabled = false;
                        DisablePickupUntilLanding = false;
                    }

                    // A disabled pickup skips both the shake animation and the player overlap
                    // test.
                    if (PickupDisabled)
                    {
                        break;
                    }

                    // Shake timer
                    if (_shakeTimer > 0.0f)
                    {
                        _shakeTimer -= deltaTime;
                        // The amplitude fades as the timer runs down. At 0.25 s left, the factor
                        // 0.25/0.5 = 0.5 gives half of SHAKE_INTENSITY, and the offset is sin(7.5)
                        // times that along _shakeDirection; Z is kept.
                        float deltaIntensity = ParisMath.Lerp(0.0f, SHAKE_INTENSITY, _shakeTimer / SHAKE_DURATION);
                        float offsetLength = (float)global::System.Math.Sin(_shakeTimer * SHAKE_SPEED) * deltaIntensity;
                        AnimationOffset =
                            ParisMath.WithZ(ParisMath.Vector3FromAngle(_shakeDirection) * offsetLength, AnimationOffset.Z);
                        if (_shakeTimer <= 0.0f)
                        {
                            _shakeTimer = 0.0f;
                            // Multiplying by UnitZ zeroes X and Y, so the shake leaves only the
                            // original Z offset behind.
                            AnimationOffset *= Microsoft.Xna.Framework.Vector3.UnitZ;
                        }
                    }

                    // Stays true unless a player overlaps the pickup, so _shook resets only once
                    // no one is touching it (or the toucher is moving) and the current shake has
                    // ended.
                    bool mayShake = true;
                    foreach ((_, Engine.GameObject.IPlayer player) in Scene!.Players)
                    {
                        Player p = (player as Player)!;

                        if (p.BodyComponent != null)
                        {
                            // Player positions
                            Microsoft.Xna.Framework.Vector2 playerGamePosition = ParisMath.To2D(p.Position);
                            Microsoft.Xna.Framework.Rectangle playerHitZone = ParisMath.OffsetExt(p.BodyComponent.CollisionRect, playerGamePosition);
                            float playerEffectiveZY = p.Position.Y;
                            // The player's depth range is the game-wide collection depth shifted
                            // to the player's Y; the pickup's own range is PickupDepth shifted to
                            // its Y.
                            Engine.Types.Range playerEffectiveZ = Data.GameSettings.Singleton.PlayerPickupCollectionDepth.Offset(playerEffectiveZY);

                            // Self positions
                            Microsoft.Xna.Framework.Vector2 pickupGamePosition = ParisMath.To2D(Position);
                            Microsoft.Xna.Framework.Rectangle pickupZone = ParisMath.OffsetExt(PickupZone, pickupGamePosition);
                            float pickupEffectiveZY = Position.Y;
                            Engine.Types.Range pickupDepth = PickupDepth.Offset(pickupEffectiveZY);

                            // Intersection test
                            bool intersection = ParisMath.IntersectHitboxes(
                                playerHitZone, playerEffectiveZY, playerEffectiveZ,
                                pickupZone, pickupEffectiveZY, pickupDepth
                            );

                            // If intersection, try to collect
                            if (intersection)
                            {
                                mayShake = false;

                                if (CanPickup(p))
                                {
                                    // Non-authority peers only detect the overlap; the claim and
                                    // state change come from the authority. Both return, skipping
                                    // the remaining players and the _shook reset.
                                    if (HasAuthority)
                                    {
                                        _targetPlayer = p;
                                        _fsm.ChangeState((byte)States.Collected);
                                    }

                                    return;
                                }
                                else
                                {
                                    if (!_shook)
                                    {
                                        Microsoft.Xna.Framework.Vector2 playerSpeed = ParisMath.ToVector2(p.BodyComponent.Displacement.Speed);

                                        // If the player is moving, the shake angle is their
                                        // movement angle turned by a random 90°–135° to either
                                        // side; if the player is standing still, the angle is
                                        // fully random.
                                        _shakeDirection =
                                            playerSpeed != Microsoft.Xna.Framework.Vector2.Zero
                                            ? (ParisMath.Angle(playerSpeed)
                                                + (ParisMath.GetRandom() < 0.5 ? -1 : 1)
                                                * ((float)ParisMath.GetRandom() * (float)global::System.Math.PI / 4.0f + (float)global::System.Math.PI / 2.0f))
                                            : ((float)ParisMath.GetRandom() * (float)global::System.Math.PI * 2.0f);
                                        
                                        _shakeTimer = SHAKE_DURATION;
                                        _shook = true;
                                    }
                                    else
                                    {
                                        // Fix shaking after speed fix
                                        Microsoft.Xna.Framework.Vector3 speed = p.BodyComponent.Displacement.Speed;

                                        // A refused player who keeps moving re-allows a shake once
                                        // the current one ends, instead of shaking only once per
                                        // contact.
                                        if (speed.X != 0 || speed.Y != 0)
                                        {
                                            mayShake = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (mayShake && _shakeTimer <= 0.0f)
                    {
                        _shook = false;
                    }

                    break;
                }
                case global::Paris.System.FSM.FSM.StateStep.Render:
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Destructor:
                {
                    // Leaving Idle resets the blink cycle and drops any shake offset, including
                    // its Z component.
                    _flashIdleTimer = 0.0f;
                    AnimationOffset = Microsoft.Xna.Framework.Vector3.Zero;

                    break;
                }
                default:
                    break;
            }
        }

        protected virtual void StateCollected(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case global::Paris.System.FSM.FSM.StateStep.Constructor:
                    // Motion and tile collision are cleared so the item stays in place during the
                    // collect flash; _localTimer measures that flash.
                    _localTimer = 0.0f;
                    BodyComponent!.Displacement.Acceleration = Microsoft.Xna.Framework.Vector3.Zero;
                    BodyComponent.Displacement.Speed = Microsoft.Xna.Framework.Vector3.Zero;
                    BodyComponent.Displacement.MaxSpeed = Microsoft.Xna.Framework.Vector3.Zero;
                    BodyComponent.CollideWithTiles = Engine.Physic.PlayfieldFlag.NONE;
                    Engine.Audio.AudioManager.Singleton.PlaySound(PickupSound);
                    if (_targetPlayer != null && _targetPlayer.CharacterInfo != null)
                    {
                        _targetPlayer.CharacterInfo.PlayPickupVO(PickupVO);
                    }
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Tick:
                    // Only the authority counts time, and the check before incrementing means
                    // DoPickup is sent exactly once when the timer first reaches 0.1 s.
                    if (HasAuthority && _localTimer < FLASH_COLLECT_DURATION)
                    {
                        _localTimer += deltaTime;
                        if (_localTimer >= FLASH_COLLECT_DURATION)
                        {
                            SendMessage(this, (int)GameNetworkMessageType.DoPickup, new Engine.Messaging.IntNetworkMessageExtraInfo(IsAnynymousPickup ? 1 : 0), true, true);
                        }
                    }
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Render:
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Destructor:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// No per-step behaviour; while held, the item's position follows Link and its body stays
        /// disabled until ThrowItem.
        /// </summary>
        protected void StateHeldByNPC(global::Paris.System.FSM.FSM.StateStep stateStep, float deltaTime)
        {
            switch (stateStep)
            {
                case global::Paris.System.FSM.FSM.StateStep.Constructor:
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Tick:
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Render:
                    break;
                case global::Paris.System.FSM.FSM.StateStep.Destructor:
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Engine.Scene.IAutoScrollObject
        /// <summary>
        /// The pickup takes part in auto-scroll, may be despawned outside it, and spawns from the
        /// scroll edge, moving at the engine-wide pickup speed factor.
        /// </summary>
        public bool CanAutoScroll => true;

        public bool CanDespawnOutsideAutoScroll => true;

        public bool ShouldSpawnFromAutoScrollEdge => true;

        public float AutoScrollSpeedFactor => Engine.Data.EngineSettings.Singleton.AutoScrollPickupScrollSpeedFactor;
        #endregion
    }
}
