using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Scene;

namespace Paris.Game.Effects;

/// <summary>
/// Handles shadow rendering for character entities.
/// Supports multiple shadow types and animation states.
/// </summary>
public class ShadowRenderer
{
	/// <summary>
	/// LevelDefault is never drawn as such: every use goes through GetEffectiveShadowType, which
	/// turns it into Reticle or Silhouette.
	/// </summary>
	public enum ShadowTypes
	{
		LevelDefault,       // Uses level setting to determine default shadow type
		Silhouette,         // Darkened copy of the character sprite (original behavior)
		Blob,               // Blob animation
		Reticle,            // Target reticle animation
		None                // No shadow
	}

	public enum ShadowAnimationStates
	{
		Idle,
		Death
	}

	#region Animation Constants

	// Shadow blob animation path and names
	public const string SHADOW_BLOB_PATH = "2d\\Animations\\FX\\Proto_shadow\\Proto_shadow";
	public const string SHADOW_BLOB_IDLE_ANIM = "Idle";
	public const string SHADOW_BLOB_DEATH_ANIM = "Idle";

	// Shadow reticle animation path and names
	public const string SHADOW_RETICLE_PATH = "2d\\Animations\\FX\\FlyingPosition\\FlyingPosition";
	public const string SHADOW_RETICLE_IDLE_ANIM = "Active";
	public const string SHADOW_RETICLE_DEATH_ANIM = "Death";

	// Shadow silhouette scale (on the height i.e. Y axis)
	public const float SHADOW_SILHOUETTE_SCALE_RATIO = 0.25f;

	// Shadow reticle and blob animation extra scale when object is too far from the ground
	public const float SHADOW_EXTRA_SCALE_MID_AIR_RATIO = 0.75f;
	/// <summary>
	/// Compared with the height above the clamped floor. At 20 or more, blob and silhouette shadows
	/// shrink by the 0.75 ratio.
	/// </summary>
	public const int SHADOW_MID_AIR_THRESHOLD_Z = 20;

	// Shadow silhouette vertical offset. Influenced by both displacement offset and displacement ratio with altitude.
    public const float SHADOW_PIVOT_Y_DISPLACEMENT = 4;
    /// <summary>
    /// With this ratio at 0, the silhouette's extra vertical offset stays a fixed 4 px at any
    /// altitude.
    /// </summary>
    public const float SHADOW_Z_DISPLACEMENT_RATIO = 0f;

	#endregion

	#region Runtime

	private Vector3 _objectPosition;
	private float _floorHeight;
	private Vector2 _shadowPosition;
	private ShadowAnimationStates _shadowAnimationState = ShadowAnimationStates.Idle;

	private AnimatedObject2d _blobAnimator = null;

	public bool Visible { get; set; } = true;

	#endregion

	#region Properties

	public ShadowTypes ShadowType { get; set; } = ShadowTypes.LevelDefault;

	public ShadowAnimationStates ShadowAnimationState => _shadowAnimationState;

	public AnimatedObject2d ShadowSource { get; set; } = null;
	public int? OverrideAnimationID { get; set; } = null;

	public Vector3 ObjectPosition
	{
		get => _objectPosition;
		// Both this setter and FloorHeight recompute the shadow position, so the two must be set
		// through the properties to keep it in step.
		set
		{
			_objectPosition = value;
			UpdateShadowPosition();
		}
	}

	public bool ForceShadowFromPit { get; set; } = false;

	public float FloorHeight
	{
		get => _floorHeight;
		set
		{
			// Only applied at assignment, so ForceShadowFromPit must be set before FloorHeight. A
			// pit floor of -30 then becomes 0 and the shadow is drawn at ground level.
			if (ForceShadowFromPit)
			{
				value = Math.Max(value, 0);
			}
			_floorHeight = value;
			UpdateShadowPosition();
		}
	}

	public float Rotation { get; set; }

	public Vector2 ShadowPosition => _shadowPosition;

	#endregion

	#region Static Methods

	private static bool _hasLoadedAnimationData = false;

	/// <summary>
	/// The flag is static, so the two animation sets load once for all renderers. The content
	/// manager setting is restored afterwards.
	/// </summary>
	private static void LoadAnimationData()
	{
		if (_hasLoadedAnimationData)
		{
			return;
		}

		// Force the loading of the animation assets on the "global content manager"
		// so it won't be unloaded when the level changes or the game needs to save RAM.
		var originalUseGlobalContentManagerSetting = ContextManager.Singleton.UseGlobalContentManager;
		ContextManager.Singleton.UseGlobalContentManager = true;
		AnimatedObject2dData.Load(SHADOW_BLOB_PATH);
		AnimatedObject2dData.Load(SHADOW_RETICLE_PATH);
		ContextManager.Singleton.UseGlobalContentManager = originalUseGlobalContentManagerSetting;

		_hasLoadedAnimationData = true;
	}
	
