/*
 * Collects ripple positions where characters land or move on the ground, keeps each one until the
 * ripple animation ends, and draws them on the flat layer through a render target the size of the
 * game resolution. Init loads the map, builds the target and the ripple animator, and loads one
 * puddle shader shared by all instances. Tick then ages and spawns puddles in UpdatePuddles, and
 * RenderFlat composites the map and the ripples with that shader before drawing the target at the
 * camera position. In editor mode no target is created, so Tick and RenderFlat do nothing, and
 * RenderEditor only previews the map while the object is selected.
 */
using System.Collections.Generic;
using System.ComponentModel;
using CalteRia;
using CalteRia.Data;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Shaders;
using CalteRia.Scene;
using CalteRia.System.Attributes;
using CalteRia.Context;
using CalteRia.Graphics;
using Paris.Game.Actor;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Paris.Game.Effects;

/// <summary>
/// Renders puddles. Any solid object in the scene will render puddles.
/// </summary>
[DirectInstance]
public class PuddleRendererObject : GameObject2d
{
    /// <summary>
    /// The minimum amount of time between actors moving before a puddle is considered valid.
    /// </summary>
    public const float PUDDLE_CHECK_DELAY = 1f;

    /// <summary>
    /// One ripple: the world position it spawned at and the seconds since then, which pick its
    /// animation frame and decide when it expires.
    /// </summary>
    private class PuddleInfo
    {
        public Vector3 Position { get; set; }
        public float Time { get; set; }
    }

    /// <summary>
    /// Static, so the shader is loaded once and shared by every instance.
    /// </summary>
    private static SimpleShader _puddleShader;
    private static SimpleShaderData _puddleShaderData;

