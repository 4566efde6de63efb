/*
 * Moves a 2D view across a scene by following a list of target objects, and renders that view into
 * its own render target with a HUD and a fader. UpdatePosition drives each step. It asks
 * UpdateTargetPosition for a destination, which gets a focus point from UpdateGroupTargetPosition
 * and applies a dead zone. ApplyCameraMovement then eases toward that destination axis by axis,
 * eases the follow offset, applies the locked zone and assigns Position, whose setter clamps to
 * the level bounds. ForceReset is shared between these steps: while it is set and the Camera cheat
 * is Off or Unbounded, UpdatePosition snaps instead of easing and then clears it. PostTick
 * separately advances the shake, the HUD and the fader.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CalteRia.Context;
using CalteRia.Data;
using CalteRia.Graphics;
using CalteRia.Graphics.Playfield;
using CalteRia.Physic;
using CalteRia.Scene;
using CalteRia.Scene.HUD;
using System;
using System.Collections.Generic;
using Paris;
using Syriren;

namespace CalteRia.Scene
{
	public class GameCamera2d : GameObject2d
	{
		/// <summary>
		/// Defaults written back by RestoreMovementSettings. ApplyCameraMovement uses them per
		/// axis: the speed restarts at MinSpeed when it reverses, gains Accel per unit of deltaTime
		/// and is capped at MaxSpeed.
		/// </summary>
		public const float CAMERA_MIN_SPEED = 100f;

		public const float CAMERA_MAX_SPEED = 280f;

		public const float CAMERA_ACCEL = 400f;

		/// <summary>
		/// Defaults written back by RestoreFollowSettings. A delay of 0 lets the follow offset
		/// start moving on the first step in which it differs from its destination.
		/// </summary>
		private const float FOLLOW_MAX_SPEED_DEFAULT = 60;
		private const float FOLLOW_ACCEL_DEFAULT = 400f;
		private const float FOLLOW_ADJUST_DELAY_DEFAULT = 0f;

		/// <summary>
		/// Last Camera cheat value seen by PostTick. Reset compares it with Off, so the camera
		/// position is carried over only after PostTick has seen a cheat value other than Off.
		/// </summary>
		private CameraCheatValues _cheatValue = CameraCheatValues.Off;

		/// <summary>
		/// Current shake amplitude per axis. It shrinks linearly so that it reaches zero when the
		/// timer does.
		/// </summary>
		private Vector2 _shake = Vector2.Zero;

		private float _shakeTimer = 0f;

		/// <summary>
		/// Amount removed from the amplitude per unit of time. An amplitude of (8, 4) over a
		/// duration of 0.5 gives (16, 8).
		/// </summary>
		private Vector2 _shakeOffsetPerTick = Vector2.Zero;

		/// <summary>
		/// An empty rectangle means there is no lock. Otherwise ApplyCameraMovement keeps the view
		/// inside the zone, or centred on it when the zone is smaller than the view.
		/// </summary>
		private Rectangle _lockedZone = Rectangle.Empty;

		/// <summary>
		/// Camera position without the follow offset, recorded on each eased step. On a snap it
		/// holds the position as it was before the snap.
		/// </summary>
		private Vector3 _previousPosition = Vector3.Zero;

		/// <summary>
		/// Top-left corner the camera eases toward, without the follow offset. UpdateTargetPosition
		/// writes it, and ApplyCameraMovement and the snap branch of UpdatePosition read it.
		/// </summary>
		protected Vector3 _destPosition = Vector3.Zero;

        /// <summary>
        /// Per-axis scrolling velocity. ApplyCameraMovement reads and writes only X and Y, and the
        /// value carries over between steps.
        /// </summary>
        private Vector3 _speed = Vector3.Zero;

		/// <summary>
		/// Offset requested through FollowOffset. The current offset eases toward it at its own
		/// speed, so offset changes move smoothly on top of the normal follow movement.
		/// </summary>
		private Vector2 _destFollowOffset = Vector2.Zero;
        private Vector2 _currentFollowOffset = Vector2.Zero;
        private Vector2 _followOffsetSpeed = Vector2.Zero;

        /// <summary>
        /// Time spent with the current offset differing from the requested one. The offset starts
        /// moving only once this reaches FollowAdjustDelay, and the timer returns to zero when the
        /// two match.
        /// </summary>
        private float _followAdjustTimer = 0f;

        /// <summary>
        /// While true, UpdatePosition leaves the camera in place and drops any pending ForceReset.
        /// </summary>
        public bool FollowPause { get; set; } = false;

        public List<GameObject2d> Targets { get; private set; } = new();

        /// <summary>
        /// Scratch lists refilled by each non-legacy group update so that no new lists are
        /// allocated per step. The three lists are parallel and share one index per eligible
        /// target.
        /// </summary>
        protected List<Vector2> _tempGroupTargetPositions = new();
		protected List<TargetDirectionFlags> _tempGroupTargetFarPlacements = new();
		protected List<TargetDirectionFlags> _tempGroupTargetNearPlacements = new();
		/// <summary>
		/// Direction chosen by the previous group update. It breaks ties between equal near counts,
		/// so the focus does not flip sides when targets are evenly split.
		/// </summary>
		protected TargetDirectionFlags _groupTargetDirection = TargetDirectionFlags.None;
		/// <summary>
		/// Focus point computed by UpdateGroupTargetPosition and read by UpdateTargetPosition and
		/// RenderDebug. An axis keeps its old value when no direction is chosen on it.
		/// </summary>
		protected Vector2 _groupTargetPosition = Vector2.Zero;

        public GameCamera2d()
		{
			MustFrameActor = null;
			Size = Vector2.Zero;
			Zoom = 1f;
			Fader = new ColorFadeFX();
            // Outside editor mode the first Reset starts a black fade. Size keeps Vector2.Zero
            // when no Renderer exists yet.
            StartFadedOut = !ContextManager.Singleton.EditorMode;
			RenderProjection = Matrix.Identity;
			ForceReset = true;
			UseLastVerticalDelta = false;
			HUD = null;

			FollowMaxSpeed = FOLLOW_MAX_SPEED_DEFAULT;
			FollowAccel = FOLLOW_ACCEL_DEFAULT;

            ShakeOffset = Vector2.Zero;
            CameraType = CameraStyle.Horizontal;
			if (Renderer.Singleton != null)
			{
				Size = Renderer.Singleton.ScreenSize;
			}
        }

		/// <summary>
		/// Property of the camera zoom, in editor mode only.
		/// </summary>
		private float _zoom = 1f;

		/// <summary>
		/// Outside editor mode every assigned value is replaced by 1, so in game Size / Zoom equals
		/// Size.
		/// </summary>
		public float Zoom
		{
			get
			{
				return _zoom;
			}
			set
			{
				_zoom = ContextManager.Singleton.EditorMode ? value : 1f;
			}
		}

		/// <summary>
		/// When this is false, UpdatePosition performs no movement and only clears ForceReset.
		/// Subclasses may add further conditions.
		/// </summary>
		public virtual bool DoFollow => Targets.Count > 0;

		public override bool IsTickedWhenNotReady => true;

		public override bool ShouldGameSync => true;

		/// <summary>
		/// Read by AddTarget to decide whether the first target added after a forced spawn snaps
		/// the camera.
		/// </summary>
		public virtual bool ForceResetOnSingleTarget => true;

		public bool StartFadedOut
        {
            get;
            set;
        }

        public FadeFX Fader { get; private set; }

		public RenderTarget2D RenderTarget { get; private set; }

		public Viewport RenderViewport { get; private set; }

		public Matrix RenderProjection { get; private set; }

		public bool ForceReset { get; set; }

		public bool UseLastVerticalDelta { get; set; }

		public float LastVerticalDelta { get; set; }

		public bool DisableCameraShake { get; set; }

		public bool DisableAutoForceReset {  get; set; }

        public override bool NeedsVisibilityCheck => false;

		/// <summary>
		/// Before the active scene has started, assigning the offset runs UpdatePosition(0) at
		/// once. A zero deltaTime takes the snap branch there, so the camera lands on the new
		/// offset immediately instead of easing.
		/// </summary>
		public Vector2 FollowOffset
		{
			get { return _destFollowOffset; }
			set 
			{ 
				_destFollowOffset = value;
                if (!Scene2d.Active.Started) UpdatePosition(0);
			}
		}
		/// <summary>
		/// Offset actually applied this step, which trails FollowOffset while it eases.
		/// </summary>
		public Vector2 CurrentFollowOffset { get => _currentFollowOffset; }

		public float FollowMaxSpeed { get; set; }

		public float FollowAccel { get; set; }

		public float FollowAdjustDelay { get; set; }

		/// <summary>
		/// As with FollowOffset, setting the zone before the scene starts re-runs
		/// UpdatePosition(0). The zone itself is applied only on eased steps, inside
		/// ApplyCameraMovement.
		/// </summary>
		public Rectangle LockedZone
		{
			get { return _lockedZone; }
			set 
			{ 
				_lockedZone = value;
                if (!Scene2d.Active.Started) UpdatePosition(0);
			}
		}

        public Viewport RenderView { get; private set; }

        public GameHUD HUD { get; set; }

		public Vector2 Size { get; private set; }

		/// <summary>
		/// Centre of the visible area in world units. Position (100, 50) with Size 320x180 and Zoom
		/// 1 gives (260, 140).
		/// </summary>
		public Vector2 CenterPos { get => Position2D + Size / Zoom / 2; }

		public override Vector3 Position
		{
			get
			{
				return base.Position;
			}
			set
			{
				Vector3 previousPosition = Position;
				// A jump of more than half the game resolution on either axis is treated as a
				// teleport: with a 320-wide resolution, moving X by 161 sets ForceReset so the
				// next UpdatePosition snaps. With DisableAutoForceReset set, such a jump clears
				// ForceReset instead.
				if (Math.Abs(previousPosition.X - value.X) > (EngineSettings.Singleton.GameResolution.X / 2f) ||
					Math.Abs(previousPosition.Y - value.Y) > (EngineSettings.Singleton.GameResolution.Y / 2f))
				{
					this.ForceReset = !DisableAutoForceReset;
				}

				// Every assignment, including the eased ones from ApplyCameraMovement, passes
				// through the level-bounds clamp.
				Vector3 position = ClampPositionToBoundaries(value, ForceReset ? value : previousPosition);

				base.Position = position;
			}
		}

        public override bool ShouldSerializePosition => false;

        public GameObject2d MustFrameActor { get; set; }

        public bool IsShaking => _shakeTimer > 0;

        /// <summary>
        /// Activating registers the camera with the active scene unless it is already listed.
        /// Deactivating drops all targets and unregisters the camera when a scene exists.
        /// </summary>
        public override bool Active
        {
            get
            {
                return base.Active;
            }
            set
            {
                base.Active = value;
                if (value)
                {
                    if (!Scene2d.Active.GameCameras.Contains(this))
                    {
                        Scene2d.Active.AddCamera(this);
                    }
                }
                else
                {
                    Targets.Clear();
					if (Scene2d.Active != null)
					{
						Scene2d.Active.RemoveCamera(this);
					}
                }
            }
        }

        public Vector2 ShakeOffset { get; private set; }

        public float MinSpeed { get; set; }

		public float MaxSpeed { get; set; }

		public float Accel { get; set; }

		public CameraStyle CameraType { get; set; }

		public Vector2? CustomDeadZone { get; set; }

        public virtual bool ShouldDoCollision => false;

        public virtual bool UseLegacyCameraAveraging => true;

        /// <summary>
        /// Returns the previous size so that a caller can put it back afterwards.
        /// </summary>
        public Vector2 SetScreenSize(Vector2 v)
        {
            Vector2 result = Size;
            Size = v;
            return result;
        }

        public override void Init()
        {
            Position2D = Vector2.Zero;
            base.Init();
        }

        /// <summary>
        /// Mandatory before starting a scene.
        /// Clear all references, but preserve the camera position,
        /// which can also be set before a scene starting to perform a warp.
        /// </summary>
        public override void Reset()
        {
            // The position is read before base.Reset so it can be put back afterwards when the
            // Camera cheat is neither Off nor Unbounded.
            Vector3 position = Position;

            // From here on the method returns the follow state, shake, lists and settings to their
            // defaults.
            base.Reset();

            if (_cheatValue != CameraCheatValues.Off &&
                CheatManager.Singleton.GetValue(Syriren.Cheats.Camera) != (int)CameraCheatValues.Off &&
                CheatManager.Singleton.GetValue(Syriren.Cheats.Camera) != (int)CameraCheatValues.Unbounded)
            {
                Position = position;
            }

            Targets.Clear();

            _shake = Vector2.Zero;
            _shakeTimer = 0f;
            _shakeOffsetPerTick = Vector2.Zero;

            _lockedZone = Rectangle.Empty;

            _previousPosition = Vector3.Zero;

			_destPosition = Vector3.Zero;

            _speed = Vector3.Zero;

			_destFollowOffset = Vector2.Zero;
            _currentFollowOffset = Vector2.Zero;
            _followOffsetSpeed = Vector2.Zero;

			_followAdjustTimer = 0;

			_tempGroupTargetPositions = new List<Vector2>();
			_tempGroupTargetFarPlacements = new List<TargetDirectionFlags>();
			_tempGroupTargetNearPlacements = new List<TargetDirectionFlags>();
			_groupTargetDirection = TargetDirectionFlags.None;
			_groupTargetPosition = Vector2.Zero;

			ShakeOffset = Vector2.Zero;
			RestoreMovementSettings();
			RestoreFollowSettings();
			CustomDeadZone = null;
			// With the cheat Off or Unbounded, an immediate UpdatePosition(0) is attempted.
			// Targets were cleared above, so with the base DoFollow that call only clears
			// ForceReset again.
			if (CheatManager.Singleton.GetValue(Syriren.Cheats.Camera) == (int)CameraCheatValues.Off || CheatManager.Singleton.GetValue(Syriren.Cheats.Camera) == (int)CameraCheatValues.Unbounded)
			{
				ForceReset = true;
				UseLastVerticalDelta = false;
				UpdatePosition(0f);
			}

            // The flag is consumed here, so only the first Reset after StartFadedOut is set starts
            // black. Every other Reset resets the fader.
            if (StartFadedOut) Fader.StartFade(0, Color.Black);
            else Fader.Reset();
            StartFadedOut = false;
        }

		public void RestoreMovementSettings()
		{
			MinSpeed = CAMERA_MIN_SPEED;
			MaxSpeed = CAMERA_MAX_SPEED;
			Accel = CAMERA_ACCEL;
		}

		public void RestoreFollowSettings()
		{
			FollowMaxSpeed = FOLLOW_MAX_SPEED_DEFAULT;
			FollowAccel = FOLLOW_ACCEL_DEFAULT;
			FollowAdjustDelay = FOLLOW_ADJUST_DELAY_DEFAULT;
		}

		/// <summary>
		/// Called after user has quit a scene.
		/// </summary>
		public override void Uninit()
		{
			// The target is disposed so that the next StartRender creates a new one with the
			// current size.
			if (RenderTarget != null)
			{
				RenderTarget.Dispose();
				RenderTarget = null;
			}

			Targets.Clear();
            HUD = null;

            base.Uninit();
		}

		public override void PostTick(float deltaTime)
		{
			// PostTick scales its own copy of deltaTime by the scene's SpeedRatio: with a ratio of
			// 0.5, a step of 0.016 becomes 0.032. Shake, HUD and fader all use the scaled value.
			deltaTime /= Scene2d.Active.SpeedRatio;
			base.Tick(deltaTime);

			// The cheat value is only cached here. Reset reads the cached value.
			if (_cheatValue != (CameraCheatValues)CheatManager.Singleton.GetValue(Syriren.Cheats.Camera))
			{
				_cheatValue = (CameraCheatValues)CheatManager.Singleton.GetValue(Syriren.Cheats.Camera);
			}

            UpdateCameraShake(deltaTime);

            if (HUD != null) HUD.Tick(deltaTime);
            Fader.Tick(deltaTime);
		}

		/// <summary>
		/// Entry point for camera movement. It is called with 0 from the setters, AddTarget and
		/// Reset to place the camera at once, and with a real deltaTime to ease.
		/// </summary>
		public virtual void UpdatePosition(float deltaTime = 0f)
		{
			deltaTime /= Scene2d.Active.SpeedRatio;

			// The Locked cheat, a pause, or DoFollow being false freezes the camera. Clearing
			// ForceReset here means a snap that was requested during the freeze is dropped rather
			// than deferred.
			if (CheatManager.Singleton.GetValue(Syriren.Cheats.Camera) == (int)CameraCheatValues.Locked || FollowPause || !DoFollow)
			{
				ForceReset = false;
			}
			else
			{
				// The destination is refreshed before the snap check, so a snap uses this step's
				// targets.
				UpdateTargetPosition(deltaTime, ForceReset);

				// A zero deltaTime counts as a snap request. Snapping needs the cheat to be Off or
				// Unbounded, and every other cheat value always eases.
				if ((ForceReset || deltaTime == 0)
					&& (CheatManager.Singleton.GetValue(Syriren.Cheats.Camera) == (int)CameraCheatValues.Off
					|| CheatManager.Singleton.GetValue(Syriren.Cheats.Camera) == (int)CameraCheatValues.Unbounded))
				{
					_previousPosition = Position;
					// The Position setter still clamps the snapped value to the level bounds. The
					// current offset jumps to the requested one, so no offset easing remains
					// afterwards.
					Position = _destPosition + _destFollowOffset.ToVector3();
					ForceReset = false;
					_currentFollowOffset = _destFollowOffset;
				}
				else
				{
					ApplyCameraMovement(deltaTime);
				}

			}
		}

		/// <summary>
		/// The position is clamped to [0, level size - visible size], where the visible size is
		/// Size / Zoom minus twice the scene offset. A level 1600 wide with a 320 view allows X in
		/// [0, 1280]. A level smaller than the view pins that axis to 0. Nothing is clamped when
		/// the Camera cheat is Unbounded or no playfield is loaded.
		/// </summary>
		protected virtual Vector3 ClampPositionToBoundaries(Vector3 position, Vector3 previousPosition)
		{
			if (CheatManager.Singleton.GetValue(Syriren.Cheats.Camera) != (int)CameraCheatValues.Unbounded)
			{
				if (Scene2d.Active != null && Scene2d.Active.Playfield != null)
				{
					// The visible world area shrinks by the scene offset on both sides before it
					// is compared with the level size. The level size comes from the collision
					// layer's tile count times its tile scale.
					Vector2 worldSize = Size / Zoom;
					worldSize.X -= Scene2d.Active.Offset.X * 2;
					worldSize.Y -= Scene2d.Active.Offset.Y * 2;

					TileLayer mainLayer = Scene2d.Active.Playfield.CollisionLayer;
					Vector2 totalLevelSize = mainLayer.Size * mainLayer.TileScale;
					Vector2 clampSize = new Vector2();
					clampSize.X = Math.Max(0, totalLevelSize.X - worldSize.X);
					clampSize.Y = Math.Max(0, totalLevelSize.Y - worldSize.Y);
					position.X = ParisMath.Clamp(position.X, 0, clampSize.X);
					position.Y = ParisMath.Clamp(position.Y, 0, clampSize.Y);
					// Z is forced to 0 whenever clamping applies.
					position.Z = 0;
				}
			}
			return position;
		}

        /// <summary>
        /// Must be called between BeginSingleTargetRender and EndCameraRender.
        /// </summary>
        public void RenderWipeTransition()
        {
            if (HUD != null)
            {
                HUD.StartRender();
                HUD.RenderSecondaryView();
                HUD.StopRender();
            }
        }

        /// <summary>
        /// Must be called between BeginSingleTargetRender and EndCameraRender.
        /// </summary>
        public override void RenderHUD()
        {
            // The fader is drawn after HUD.Render but before RenderOverDrapes, so a fade covers
            // the HUD while the over-drapes layer stays visible above it.
            if (HUD != null)
            {
                HUD.StartRender();
                HUD.Render();
            }
            Fader.Render(Vector2.Zero, Size / Zoom);
            if (HUD != null)
            {
                HUD.RenderOverDrapes();
                HUD.StopRender();
            }
        }

		public void RenderHUDWrapped()
		{
            if (HUD != null)
            {
                HUD.RenderWrapped();
            }
        }
        

        /// <summary>
        /// Start to render with this camera.
        /// Must then call Render<Objects> methods, then EndCameraRender()
        /// </summary>
        public void StartRender(int cameraID)
		{
			// The render target covers Size / Zoom in world units. A 320x180 Size at Zoom 2 gives
			// a 160x90 target.
			Vector2 sceneZone = Size / Zoom;
			Vector2 sceneZonePos = Vector2.Zero;
            int heightOffset = 0;

			// The target is recreated only when the sizes differ, so repeated calls reuse it. The
			// viewport and projection are rebuilt together with it.
			if (RenderTarget == null || RenderTarget.Width != (int)sceneZone.X || RenderTarget.Height != (int)sceneZone.Y)
			{
				RenderTarget = new RenderTarget2D(
					Renderer.Singleton.GraphicsDevice, (int)sceneZone.X, (int)sceneZone.Y, false,
					SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
				RenderViewport = new Viewport((int)sceneZonePos.X, (int)sceneZonePos.Y, (int)sceneZone.X, (int)sceneZone.Y);
				// Orthographic projection with top 0 and bottom equal to the height, so Y grows
				// downward in pixel units. The Z scale of -1 flips depth.
				RenderProjection = Matrix.CreateOrthographicOffCenter(
						0, 
						sceneZone.X, 
						sceneZone.Y, 
						heightOffset, 
						0, 1) * Matrix.CreateScale(1f, 1f, -1f);
			}
		}

        /// <summary>
        /// Tests overlap by comparing the distance between centres with half of the summed sizes.
        /// With Size 320 and a 32-wide rectangle, maxDist.X is 176, so a rectangle centred 170
        /// units away still counts as in view. maxDist uses Size without Zoom.
        /// </summary>
        public bool InView(Rectangle rect)
        {
            Point objectPos = rect.Center;
            Point cameraCenterPos = GetScreenZone().Center;

            float distX = (objectPos.X - cameraCenterPos.X);
            float distY = (objectPos.Y - cameraCenterPos.Y);

            Vector2 maxDist = (Size + new Vector2(rect.Width, rect.Height)) / 2;
            if (Math.Abs(distX) > maxDist.X || Math.Abs(distY) > maxDist.Y)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The viewport is kept in device pixels scaled by GameScale, while Size stays in game
        /// units. At scale 3, a width of 320 becomes a viewport 960 wide.
        /// </summary>
        public void SetRenderView(int x, int y, int width, int height)
        {
            float scale = Renderer.Singleton.GameScale;
            Viewport view = RenderView;

            view.X = (int)(x * scale);
            view.Y = (int)(y * scale);
            view.Width = (int)(width * scale);
            view.Height = (int)(height * scale);
            RenderView = view;

            Size = new Vector2(width, height);
        }

		public void ApplyCameraShake(Vector2 initialCameraShake, float duration)
		{
			// A duration of 0 or less, or shakes being disabled, clears any running shake instead
			// of starting one.
			if (duration > 0f && !DisableCameraShake)
			{
				_shakeTimer = duration;
				_shake = initialCameraShake;
				_shakeOffsetPerTick = _shake / duration;
				ShakeOffset = initialCameraShake;
			}
			else
			{
				ClearCameraShake();
			}
		}

        private void UpdateCameraShake(float deltaTime)
        {
            if (_shakeTimer > 0f && !DisableCameraShake)
            {
                // The amplitude shrinks by its per-time rate, and a new random offset is picked
                // within plus or minus the amplitude. The int casts truncate it, so an amplitude
                // of 3.7 shakes within 3.
                _shakeTimer -= deltaTime;
                if (_shakeTimer > 0f)
                {
                    _shake -= _shakeOffsetPerTick * deltaTime;
                    ShakeOffset = ParisMath.GetRandom(new Rectangle((int)-_shake.X, (int)-_shake.Y, (int)(_shake.X * 2), (int)(_shake.Y * 2)));
                }
            }
            else
            {
                // Reached once the timer has run out or shakes are disabled. The last random
                // offset therefore remains for the one call in which the timer crosses zero.
                ClearCameraShake();
            }
        }

        public void ClearCameraShake()
		{
			ShakeOffset = Vector2.Zero;
            _shakeTimer = 0f;
        }

        /// <summary>
        /// Returns the average between all current Targets.
        /// </summary>
        /// <returns></returns>
        public Vector2 GetAverageTargetsPosition()
		{
			// Seeded with CenterPos, which is returned unchanged when no target is active and
			// camera-targetable.
			Vector2 min = CenterPos;
			Vector2 max = CenterPos;
			bool initialized = false;

			foreach (GameObject2d target in Targets)
			{
				if (!target.Active || !target.ShouldCameraTarget) continue;

				// Each target point is the follow position or the object position, plus the centre
				// of the collision rectangle when there is a body. In a 3D scene the floor height
				// is subtracted from Y.
				Vector3 targetPos = target.CameraFollowPosition ?? target.Position;
				RigidBody targetPhy = target is IObjectWithBodyComponent e ? e.BodyComponent : null;
				if (targetPhy != null) targetPos += targetPhy.CollisionRect.Center.ToVector3();
				Vector2 targetPlanarPos = targetPos.ToVector2();
				if (Scene2d.Active.Is3D && targetPhy != null) targetPlanarPos.Y -= targetPhy.FloorHeight;
				if (targetPlanarPos.X < min.X || !initialized) min.X = targetPlanarPos.X;
				if (targetPlanarPos.Y < min.Y || !initialized) min.Y = targetPlanarPos.Y;
				if (targetPlanarPos.X > max.X || !initialized) max.X = targetPlanarPos.X;
				if (targetPlanarPos.Y > max.Y || !initialized) max.Y = targetPlanarPos.Y;
				initialized = true;
			}

			// This is the midpoint of the bounding box, not the mean: targets at X 100, 120 and
			// 300 give 200.
			return (max + min) / 2;
		}

		public Vector2 GetGroupTargetPosition()
			=> _groupTargetPosition;

		protected virtual void UpdateGroupTargetPosition(float deltaTime, bool reset)
        {
            // The legacy path uses the bounding-box midpoint and ignores deltaTime and reset.
            if (UseLegacyCameraAveraging)
            {
                _groupTargetPosition = GetAverageTargetsPosition();
                return;
            }

            // Thresholds in world units around the view centre. Far means more than 192
            // horizontally or 48 vertically from it. If the group's bounding box is wider than 288
            // or taller than 144, that axis stops steering.
            int farHorz = 192;
            int nearHorz = 144;
            int farVert = 48;
            int nearVert = 48;

            int maxSpreadHorz = 288;
            int maxSpreadVert = 144;

            Vector2 midPos = CenterPos.GetFloor();

            int farLefts = 0;
            int nearRights = 0;
            int farUps = 0;
            int nearDowns = 0;

            int farRights = 0;
            int nearLefts = 0;
            int farDowns = 0;
            int nearUps = 0;

            _tempGroupTargetPositions.Clear();
			_tempGroupTargetFarPlacements.Clear();
			_tempGroupTargetNearPlacements.Clear();

			// On reset the previous direction is forgotten, so ties are no longer broken toward
			// the old side.
			if (reset)
            {
                _groupTargetDirection = TargetDirectionFlags.None;
            }

            Vector2 pMin = midPos;
			Vector2 pMax = midPos;
            int activeTargets = 0;

            foreach (var target in Targets)
			{
				if (!target.Active || !target.ShouldCameraTarget) continue;

				Vector3 targetPos = target.CameraFollowPosition ?? target.Position;
				RigidBody targetPhy = target is IObjectWithBodyComponent e ? e.BodyComponent : null;
				if (targetPhy != null) targetPos += targetPhy.CollisionRect.Center.ToVector3();
				Vector2 targetPlanarPos = targetPos.ToVector2();
				if (Scene2d.Active.Is3D && targetPhy != null) targetPlanarPos.Y -= targetPhy.FloorHeight;
                targetPlanarPos = ParisMath.GetRound(targetPlanarPos);

                TargetDirectionFlags farPlacement = TargetDirectionFlags.None;
                TargetDirectionFlags nearPlacement = TargetDirectionFlags.None;
                if (targetPlanarPos.X < midPos.X - farHorz)
                {
                    farPlacement |= TargetDirectionFlags.Left;
                    farLefts++;
                }
              	if (targetPlanarPos.X > midPos.X + farHorz)
                {
                    farPlacement |= TargetDirectionFlags.Right;
                    farRights++;
                }
				if (targetPlanarPos.Y < midPos.Y - farVert)
				{
					farPlacement |= TargetDirectionFlags.Up;
					farUps++;
				}
				if (targetPlanarPos.Y > midPos.Y + farVert)
				{
					farPlacement |= TargetDirectionFlags.Down;
					farDowns++;
				}

				// A near flag marks the side a target does not rule out. A target within 144 of
				// the centre is both near-left and near-right, and a far target always carries the
				// near flag of its own side.
				if (targetPlanarPos.X < midPos.X + nearHorz || (farPlacement & TargetDirectionFlags.Left) != 0)
				{
					nearPlacement |= TargetDirectionFlags.Left;
					nearLefts++;
				}
				if (targetPlanarPos.X > midPos.X - nearHorz || (farPlacement & TargetDirectionFlags.Right) != 0)
				{
					nearPlacement |= TargetDirectionFlags.Right;
					nearRights++;
				}
				if (targetPlanarPos.Y < midPos.Y + nearVert || (farPlacement & TargetDirectionFlags.Up) != 0)
				{
					nearPlacement |= TargetDirectionFlags.Up;
					nearUps++;
				}
				if (targetPlanarPos.Y > midPos.Y - nearVert || (farPlacement & TargetDirectionFlags.Down) != 0)
				{
					nearPlacement |= TargetDirectionFlags.Down;
					nearDowns++;
				}

				_tempGroupTargetFarPlacements.Add(farPlacement);
				_tempGroupTargetNearPlacements.Add(nearPlacement);
				_tempGroupTargetPositions.Add(targetPlanarPos);

				if (targetPlanarPos.X < pMin.X || activeTargets == 0) pMin.X = targetPlanarPos.X;
				if (targetPlanarPos.X > pMax.X || activeTargets == 0) pMax.X = targetPlanarPos.X;
				if (targetPlanarPos.Y < pMin.Y || activeTargets == 0) pMin.Y = targetPlanarPos.Y;
				if (targetPlanarPos.Y > pMax.Y || activeTargets == 0) pMax.Y = targetPlanarPos.Y;

				activeTargets++;
			}

			if (activeTargets > 0)
			{
				// When the group is spread too wide, every horizontal count is zeroed, so no
				// horizontal direction can be chosen and X keeps its old value. Vertical counts
				// are zeroed only when the width is within the limit.
				if (Math.Abs(pMax.X - pMin.X) > maxSpreadHorz)
				{
					farLefts = 0;
					farRights = 0;

					nearLefts = 0;
					nearRights = 0;
				}
				else if (Math.Abs(pMax.Y - pMin.Y) > maxSpreadVert)
                {
					farUps = 0;
                    farDowns = 0;

					nearUps = 0;
					nearDowns = 0;
				}
			}

            TargetDirectionFlags farDirection = TargetDirectionFlags.None;
            // Left wins with more near-lefts than near-rights, or on a tie when Left was chosen
            // last time, and only if no target is far right. Example: centre X 500 with targets at
            // 300 and 560. The target at 300 is far-left and near-left, and the one at 560 is near
            // on both sides. That gives 2 near-lefts against 1 near-right, so Left is chosen.
            if (nearLefts > 0 && (nearLefts > nearRights || nearRights > 0 && nearLefts >= nearRights && (_groupTargetDirection & TargetDirectionFlags.Left) != 0) && farRights == 0)
            {
                farDirection |= TargetDirectionFlags.Left;
            }
            if (nearRights > 0 && (nearRights > nearLefts || nearLefts > 0 && nearRights >= nearLefts && (_groupTargetDirection & TargetDirectionFlags.Right) != 0) && farLefts == 0)
            {
                farDirection |= TargetDirectionFlags.Right;
            }

            TargetDirectionFlags vertDirection = TargetDirectionFlags.None;
            // Only one vertical direction survives. Down is tested second and replaces Up when
            // both pass.
            if (nearUps > 0 && (nearUps > nearDowns || nearUps == nearDowns && (_groupTargetDirection & TargetDirectionFlags.Up) != 0) && farDowns == 0)
                vertDirection = TargetDirectionFlags.Up;
            if (nearDowns > 0 && (nearDowns > nearUps || nearDowns == nearUps && (_groupTargetDirection & TargetDirectionFlags.Down) != 0) && farUps == 0)
                vertDirection = TargetDirectionFlags.Down;

            pMin = midPos;
            pMax = midPos;
            int farItems = 0;
            int vertItems = 0;
            // Second pass: the bounding box covers only targets whose placement includes the
            // chosen direction. In the example both targets carry Left, so X spans 300 to 560 and
            // the focus X becomes 430.
            for (int i = 0; i < _tempGroupTargetPositions.Count; i++)
			{
                Vector2 targetPos = _tempGroupTargetPositions[i];
                TargetDirectionFlags farPlacement = _tempGroupTargetFarPlacements[i];
                TargetDirectionFlags nearPlacement = _tempGroupTargetNearPlacements[i];
                TargetDirectionFlags allPlacement = nearPlacement | farPlacement;

                if (farDirection != TargetDirectionFlags.None && (allPlacement & farDirection) != 0)
				{
					if (targetPos.X < pMin.X || farItems == 0) pMin.X = targetPos.X;
					if (targetPos.X > pMax.X || farItems == 0) pMax.X = targetPos.X;
					farItems++;
				}
				if (vertDirection != TargetDirectionFlags.None && (allPlacement & vertDirection) != 0)
				{
					if (targetPos.Y < pMin.Y || vertItems == 0) pMin.Y = targetPos.Y;
					if (targetPos.Y > pMax.Y || vertItems == 0) pMax.Y = targetPos.Y;
					vertItems++;
				}
			}

			Vector2 mid = (pMax + pMin) / 2;

            _groupTargetDirection = vertDirection | farDirection;

			// On reset both axes are written even with no direction. With no matching targets,
			// pMin and pMax stay at midPos, so the focus becomes the view centre.
			if ((farDirection != TargetDirectionFlags.None && farItems > 0) || reset) _groupTargetPosition.X = mid.X;
			if ((vertDirection != TargetDirectionFlags.None && vertItems > 0) || reset) _groupTargetPosition.Y = mid.Y;
		}

		protected virtual void UpdateTargetPosition(float deltaTime, bool reset)
		{
			// In editor mode the destination is left untouched.
			if (!ContextManager.Singleton.EditorMode)
			{
				// Distances are measured from the position without the follow offset, so that
				// offset does not push the dead zone around.
				Vector3 previous = Position - _currentFollowOffset.ToVector3();
				Vector3 dest = previous;

				if (Targets.Count > 0)
				{
					Vector2 screenSize = Size / Zoom;
                    Vector2 halfScreenSize = screenSize / 2;
                    halfScreenSize.X -= Scene2d.Active.Offset.X;

                    UpdateGroupTargetPosition(deltaTime, reset);
                    // dist is the top-left corner that would put the rounded focus point at the
                    // centre of the screen, with only the horizontal scene offset taken into
                    // account.
                    Vector3 dist = (ParisMath.GetRound(_groupTargetPosition) - halfScreenSize).ToVector3();

					Vector2 deadZoneSize = (CameraType == CameraStyle.Horizontal ? EngineSettings.Singleton.CameraDeadzoneHorizontal : EngineSettings.Singleton.CameraDeadzoneVertical);
                    if (CustomDeadZone.HasValue) deadZoneSize = CustomDeadZone.Value;
                    // The destination changes only when the focus leaves the dead zone, and then
                    // just enough to put it on the zone's edge. With a dead zone of 16, previous X
                    // 100 and dist X 130, the gap of 30 exceeds 16 and the destination X becomes
                    // 114.
                    if (dist.X - previous.X < -deadZoneSize.X)
					{
						dest.X = dist.X + deadZoneSize.X;
					}
					else if (dist.X - previous.X > deadZoneSize.X)
					{
						dest.X = dist.X - deadZoneSize.X;
					}

					// One-shot mode: the vertical gap recorded by the last normal update is
					// reapplied exactly, ignoring the dead zone, and the flag is cleared.
					if (UseLastVerticalDelta)
					{
						dest.Y = dist.Y - LastVerticalDelta;
						UseLastVerticalDelta = false;
					}
					else
					{
						float delta = dist.Y - previous.Y;
						if (delta < -deadZoneSize.Y)
						{
							dest.Y = dist.Y + deadZoneSize.Y;
						}
						else if (delta > deadZoneSize.Y)
						{
							dest.Y = dist.Y - deadZoneSize.Y;
						}

						// The gap is recorded on every normal update, including updates where the
						// focus stays inside the dead zone.
						LastVerticalDelta = delta;
					}
				}

				// With no targets, dest equals the current position without offset, so the camera
				// eases to where it already is.
				if (_destPosition != dest)
				{
					_destPosition = dest;
				}
			}
		}

        /// <summary>
        /// Must be called after RenderObject calls, because the shader parameters are flushed after when render ends.
        /// </summary>
        public override void RenderDebug()
		{
			base.RenderDebug();

			var r = Renderer.Singleton;

			Vector2 screenSize = Size / Zoom;

			// Debug overlays draw only when the ShowDebugInfo cheat is set to Camera.
			if (CheatManager.Singleton.GetValue(Syriren.Cheats.ShowDebugInfo) != (int)DebugInfoValues.Camera)
			{
				return;
			}

			if (Targets.Count <= 0)
			{
				r.DrawTextAligned(
					0,
					Position2D + screenSize / 2,
					"NO TARGET",
					Color.Red, Color.Black,
					Renderer.Alignment.Centered);

				return;
			}

			Vector2 deadZoneSize = (CameraType == CameraStyle.Horizontal ? EngineSettings.Singleton.CameraDeadzoneHorizontal : EngineSettings.Singleton.CameraDeadzoneVertical);
            if (CustomDeadZone.HasValue) deadZoneSize = CustomDeadZone.Value;
            // The dead zone is laid out around the screen centre in view space and then moved by
            // Position into world space.
            Rectangle deadZone = new Rectangle(
                (int)(screenSize.X / 2 - deadZoneSize.X),
                (int)(screenSize.Y / 2 - deadZoneSize.Y),
                (int)deadZoneSize.X * 2,
                (int)deadZoneSize.Y * 2);
			deadZone.Offset(Position.ToPoint());
			r.DrawRectangle(deadZone, Color.Red, 0, false);

			Vector2 target = GetGroupTargetPosition();

			// Lines are drawn from each target's Position2D, not from the adjusted points that
			// went into the focus calculation.
			foreach (GameObject2d actor in Targets) r.DrawLine(actor.Position2D, target, 1, Color.Red, 0);
			r.DrawCircle(target, 2, Color.Red, 0);

			r.DrawText(
				0,
				Position2D + screenSize / 2,
				(target - Position2D).ToString(),
				Color.Red, Color.Black);

			r.DrawText(
				0,
				Position2D.Offset(20, Renderer.Singleton.ScreenSize.Y - 40),
				string.Format("Speed : {0:0.00}, {1:0.00}", _speed.X, _speed.Y),
				Color.Yellow, Color.Black);
			r.DrawText(
				0,
				Position2D.Offset(20, Renderer.Singleton.ScreenSize.Y - 30),
				string.Format("Dest : {0:0.00}, {1:0.00}", _destPosition.X, _destPosition.Y),
				Color.Yellow, Color.Black);
			r.DrawText(
				0,
				Position2D.Offset(20, Renderer.Singleton.ScreenSize.Y - 20),
				string.Format("Target : {0:0.00}, {1:0.00}", target.X, target.Y),
				Color.Yellow, Color.Black);
			r.DrawText(
				0,
				Position2D.Offset(20, Renderer.Singleton.ScreenSize.Y - 10),
				string.Format("Zone : {0}", LockedZone),
				Color.Yellow, Color.Black);
		}

		private void ApplyCameraMovement(float deltaTime)
		{
			Vector2 screenSize = Size / Zoom;

			Vector3 previous = Position - _currentFollowOffset.ToVector3();
			Vector3 dest = previous;

			// Index 0 is X and 1 is Y, so X is always settled before Y.
			for (int i = 0; i < 2; ++i)
			{
				if (ForceReset && (CheatManager.Singleton.GetValue(Syriren.Cheats.Camera) == (int)CameraCheatValues.Off || CheatManager.Singleton.GetValue(Syriren.Cheats.Camera) == (int)CameraCheatValues.Unbounded))
				{
					dest.SetItem(i, _destPosition.GetItem(i));
				}
				else
				{
					// first X then Y
					float moveDirection = Math.Sign(_destPosition.GetItem(i) - dest.GetItem(i));

					// Reversing resets the speed to MinSpeed in the new direction before
					// acceleration is added, so the camera does not keep drifting the wrong way.
					// Moving in the same direction keeps the speed carried over from earlier
					// steps.
					if (moveDirection != 0.0f)
					{
						// only change direction to the opposite side of the movement 
						// if the speed vector is already going in some direction
						if (_speed.GetItem(i) != 0.0f && moveDirection != Math.Sign(_speed.GetItem(i)))
						{
							_speed.SetItem(i, MinSpeed * moveDirection);
						}
					}

					// From rest with Accel 400 and deltaTime 0.016, the speed becomes 6.4 and the
					// camera moves 0.1024 this step.
					_speed.SetItem(i, _speed.GetItem(i) + moveDirection * deltaTime * Accel);
					_speed.SetItem(i, ParisMath.Clamp(_speed.GetItem(i), -MaxSpeed, MaxSpeed));

					// The scroll-only cheats zero the speed on the other axis. That axis then
					// holds still, apart from the snap when it is within 1 unit.
					if (i == 0 && CheatManager.Singleton.GetValue(Syriren.Cheats.Camera) == (int)CameraCheatValues.VerticalScrollOnly)
					{
						_speed.X = 0;
					}
					else if (i == 1 && CheatManager.Singleton.GetValue(Syriren.Cheats.Camera) == (int)CameraCheatValues.HorizontalScrollOnly)
					{
						_speed.Y = 0;
					}

					dest.SetItem(i, dest.GetItem(i) + _speed.GetItem(i) * deltaTime);

					// check if we need to stop
					float sign = _destPosition.GetItem(i) - dest.GetItem(i);
					// An overshoot, or being within 1 unit, lands exactly on the destination. This
					// also pins the axis in place when there was no direction to move in.
					if (Math.Sign(sign) != moveDirection || Math.Abs(sign) <= 1)
					{
						dest.SetItem(i, _destPosition.GetItem(i));
					}
				}
			}

            // Follow offset smooth move.
            if (_currentFollowOffset != _destFollowOffset)
            {
				_followAdjustTimer += deltaTime;
				if (_followAdjustTimer >= FollowAdjustDelay)
				{
					for (int i = 0; i < 2; ++i)
					{
						float moveDirection = Math.Sign(_destFollowOffset.GetItem(i) - _currentFollowOffset.GetItem(i));
						if (moveDirection != 0.0f)
						{
							// Unlike the camera speed, an offset speed that points the wrong way
							// is mirrored rather than reset to a minimum.
							if (_followOffsetSpeed.GetItem(i) != 0.0f && moveDirection != Math.Sign(_followOffsetSpeed.GetItem(i)))
							{
								_followOffsetSpeed.SetItem(i, _followOffsetSpeed.GetItem(i) * -1);
							}
						}
						// A FollowAccel of 0 makes the offset move at FollowMaxSpeed at once.
						if (FollowAccel != 0f)
						{
							_followOffsetSpeed.SetItem(i, _followOffsetSpeed.GetItem(i) + moveDirection * deltaTime * FollowAccel);
						}
						else
						{
							_followOffsetSpeed.SetItem(i, FollowMaxSpeed * moveDirection);
						}
						_followOffsetSpeed.SetItem(i, ParisMath.Clamp(_followOffsetSpeed.GetItem(i), -FollowMaxSpeed, FollowMaxSpeed));
						_currentFollowOffset.SetItem(i, _currentFollowOffset.GetItem(i) + _followOffsetSpeed.GetItem(i) * deltaTime);
						// Passing the requested offset snaps onto it, which also ends the easing.
						if (Math.Sign(_destFollowOffset.GetItem(i) - _currentFollowOffset.GetItem(i)) != moveDirection)
						{
							_currentFollowOffset.SetItem(i, _destFollowOffset.GetItem(i));
						}
					}
				}
			}
            else
            {
				_followAdjustTimer = 0;
				for (int i = 0; i < 2; ++i)
				{
                    // With the offsets equal, the leftover offset speed decays by FollowAccel per
                    // unit of time.
                    _followOffsetSpeed.SetItem(i, _followOffsetSpeed.GetItem(i) - (Math.Sign(_followOffsetSpeed.GetItem(i)) * deltaTime * FollowAccel));
                }
            }

			// store the new value
			_previousPosition = previous;

			// set final position
			dest += _currentFollowOffset.ToVector3();

			// The locked zone is applied after the follow offset, so it constrains the final view.
			// It is ignored when the Camera cheat is Unbounded.
			if (!_lockedZone.IsEmpty && CheatManager.Singleton.GetValue(Syriren.Cheats.Camera) != (int)CameraCheatValues.Unbounded)
			{
				if (_lockedZone.Width < screenSize.X)
				{
					// A zone narrower than the view centres the view on it: a zone at X 1000 that
					// is 200 wide, with a 320-wide view, gives X 940.
					dest.X = _lockedZone.X + _lockedZone.Width * 0.5f - screenSize.X * 0.5f;
				}
				else
				{
					if (dest.X < _lockedZone.X)
					{
						dest.X = _lockedZone.X;
					}
					else if (dest.X + screenSize.X > _lockedZone.Right)
					{
						dest.X = _lockedZone.Right - screenSize.X;
					}
				}

				if (_lockedZone.Height < screenSize.Y)
				{
					dest.Y = _lockedZone.Y + _lockedZone.Height * 0.5f - screenSize.Y * 0.5f;
				}
				else
				{
					if (dest.Y < _lockedZone.Y)
					{
						dest.Y = _lockedZone.Y;
					}
					else if (dest.Y + screenSize.Y > _lockedZone.Bottom)
					{
						dest.Y = _lockedZone.Bottom - screenSize.Y;
					}
				}
			}

			// clamp the camera inside the boundaries when its in normal mode
			Position = dest;
		}

		/// <summary>
		/// Restart from the current aiming target.
		/// </summary>
		public void AddTarget(GameObject2d target)
		{
            if (target == null) return;
            // Null targets and duplicates are ignored, so each target counts once in the group
            // calculations.
            if (Targets.Contains(target)) return;

            Targets.Add(target);

            // The first target added after a forced spawn position has been set makes the camera
            // snap straight to it.
            if (ForceResetOnSingleTarget && Targets.Count == 1 && Scene2d.ForcedSpawnPos != Vector3.Zero)
			{
				ForceReset = true;
				UpdatePosition(0);
			}

			if (Targets.Count == 1)
			{
				// A first target more than one full resolution away from the camera's top-left
				// corner also triggers a snap, unless automatic resets are disabled.
				if (Math.Abs(target.Position.X - Position.X) > EngineSettings.Singleton.GameResolution.X ||
					Math.Abs(target.Position.Y - Position.Y) > EngineSettings.Singleton.GameResolution.Y)
				{
					if (!DisableAutoForceReset)
					{
						ForceReset = true;
						UpdatePosition(0f);
					}
				}
			}
		}

        public void RemoveTarget(GameObject2d target)
        {
			if (target == null) return;
			// Removing a target does not move the camera. The next UpdatePosition regroups the
			// remaining targets.
			Targets.Remove(target);
        }

        public Rectangle GetScreenZone()
		{
			// The visible world rectangle, with its position and size truncated to integers.
			return new Rectangle((int)Position.X, (int)Position.Y, (int)(Size.X / Zoom), (int)(Size.Y / Zoom));
		}

		public Rectangle GetCollisionBounds()
		{
			return GetScreenZone();
		}

        public override string GetEditorTexture()
        {
            return "Editor\\Objects\\Camera";
        }

        public enum CameraStyle
        {
            Horizontal = 0,
            Vertical = 1,
        }

        /// <summary>
        /// Directions combine as bit flags, and All is the four directions together.
        /// </summary>
        [Flags]
        public enum TargetDirectionFlags
        {
            None = 0,
            Left = 1,
            Right = 2,
            Up = 4,
            Down = 8,
            All = 15,
        }
    }
}