    /// <summary>
    /// Returns the level's default shadow type when the developer has selected this level skin configuration choice.
    /// </summary>
	public static ShadowTypes GetLevelDefaultShadowType()
	{
		// If "Allow spawning over pits" is true, a level should be able to draw the reticle animation shadows. Otherwise, the original silhouette.
		return Scene2d.Active?.AllowSpawningOverPits == true ? ShadowTypes.Reticle : ShadowTypes.Silhouette;
	}

    /// <summary>
    /// Returns the appropriate shadow type based on level configuration if the provided argument is the LevelDefault enum value. Otherwise, it returns the
    /// provided argument.
    /// </summary>
	public static ShadowTypes GetEffectiveShadowType(ShadowTypes shadowType)
	{
		if (shadowType == ShadowTypes.LevelDefault)
		{
			return GetLevelDefaultShadowType();
		}
		return shadowType;
	}

	#endregion

	#region Public Methods

	public void Init()
	{
		LoadAnimationData();
	}

	/// <summary>
	/// Based on the effective shadow type, this initializes the animator that draws the object's shadow, or clears it when the shadow
	/// is drawn as a silhouette or not at all.
	/// </summary>
	public void SetupShadowType()
	{
		// Only Blob and Reticle use an animator. Silhouette and None leave the path empty, which
		// drops it.
		var effectiveShadowType = GetEffectiveShadowType(ShadowType);
		var desiredAnimationSetPath = "";
		switch (effectiveShadowType)
		{
			case ShadowTypes.Blob:
				desiredAnimationSetPath = SHADOW_BLOB_PATH;
				break;
			case ShadowTypes.Reticle:
				desiredAnimationSetPath = SHADOW_RETICLE_PATH;
				break;
		}

		// Set up the object's animator
		if (!string.IsNullOrEmpty(desiredAnimationSetPath))
		{
			if (_blobAnimator == null)
			{
				_blobAnimator = new AnimatedObject2d()
				{
					AnimationSetPath = desiredAnimationSetPath
				};
			}
			_blobAnimator.Init();
			_blobAnimator.Reset();
			_blobAnimator.Visible = true;
		}
		else
		{
			_blobAnimator = null;
		}
		// Reapplied so that a fresh animator plays the animation matching the current state.
		ApplyAnimationState(_shadowAnimationState);
	}

	public void Uninit()
	{
		if (_blobAnimator != null)
		{
			_blobAnimator.Uninit();
			_blobAnimator = null;
		}
	}

	public void Reset()
	{
		// Must come before SetupShadowType, which ends by applying the stored state.
		_shadowAnimationState = ShadowAnimationStates.Idle;
		SetupShadowType();
		OverrideAnimationID = null;
		ForceShadowFromPit = false;
	}

	public void ApplyAnimationState(ShadowAnimationStates state)
	{
		// Stored even without an animator, so a later SetupShadowType can still apply it.
		_shadowAnimationState = state;
		var effectiveShadowType = GetEffectiveShadowType(ShadowType);
		var desiredAnimationName = "";

		switch (state)
		{
			case ShadowAnimationStates.Idle:
				switch (effectiveShadowType)
				{
					case ShadowTypes.Blob:
						desiredAnimationName = SHADOW_BLOB_IDLE_ANIM;
						break;
					case ShadowTypes.Reticle:
						desiredAnimationName = SHADOW_RETICLE_IDLE_ANIM;
						break;
				}
				break;
			case ShadowAnimationStates.Death:
				switch (effectiveShadowType)
				{
					case ShadowTypes.Blob:
						desiredAnimationName = SHADOW_BLOB_DEATH_ANIM;
						break;
					case ShadowTypes.Reticle:
						desiredAnimationName = SHADOW_RETICLE_DEATH_ANIM;
						break;
				}
				break;
		}

		if (_blobAnimator != null && !string.IsNullOrEmpty(desiredAnimationName))
		{
			_blobAnimator.CurrentAnimationName = desiredAnimationName;
			_blobAnimator.Replay(false);
			_blobAnimator.Visible = true;
		}
	}