    /// <summary>
    /// Texture to map out puddles.
    /// </summary>
    [TexturePath]
    [GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance)]
    [Category("Instance")]
    [Description("Texture to map out puddles.")]
    public string PuddleMap
    {
        get;
        set;
    }

    /// <summary>
    /// Converts puddle map pixels to world units. LoadMap sets it, and it stays 1 when there is no
    /// map.
    /// </summary>
    private float _scale = 1f;
    private AnimatedObject2d _puddleFX = new();
    public float _puddleDuration;
    private RenderTarget2D _renderTarget;
    /// <summary>
    /// Starting at twice the delay means the moving-character check first fires about two seconds
    /// after creation. Landings spawn puddles at once.
    /// </summary>
    private float _checkTimer = PUDDLE_CHECK_DELAY * 2f;
    private List<PuddleInfo> _puddles = new();
    private Texture2D _puddleMap;

    public override void Init()
    {
        base.Init();

        LoadMap();

        if (!ContextManager.Singleton.EditorMode)
        {
            _renderTarget = new RenderTarget2D(
                Renderer.Singleton.GraphicsDevice,
                (int)EngineSettings.Singleton.GameResolution.X,
                (int)EngineSettings.Singleton.GameResolution.Y,
                false,
                SurfaceFormat.Color,
                DepthFormat.Depth24
                );

            // Setup the puddle effect
            _puddleFX.AnimationSetPath = "2d\\Animations\\FX\\Water\\Water";
            _puddleFX.Init();
            _puddleFX.CurrentAnimationName = "Walkripple";
            _puddleDuration = _puddleFX.CurrentAnimationDuration;

            // The global content manager flag is switched on only while the shared shader loads,
            // and the previous setting is then restored for later loads.
            if (_puddleShader is null)
            {
                _puddleShader = new SimpleShader("Shaders\\Puddle");
                var prevUseGlobal = ContextManager.Singleton.UseGlobalContentManager;
                ContextManager.Singleton.UseGlobalContentManager = true;
                _puddleShader.Load();
                _puddleShaderData = _puddleShader.CreateData();
                ContextManager.Singleton.UseGlobalContentManager = prevUseGlobal;
            }
        }
    }

    private void LoadMap()
    {
        _puddles.Clear();

        if (!string.IsNullOrEmpty(PuddleMap))
        {
            _puddleMap = ContextManager.Singleton.LoadContent<Texture2D>(PuddleMap);
            var collisionLayer = Scene2d.Active.Playfield.CollisionLayer;
            // The world width covered by the collision layer divided by the map width. If Size.X
            // times TileScale is 640 and the map is 320 pixels wide, the scale is 2.
            _scale = (collisionLayer.Size.X * collisionLayer.TileScale) / _puddleMap.Width;
        }
    }

    public override void Reset()
    {
        base.Reset();
        _puddleFX.Reset();
    }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);

        // Don't do anything if we don't actually have a render target
        if (_renderTarget is not null)
        {
            UpdatePuddles(deltaTime);
        }
    }

    private void UpdatePuddles(float deltaTime)
    {
        // Remove any expired puddles
        for (var i = _puddles.Count - 1; i >= 0; i--)
        {
            // The loop runs backwards so that RemoveAt does not shift an entry that has not been
            // visited yet.
            _puddles[i].Time += deltaTime;
            if (_puddles[i].Time > _puddleDuration)
            {
                _puddles.RemoveAt(i);
            }
        }

        _checkTimer -= deltaTime;

        // Check for new puddle positions if we are within the puddle limit
        if (_puddles.Count < 30)
        {
            // The cap of 30 is checked once before the scan, so a single scan can add several
            // puddles and go past it.
            foreach (var obj in Scene2d.Active.GameObject2dList)
            {
                if (obj.GameObject is Character chr)
                {
                    // A landing spawns a puddle on any tick it is set. Movement only counts once
                    // the check timer has run out, so a walking character leaves one puddle per
                    // check period.
                    var spawnPuddle = chr.JustLanded;
                    if (chr.OnGround && chr.Active)
                    {
                        if (!spawnPuddle && _checkTimer < 0f)
                        {
                            spawnPuddle = chr.BodyComponent.Displacement.Speed.ToVector2().LengthSquared() > 0f;
                        }
                        if (spawnPuddle && chr.IsVisibleOnScreen)
                        {
                            // Time starts at zero, so each ripple plays from its first frame.
                            _puddles.Add(new() { Position = chr.Position });
                        }
                    }
                }
            }

            if (_checkTimer < 0f)
            {
                // The timer is reset only after every character has been checked, so each moving
                // character gets a puddle in the same pass. If the cap was hit, the timer stays
                // negative and movement is checked on the next tick that is under the cap.
                _checkTimer = 1f;
            }
        }
    }

    public override void RenderEditor()
    {
        base.RenderEditor();
        if (Selected)
        {
            // The map is reloaded on every editor frame while selected, so a changed PuddleMap
            // path shows up right away.
            LoadMap();
            if (_puddleMap is not null)
            {
                Renderer.Singleton.DrawTexture(
                _puddleMap,
                Vector2.Zero,
                Vector2.Zero,
                Vector2.Zero,
                new Vector2(_puddleMap.Width, _puddleMap.Height) * _scale,
                Color.White,
                0f);
            }
        }
    }

    public override void RenderFlat()
    {
        base.RenderFlat();

        // Don't do anything if we don't actually have a render target
        if (_renderTarget is not null)
        {
            var r = Renderer.Singleton;
            // Redirects drawing into the render target at scale 1 with the puddle shader, so the
            // map and the ripples pass through the shader together.
            r.Push(
                false,
                r.CurrentPos,
                r.CurrentViewport,
                1f,
                true,
                _renderTarget,
                r.CurrentProjection,
                _puddleShader,
                _puddleShaderData
                );
            // Cleared to transparent so the target holds only the map and the ripples.
            r.GraphicsDevice.Clear(Color.Transparent);

            // Render the puddle map, then each puddle
            if (_puddleMap is not null)
            r.DrawTexture(
                _puddleMap,
                Vector2.Zero,
                Vector2.Zero,
                Vector2.Zero,
                new Vector2(_puddleMap.Width, _puddleMap.Height) * _scale,
                Color.White,
                0f);
            foreach (var puddle in _puddles)
            {
                _puddleFX.SetPosition(puddle.Position.To2D());
                // The frame comes from each puddle's age, which lets one shared animator draw
                // every ripple at its own point in the animation.
                _puddleFX.Render(1f, _puddleFX.CurrentAnimationID, _puddleFX.GetFrameIDAtTime(puddle.Time));
            }

            // Returns drawing to the previous state before the filled target is drawn into the
            // scene.
            r.Pop();

            // Render it to the scene
            r.DrawTexture(
                _renderTarget,
                Vector2.Zero,
                Vector2.Zero,
                Scene2d.Active.CurrentCamera.Position2D,
                Vector2.Zero,
                Color.White,
                GetRenderFlatPriority());
        }
    }
}