	public void Tick(float deltaTime)
	{
		// Update shadow blob and reticle animations
		if (_blobAnimator != null && _blobAnimator.Visible)
		{
			_blobAnimator.Tick(deltaTime);

			// Hide the shadow once death animation has finished e.g. position reticle FX shadow is left on map.
			if (_shadowAnimationState == ShadowAnimationStates.Death && _blobAnimator.Finished)
			{
				_blobAnimator.Visible = false;
			}
		}
	}

	public void Render(float priority)
	{
		ShadowTypes effectiveShadowType = GetEffectiveShadowType(ShadowType);
		// Skipped when the object is below ground (unless forced from a pit), or the floor is
		// below ground for anything but a reticle. The int casts truncate toward zero, so -0.5
		// counts as 0 and still draws.
		if (!Visible
			|| effectiveShadowType == ShadowTypes.None
			|| !ForceShadowFromPit && (int)_objectPosition.Z < 0
			|| ((int)_floorHeight < 0 && effectiveShadowType != ShadowTypes.Reticle))
		{
			return;
		}

		// Distance from the ground, used to shrink the shadow when the object is high in the air.
		var distanceFromGround = Math.Max(ObjectPosition.Z - Math.Max(_floorHeight, 0), 0f);

		if (_blobAnimator != null)
		{
			if (effectiveShadowType == ShadowTypes.Reticle)
			{
				_blobAnimator.SetPosition(_shadowPosition);
				_blobAnimator.Scale = 1f;
				_blobAnimator.Render(priority);
			}
			else if (effectiveShadowType == ShadowTypes.Blob)
			{
				_blobAnimator.SetPosition(_shadowPosition);
				_blobAnimator.Scale = 1f;
				if (distanceFromGround >= SHADOW_MID_AIR_THRESHOLD_Z)
				{
					_blobAnimator.Scale = SHADOW_EXTRA_SCALE_MID_AIR_RATIO;
				}
				_blobAnimator.Render(priority);
			}
		}
		else if (ShadowSource != null)
		{
			var data = ShadowSource.AnimationData;
			if (data != null)
			{
				// An override draws another animation using the source's current frame and texture
				// IDs.
				int animID = OverrideAnimationID ?? ShadowSource.CurrentAnimationID;
				float rotation = Rotation;
				if (data.GetDrawArguments(
					animID, ShadowSource.CurrentFrameID, ShadowSource.CurrentAnimationTextureID,
					ShadowSource.HorizontalFlipped, ShadowSource.VerticalFlipped, ref rotation,
					out Texture2D texture, out Rectangle source, out Vector2 origin, out SpriteEffects effects)
				)
				{
					ShadowSource.StartShaderEffect();
					{
						// Example: a 32x48 frame becomes 32x12, or 24x9 in mid-air. Height is
						// truncated to whole pixels and never below 3.
						var scale = ParisMath.Size(source);
						scale.Y *= SHADOW_SILHOUETTE_SCALE_RATIO;
						if (distanceFromGround >= SHADOW_MID_AIR_THRESHOLD_Z)
						{
							scale *= SHADOW_EXTRA_SCALE_MID_AIR_RATIO;
						}
						scale.Y = Math.Max((int)scale.Y, 3); // snap to rounded value

						// The pivot is squashed with the height so the frame stays anchored on the
						// shadow position, then lowered 4 px.
						origin.Y *= SHADOW_SILHOUETTE_SCALE_RATIO;
						origin.Y += (int) (SHADOW_PIVOT_Y_DISPLACEMENT +(distanceFromGround * SHADOW_Z_DISPLACEMENT_RATIO)); // vertical offset

						Renderer.Singleton.DrawTexture(texture, ParisMath.Origin2D(source), ParisMath.Size(source), _shadowPosition - origin, scale, rotation, Vector2.Zero, effects, Color.Black, priority);
					}
					ShadowSource.StopShaderEffect();
				}
			}
		}
	}
	
	/// <summary>
	/// Updates the back-end shadow position to the object's.
	/// </summary>
	private void UpdateShadowPosition()
	{
		var shadowPos = ParisMath.ToVector2(_objectPosition);
		if (Scene2d.Active?.Playfield != null && Scene2d.Active.Playfield.Is3D)
		{
			// In a 3D playfield, a raised floor moves the shadow up the screen. Negative floors
			// count as 0.
			shadowPos -= Math.Max(_floorHeight, 0) * Vector2.UnitY;
		}
		_shadowPosition = shadowPos;
	}

	#endregion
}
