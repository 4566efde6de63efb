/*
 * Runs the game objects of the active scene inside a playfield layer, across their lifecycle,
 * per-frame update, rendering and editor display. The object list is not stored here; it is read
 * from `Scene2d.Active` every time, so it is null when no scene is active. Each frame, `Tick`
 * first initializes objects spawned since the last frame, then pre-ticks and ticks them.
 * `PostTick` then removes flagged objects, post-ticks, refreshes visibility, culls objects outside
 * the collision bounds, resolves parent links and sends network updates. `Render` draws objects
 * whose priority falls in the requested range, and 3D scenes route shadows through one render
 * target shared by the layer.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using Paris.System.Helper;
using CalteRia.Scene;
using CalteRia.Context;
using CalteRia.Physic;
using CalteRia.Game.Data;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CalteRia.Data;
using CalteRia.System.Networking;

namespace CalteRia.Graphics.Playfield
{
	public class GameObjectLayer : Layer
	{
		//Binary serializer
        public class GameObjectLayerReadWriter : LayerReadWriter
        {
            /// <summary>
            /// Returns the full type name of `GameObjectLayer`, which ties this reader/writer to
            /// that class.
            /// </summary>
            public override string LinkedClass()
            {
                return typeof(GameObjectLayer).FullName;
            }

            /// <summary>
            /// Creates a `GameObjectLayer` when no instance is passed in, then lets the base reader
            /// fill in the description and hidden flag, so the layer's own fields come out at their
            /// defaults.
            /// </summary>
            public override void Read(global::System.IO.BinaryReader i_reader, ref object obj)
            {
                if (obj == null)
                    obj = new GameObjectLayer();

                Layer layer = (Layer)obj;
                base.Read(i_reader, ref obj);
            }
        }

		/// <summary>
		/// Orders objects by render priority from low to high, then by Y position from low to high,
		/// then by name. For example, two objects of equal priority at Y 10 and Y 40 put the Y 10
		/// object first.
		/// </summary>
		private class GameObjectComparer : IComparer<GameObjectData>
		{
			#region IComparer Members

			public int Compare(GameObjectData first, GameObjectData second)
			{
				// sort by render priotity first
				if (first.GameObject.GetRenderPriority() != second.GameObject.GetRenderPriority())
				{
					// Only the direction of the priority difference counts here: the result is
					// always 1 or -1, never the size of the gap.
					if (first.GameObject.GetRenderPriority() > second.GameObject.GetRenderPriority()) return 1;
					else return -1;
				}

				//sort by position
				if (first.GameObject.Position.Y != second.GameObject.Position.Y)
				{
					return first.GameObject.Position.Y.CompareTo(second.GameObject.Position.Y);
				}
				else
				{
					//last resort sort by name
					return first.GameObject.Name.CompareTo(second.GameObject.Name);
				}
			}
			#endregion
		}
        private GameObjectComparer _objectComparer = new GameObjectComparer();
        /// <summary>
        /// Names are taken out of this set on removal and on `Reset`, and `IsNameInUse` reads it.
        /// </summary>
        private HashSet<string> _objectNames = new HashSet<string>();
        /// <summary>
        /// Rebuilt on each `Tick` and kept until the next one, so `IsInObjectsToTick` reports the
        /// set chosen on the latest tick.
        /// </summary>
        private List<GameObject2d> _objectsToTick = new List<GameObject2d>();
        private List<GameObject2d> _objectsToRender = new List<GameObject2d>();
        /// <summary>
        /// Filled during `Render` and drawn after every opaque object, so translucent objects
        /// always blend over what is already drawn in this layer pass.
        /// </summary>
        private List<GameObject2d> _translucentObjectsToRender = new List<GameObject2d>();
        private delegate GameObject2d ObjectActivator();
        private static Dictionary<Type, ObjectActivator> _instanceCreators = new Dictionary<Type, ObjectActivator>();

		public GameObjectLayer()
		{
            
		}

        [Browsable(false), XmlIgnore]
        public List<GameObjectData> GameObject2dList
        {
            get
            {
                // Returns the active scene's list rather than a copy, so the add, remove and reset
                // calls below change the scene's data directly.
                return (Scene2d.Active == null ? null : Scene2d.Active.GameObject2dList);
            }
        }

        [Browsable(false), XmlIgnore]
        public override Type ContentType
        {
            get
            {
                // Gives the binary reader/writer type used to persist this layer.
                return typeof(GameObjectLayerReadWriter);
            }
        }

        [Browsable(false), XmlIgnore]
        public bool ShadowsEnabled { get; set; } = true;

        [Browsable(false), XmlIgnore]
        public bool DisablePitRendering { get; set; } = false;

        /// <summary>
        /// Created on the first `Init` at game resolution and released in `Uninit`.
        /// </summary>
        private RenderTarget2D _shadowRenderTarget = null;


        public GameObjectGroup EditorGroup { get; set; }

        /// <summary>
        /// When set, objects that declare difficulties but none matching this one are left out of
        /// rendering. An object that declares no difficulties is always shown.
        /// </summary>
        public Difficulty? EditorDifficultyFilter { get; set; }

        /// <summary>
        /// Changes how `EditorGroup` filters and highlights. In tag mode, non-members are still
        /// rendered, and members are drawn as required or optional.
        /// </summary>
        public bool TagGroupMode { get; set; }

        /// <summary>
        /// An extra editor predicate; objects it rejects are not rendered.
        /// </summary>
        public Predicate<GameObject2d> EditorFilter { get; set; }

        private Rectangle? _overrideCollisionBounds = null;
        /// <summary>
        /// Raised when the override bounds change, so the next in-game `PostTick` checks every
        /// active object against the new bounds and not just the dirty ones. It is cleared at the
        /// end of that `PostTick`.
        /// </summary>
        private bool CollisionBoundsDirty { get; set; } = false;

        /// <summary>
        /// The dirty flag is raised only when the value actually changes. Setting the same
        /// rectangle again does not force a full bounds check.
        /// </summary>
        public Rectangle? OverrideCollisionBounds { 
            get => _overrideCollisionBounds; 
            set
            {
                if (_overrideCollisionBounds != value)
                {
                    _overrideCollisionBounds = value;
                    CollisionBoundsDirty = true;
                }
            }
        }


        /// <summary>
        /// Set from the collision tile layer on `Reset`. It is the default zone that objects must
        /// overlap to stay in the scene, unless an override is set.
        /// </summary>
        public Rectangle CollisionLayerBounds { get; private set; } = Rectangle.Empty;

        /// <summary>
        /// Initializes only the objects not yet initialized, so calling this again leaves running
        /// objects alone.
        /// </summary>
        public override void Init()
		{
			base.Init();
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
                if (!GameObject2dList[i].GameObject.Initialized)
                    GameObject2dList[i].GameObject.Init();
			}

            // The render target keeps its contents between uses and has a depth buffer. It is
            // reused across frames rather than recreated.
            if (_shadowRenderTarget == null)
            {
                Vector2 gameSize = EngineSettings.Singleton.GameResolution;
                _shadowRenderTarget = new RenderTarget2D(Renderer.Singleton.GraphicsDevice, (int)gameSize.X, (int)gameSize.Y, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
            }
		}

        /// <summary>
        /// Loads every object in the list, whether or not it was initialized by this layer.
        /// </summary>
        public override void Load()
        {
            base.Load();

            for (int i = 0; i < GameObject2dList.Count; i++)
                GameObject2dList[i].GameObject.Load();
        }

        /// <summary>
        /// Removes flagged and non-saveable objects first, then empties the list completely,
        /// leaving no objects in the scene list.
        /// </summary>
        public override void Uninit()
		{
			base.Uninit();
			ProcessRemoval(true);

            if (GameObject2dList != null)
            {
                // Walks backwards so that `RemoveAt` never shifts an entry that has not been
                // visited yet. Pooled objects go back to the pool; other objects are uninitialized
                // only if they were initialized.
                for (int i = GameObject2dList.Count - 1; i >= 0; i--)
                {
                    GameObjectData go2dData = GameObject2dList[i];
                    if (go2dData.PoolObject)
                        go2dData.GameObject.Unspawn();
                    else if (go2dData.GameObject.Initialized)
                        go2dData.GameObject.Uninit();
                    GameObject2dList.RemoveAt(i);
                }
            }

            // The target is disposed and the reference dropped so the next Init creates a fresh target.
            _shadowRenderTarget?.Dispose();
            _shadowRenderTarget = null;
		}

        /// <summary>
        /// An object ticks only if it is active and has ticking enabled, and the scene processes
        /// it. It must also either have a ready scene or be allowed to tick while the scene is not
        /// ready.
        /// </summary>
        private bool CanTickGameObject(Scene2d scene, GameObject2d go)
        {
            return go.Active && (scene.Ready || go.IsTickedWhenNotReady) && go.ShouldTick && scene.ShouldProcessGameObject(go);
        }

		/// <summary>
		/// Objects added since the last frame are initialized and loaded before the tick passes, so
		/// they can be ticked in the frame they appear, if eligible.
		/// </summary>
		public override void Tick(float deltaTime)
		{
			base.Tick(deltaTime);
            if (GameObject2dList == null) return;

			//Init any gameObject that wasn't inited (spawned)
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
				// `Init` is followed at once by `Load`, so a spawned object is fully ready before
				// any tick reaches it.
				GameObject2d gameObject = GameObject2dList[i].GameObject;
				if (!gameObject.Initialized)
				{
					gameObject.Init();
					gameObject.Load();
				}
			}
            // The spawn initialization above runs even without an active scene; only the tick
            // passes need the scene.
            Scene2d scene = Scene2d.Active;
            if (scene == null) return;
            {
                _objectsToTick.Clear();
                for (int i = 0; i < GameObject2dList.Count; i++)
                {
                    GameObject2d gameObject = GameObject2dList[i].GameObject;
                    if (CanTickGameObject(scene, gameObject))
                        _objectsToTick.Add(gameObject);
                }
                // Two separate passes make every eligible object finish `PreTick` before any
                // object's `Tick` runs. The order within each pass follows the scene list.
                foreach (var go in _objectsToTick)
                    go.PreTick();
                foreach (var go in _objectsToTick)
                    go.Tick(deltaTime);
            }
        }

		/// <summary>
		/// Uses the same eligibility test as `Tick` but calls the freeze-frame update directly,
		/// with no pre-tick pass and no list kept.
		/// </summary>
		public override void TickFreezeFrame(float deltaTime)
		{
			base.TickFreezeFrame(deltaTime);
            Scene2d scene = Scene2d.Active;
            if (GameObject2dList == null || scene == null) return;

            _objectsToTick.Clear();
			for (int i = 0; i < GameObject2dList.Count; i++)
			{
				GameObject2d gameObject = GameObject2dList[i].GameObject;
				if (CanTickGameObject(scene, gameObject))
					gameObject.TickFreezeFrame(deltaTime);
			}          
		}

        /// <summary>
        /// The steps run in a fixed order. Removal comes first, so removed objects are not
        /// post-ticked. Then come post-tick, visibility, bounds culling, parent-link resolution,
        /// and last the network send, so the network sees the final state of the frame.
        /// </summary>
        public override void PostTick(float deltaTime)
        {
            base.PostTick(deltaTime);

			// Removes only entries flagged for removal; spawned non-saveable objects stay.
			ProcessRemoval(false);

			Scene2d scene = Scene2d.Active;

			// The loop also stops when the scene goes inactive, which can happen partway through
			// the list.
			for (int i = 0; i < GameObject2dList.Count && scene.IsActive; i++)
            {
                GameObject2d gameObject = GameObject2dList[i].GameObject;

                if (gameObject.Active && gameObject.Initialized)
                {
                    // Post-tick new game objects on current frame (scene playing)
                    if (scene.ShouldProcessGameObject(gameObject))
                    {
                        gameObject.PostTick(deltaTime);
					}
					// Disable rigidbody of objects in scene transition
					else if (gameObject is IObjectWithBodyComponent)
					{
						// Objects the scene does not process keep their state, but their physics
						// body is switched off so it does not move or collide.
						RigidBody body = ((IObjectWithBodyComponent)gameObject).BodyComponent;
						if (body != null)
							body.Enabled = false;
					}
				}
			}

            // [110] Updating visibility even for disable GameObject (ex: skip in the middle of the scene and the obstacle as already disappeared)
            foreach (GameObjectData gameObjectData in GameObject2dList)
            {
                GameObject2d gameObject = gameObjectData.GameObject;
                if (gameObject.ShouldTick && scene.ShouldProcessGameObject(gameObject))
                {
                    if (gameObject.NeedsVisibilityCheck)
                        gameObject.UpdateScreenVisibility();
                }
            }

            //Only in game
            if (!ContextManager.Singleton.EditorMode)
            {
                // The override rectangle, when present, replaces the collision layer bounds for
                // this check.
                Rectangle colBounds = CollisionLayerBounds;
                if (OverrideCollisionBounds != null)
                    colBounds = OverrideCollisionBounds.Value;
                //Take care of object not in collision zone (Should be better handled with a resource manager)
                for (int i = 0; i < GameObject2dList.Count; i++)
                {
                    GameObject2d gameObject = GameObject2dList[i].GameObject;
                    if (gameObject.Active && (gameObject.Dirty || CollisionBoundsDirty))
                    {
                        Rectangle visibleZone = gameObject.GetVisibilityZone();
                        // An object counts as outside only when its zone neither lies inside the
                        // bounds nor overlaps them. For example, with bounds (0,0,100,100), a zone
                        // at (90,90,20,20) overlaps and stays, while one at (120,0,10,10) triggers
                        // `OnMovedOutsideScene`. An empty zone is never tested.
                        if (visibleZone != Rectangle.Empty && !colBounds.Contains(visibleZone) && !colBounds.Intersects(visibleZone))
                            gameObject.OnMovedOutsideScene();
                        if (scene.Is3D && gameObject.Position.Z <= -128f) gameObject.OnMovedOutsideScene(); //special handling for 115_c and 130_d rift objects
                    } 
                }
            }

            // Loop that allows to re-attach to multiple "parent link" per tick
            for (bool loop = true; loop;)
            {
                // Each pass clears the flag, and any object whose link changes sets it again.
                // Passes repeat until a full pass changes nothing, so chains of links settle
                // within one frame.
                loop = false;

                for (int i = 0; i < GameObject2dList.Count; i++)
                {
                    GameObject2d gameObject = GameObject2dList[i].GameObject;
                    if (gameObject.Active && gameObject.Initialized)
                    {
                        if (scene.ShouldProcessGameObject(gameObject))
                        {
                            if (gameObject.UpdateChildLink())
                                loop = true;                                
                        }
                    }
                }
            }

            // Game objects are sent only during a playing session that has remote players and has
            // already received the game sync.
            if (NetworkManagerBase.Singleton.CurrentState == NetworkSessionState.Playing && NetworkManagerBase.Singleton.HasRemotePlayers && NetworkManagerBase.Singleton.ReceivedGameSync)
            {
                for (int i = 0; i < GameObject2dList.Count; i++)
                {
                    GameObject2d gameObject = GameObject2dList[i].GameObject;
                    if (gameObject.Initialized && ((gameObject.Active && gameObject.ShouldUpdateNetwork) || gameObject.ForceNetworkSync))
                    {
                        NetworkManagerBase.Singleton.PacketMan.Write((byte)PacketType.GameObject, gameObject, gameObject.SendReliable);
                        // The forced sync flag is cleared once sent, so it causes exactly one
                        // send. Objects with `ShouldUpdateNetwork` keep sending each frame while
                        // active.
                        gameObject.ForceNetworkSync = false;
                    }
                }
            }

            // Cleared last, so that a bounds change affects exactly one `PostTick`.
            CollisionBoundsDirty = false;
		}

        /// <summary>
        /// With the flag false, only entries marked for removal go. With it true, every
        /// non-saveable entry also goes. Pooled objects are marked disposed instead of
        /// uninitialized.
        /// </summary>
        void ProcessRemoval(bool removeSpawnedObjects)
        {
            if (GameObject2dList != null)
            {
                //Remove uninited spawned object and removed object
                for (int i = GameObject2dList.Count - 1; i >= 0; i--)
                {
                    GameObjectData go2dData = GameObject2dList[i];
                    if (go2dData.ShouldBeRemoved || (removeSpawnedObjects && !go2dData.Saveable))
                    {
                        if (go2dData.PoolObject)
                        {
                            // Pooled objects are only flagged as disposed here, not uninitialized.
                            go2dData.GameObject.Disposed = true;
                        }
                        else
                            go2dData.GameObject.Uninit();
                        GameObject2dList.RemoveAt(i);
                    }
                }
            }
        }

		/// <summary>
		/// Priorities are inclusive: `startPriority` is the upper bound and `endPriority` the
		/// lower. In a 3D scene, the pass draws opaque objects at or above the shadow priority,
		/// then the shadows, then the flat parts, then opaque objects below the shadow priority.
		/// Translucent objects from both groups are always drawn last.
		/// </summary>
		public override void Render(float startPriority, float endPriority, Vector2 layerPosRatio)
		{
			base.Render(startPriority, endPriority, layerPosRatio);
            _translucentObjectsToRender.Clear();

			// The translucent list was cleared above before these early returns, so an aborted
			// pass never leaves stale entries behind.
			if (ContextManager.Singleton.EditorMode && Hidden)
                return;

            if (ContextManager.Singleton.Serializing)
                return;

            bool editorOptionWireframe = ContextManager.Singleton.EditorMode;

            Renderer renderer = Renderer.Singleton;
            Vector2 camPos = Scene2d.Active.CurrentCamera.Position2D;
            Scene2d scene = Scene2d.Active;
            bool scene3D = scene.Is3D;

            //Render object component at desired depth
            _objectsToRender.Clear();

            for (int i = 0; i < GameObject2dList.Count; i++)
            {
                GameObject2d gameObject = GameObject2dList[i].GameObject;
                if (gameObject.Active && gameObject.Initialized && ShouldRenderGameObject(gameObject, scene, startPriority, endPriority))
                {
                    _objectsToRender.Add(gameObject);
                }
            }

            EngineSettings macroSettings = EngineSettings.Singleton;
			
            // The shadow priority only matters in 3D; in 2D the 1 is never compared because every
            // object takes the non-3D branch.
            float shadowPriority = scene3D ? Renderer.Singleton.PriorityManager.GetRenderPriority(macroSettings.ShadowPriority) : 1;


            if (scene3D)
            {
                // First render objects in front of the shadow (and store translucent objects)
                foreach (var gameObject in _objectsToRender)
                {
                    if (gameObject.GetRenderPriority() >= shadowPriority)
                    {
                        if (gameObject.IsTranslucent)
                            _translucentObjectsToRender.Add(gameObject);
                        else
                            gameObject.Render();
                    }
                }

                // Generate shadow in render target shared by all the layer
                if (!editorOptionWireframe && _shadowRenderTarget != null && ShadowsEnabled)
                {
                    // The clear color is switched to transparent only while the shadow target is
                    // pushed, then restored after `Pop`. Drawing the target therefore adds only
                    // the shadows, and the renderer's normal clear color is kept.
                    Color defClearColor = renderer.ClearColor;
                    renderer.ClearColor = Color.Transparent;
                    renderer.Push(true, renderer.CurrentPos, renderer.CurrentViewport, renderer.CurrentScale, renderer.CurrentDepthEnabled, _shadowRenderTarget, renderer.CurrentProjection);
                    foreach (var gameObject in _objectsToRender)
                        gameObject.RenderShadow();
                    renderer.Pop();
                    renderer.ClearColor = defClearColor;

                    // All shadows are composited in one draw at the shadow priority, using the
                    // configured shadow opacity as alpha. Overlapping shadows therefore share a
                    // single opacity instead of darkening each other.
                    renderer.DrawTexture(_shadowRenderTarget, Vector2.Zero, Vector2.Zero, camPos, Vector2.Zero, ColorHelper.WithAlpha(Color.White, macroSettings.ShadowOpacity), shadowPriority);
                }

                // Render shadows and flat parts
                foreach (var gameObject in _objectsToRender)
                {
                    // In editor mode, or without a render target, shadows are drawn directly per
                    // object instead of through the shared target.
                    if (editorOptionWireframe || _shadowRenderTarget == null)
                        gameObject.RenderShadow();
                    gameObject.RenderFlat();
                }
            }
            // Simply render (and store translucent objects)
            foreach (var gameObject in _objectsToRender)
            {
                // In 2D every object passes this test. In 3D only objects below the shadow
                // priority pass, since the rest were handled in the first pass.
                if (!scene3D || (gameObject.GetRenderPriority() < shadowPriority))
                {
                    if (gameObject.IsTranslucent)
                        _translucentObjectsToRender.Add(gameObject);
                    else
						gameObject.Render();
				}
            }
            // Drawn after all opaque objects, in the order they were collected.
            foreach (var gameObject in _translucentObjectsToRender)
            {
                gameObject.Render();
            }
		}

        /// <summary>
        /// Draws every active object on the minimap, with no priority or scene filter.
        /// </summary>
        public override void RenderMinimap(Rectangle zone, float ratio)
        {
            base.RenderMinimap(zone, ratio);

			for (int i = 0; i < GameObject2dList.Count; i++)
            {
                GameObject2d gameObject = GameObject2dList[i].GameObject;
                if(gameObject.Active)
                    gameObject.RenderMinimap(zone, ratio);
            }
        }

        /// <summary>
        /// The overlay is skipped only for a hidden layer in the editor. It draws active objects
        /// that the scene processes.
        /// </summary>
        public override void RenderOverlay()
        {
            if (ContextManager.Singleton.EditorMode && Hidden)
                return;

            Renderer renderer = Renderer.Singleton;
            Vector2 camPos = -Scene2d.Active.CurrentCamera.Position2D;
            Scene2d scene = Scene2d.Active;

            if (!ContextManager.Singleton.EditorMode || !Hidden)
            {
                for (int i = 0; i < GameObject2dList.Count; i++)
                {
                    GameObject2d gameObject = GameObject2dList[i].GameObject;

                    if (gameObject.Active && scene.ShouldProcessGameObject(gameObject))
                        gameObject.RenderOverlay();
                }
            }
        }

        /// <summary>
        /// Editor filters are applied first, then the object's own editor-hidden flag, then the
        /// priority range, and last the scene's processing check.
        /// </summary>
        public bool ShouldRenderGameObject(GameObject2d gameObject, Scene2d scene, float startPriority, float endPriority)
        {
            if (EditorGroup != null)
            {
                // A group of type `None` hides everything. Outside tag mode, only group members
                // are rendered.
                if (EditorGroup.Type == GameObjectGroup.GroupType.None) return false;
                if (!TagGroupMode && !EditorGroup.Members.ContainsKey(gameObject.Id)) return false;
            }
            if (EditorFilter != null)
            {
                if (!EditorFilter(gameObject)) return false;
            }
            if (EditorDifficultyFilter != null)
            {
                // The filter's enum value selects one bit. For example, a value of 2 gives mask 4.
                // An object with mask 3 then fails, because 3 & 4 is 0, while an object with mask
                // 0 passes.
                uint difficultyMask = (uint)(1<<(int)EditorDifficultyFilter);
                uint objectMask = gameObject.GetDifficulties();

                if (objectMask != 0 && difficultyMask != 0 && (objectMask & difficultyMask) == 0)
                    return false;
            }
            if (gameObject.EditorHidden) return false;
            float renderPriority = gameObject.GetRenderPriority();
            // The object passes only if `endPriority` ≤ priority ≤ `startPriority`. For example,
            // with start 10 and end 0, priority 5 is drawn, while 11 and -1 are not.
            if (renderPriority > startPriority || renderPriority < endPriority) return false;

            return scene.ShouldProcessGameObject(gameObject);
        }

        /// <summary>
        /// Debug drawing ignores the active flag and only checks that the scene processes the
        /// object.
        /// </summary>
        public override void RenderDebug()
        {
            base.RenderDebug();

            Scene2d scene = Scene2d.Active;
            for (int i = 0; i < GameObject2dList.Count; i++)
            {
                GameObject2d gameObject = GameObject2dList[i].GameObject;
                if (scene.ShouldProcessGameObject(gameObject))
                    gameObject.RenderDebug();
            }
        }

        public override void RenderDebugMultiplayer()
        {
            base.RenderDebugMultiplayer();

            Scene2d scene = Scene2d.Active;
            for (int i = 0; i < GameObject2dList.Count; i++)
            {
                GameObject2d gameObject = GameObject2dList[i].GameObject;
                if (scene.ShouldProcessGameObject(gameObject))
                    gameObject.RenderDebugMultiplayer();
            }
        }

        /// <summary>
        /// With no group selected, every object draws its editor visuals. With a group selected,
        /// non-members get a dark outline, members are highlighted depending on tag mode, and
        /// editor visuals are drawn for members, or for every object in tag mode.
        /// </summary>
        public override void RenderEditor()
        {
            base.RenderEditor();

            Scene2d scene = Scene2d.Active;

            if (!Hidden)
            {
                for (int i = 0; i < GameObject2dList.Count; i++)
                {
                    GameObject2d gameObject = GameObject2dList[i].GameObject;

                    if (EditorGroup == null)
                    {
                        gameObject.RenderEditor();
                        // If in Difficulty mode, just display members of the groups with easy, normal and hardcolour.
                        if ((ContextManager.EditorOptionType.ShowDificultyGroup & ContextManager.Singleton.EditorOption) != 0)
                        {
                            GameObjectGroup.GroupMembership gm = null;
                            foreach (var group in Scene2d.Active.Groups)
                                if (group.Type == GameObjectGroup.GroupType.Difficulty && group.Members.TryGetValue(gameObject.Id, out gm))
                                {
                                    // Only required members of a difficulty group are tinted. The
                                    // fill alpha is 64 and the outline alpha is 96.
                                    if (!gm.optional)
                                    {
                                        Rectangle zone = gameObject.GetSelectionZone();
                                        zone.Inflate(4, 4);
                                        Color tint = Color.White;

                                        // Any other difficulty keeps the white tint.
                                        switch (group.Difficulty)
                                        {
                                            case Difficulty.Easy: tint = Color.Blue; break;
                                            case Difficulty.Normal: tint = Color.Yellow; break;
                                            case Difficulty.Hard: tint = Color.Red; break;
                                        }

                                        Renderer.Singleton.DrawBox(zone, Color.FromNonPremultiplied(tint.R, tint.G, tint.B, 64), 0);
                                        Renderer.Singleton.DrawRectangle(zone, Color.FromNonPremultiplied(tint.R, tint.G, tint.B, 96), 0);
                                    }
                            }
                        }
                    }
                    else
                    {
                        // A `None` group draws nothing for any object, which matches
                        // `ShouldRenderGameObject` rejecting every object in that case.
                        if (EditorGroup.Type == GameObjectGroup.GroupType.None)
                            continue;
                        Rectangle zone = gameObject.GetSelectionZone();
                        zone.Inflate(4, 4);
                        GameObjectGroup.GroupMembership gm = null;

                        if (EditorGroup.Members.TryGetValue(gameObject.Id, out gm))
                        {
                            // Outside tag mode, members get no box; they are only drawn through
                            // `RenderEditor` below.
                            if (TagGroupMode)
                            {
                                if (!gm.optional)
                                {
                                    Renderer.Singleton.DrawBox(zone, Color.FromNonPremultiplied(0, 255, 0, 64), 0);
                                    Renderer.Singleton.DrawRectangle(zone, Color.FromNonPremultiplied(0, 255, 0, 96), 0);
                                }
                                else
                                {
                                    Renderer.Singleton.DrawBox(zone, Color.FromNonPremultiplied(127, 0, 127, 64), 0);
                                    Renderer.Singleton.DrawRectangle(zone, Color.FromNonPremultiplied(127, 0, 127, 96), 0);
                                    Renderer.Singleton.DrawTextAligned(Renderer.Singleton.DebugFontID, zone.Center.ToVector2(), "(?)", Color.White, Color.Black, Renderer.Alignment.Centered);
                                }
                            }
                        }
                        else
                        {
                            // Non-members are outlined darker in tag mode, with alpha 128 instead
                            // of 64.
                            Renderer.Singleton.DrawRectangle(zone, Color.FromNonPremultiplied(0, 0, 0, TagGroupMode ? 128 : 64), 0);
                        }
                        
                        // `gm` is non-null only if the object was found in the group, so outside
                        // tag mode non-members draw no editor visuals.
                        if (TagGroupMode || gm != null)
                        {
                            gameObject.RenderEditor();
                        }
                    }
                }
            }
        }


		/// <summary>
		/// Restores the layer to its loaded state. Non-saveable objects are dropped, and saveable
		/// ones are rebound to the active scene and reset.
		/// </summary>
		public override void Reset()
		{
            base.Reset();

			_objectNames.Clear();
            Scene2d scene = Scene2d.Active;
            TileLayer cl = scene.Playfield.CollisionLayer;
            // Requires an active scene with a collision layer.
            CollisionLayerBounds = cl.GetLayerRect();

            Rectangle reeObjectZone = CollisionLayerBounds;
            reeObjectZone.Offset(scene.Offset.ToPoint());
            OverrideCollisionBounds = null;
            // Clearing the override can raise the dirty flag through the setter, so the flag is
            // cleared after it.
            CollisionBoundsDirty = false;

            // A backwards walk keeps `RemoveAt` from skipping entries. Pooled objects are
            // unspawned, and others are uninitialized without checking whether they were
            // initialized.
            for (int i = GameObject2dList.Count - 1; i >= 0; i--)
            {
                if (!GameObject2dList[i].Saveable)
                {
                    if (GameObject2dList[i].PoolObject)
                        GameObject2dList[i].GameObject.Unspawn();
                    else
                        GameObject2dList[i].GameObject.Uninit();
                    GameObject2dList.RemoveAt(i);
                }
            }

            // Every saveable object finishes `Reset` before any object's `PostReset` runs in the
            // next loop, so `PostReset` can rely on other objects having already reset.
            for (int i = GameObject2dList.Count - 1; i >= 0; i--)
            {
                if (GameObject2dList[i].Saveable)
                {
                    GameObject2dList[i].GameObject.Scene = scene;
                    GameObject2dList[i].GameObject.Reset();
                }
            }
            for (int i = GameObject2dList.Count - 1; i >= 0; i--)
            {
                if (GameObject2dList[i].Saveable)
                {
                    GameObject2dList[i].GameObject.PostReset();
                }
            }

            // Visibility is refreshed for every remaining object, active or not.
            foreach (GameObjectData go2dData in GameObject2dList)
            {
                GameObject2d gameObject = go2dData.GameObject;
                if (gameObject.NeedsVisibilityCheck)
                    gameObject.UpdateScreenVisibility();
            }
		}

        /// <summary>
        /// The data is built from the file and added to the scene before positioning. `Init`,
        /// `Reset` and `PostReset` run only if an object was produced. The data is returned either
        /// way, so callers must check `GameObject` for null.
        /// </summary>
        public GameObjectData CreateObject(string filename, Vector2 pos)
        {
            GameObjectData go2dData = new GameObjectData(filename);
            Scene2d.Active.AddGameObject(go2dData);
            if (go2dData.GameObject != null)
            {
                go2dData.GameObject.Position2D = pos;
                go2dData.GameObject.Init();
                go2dData.GameObject.Reset();
                go2dData.GameObject.PostReset();
            }
            return go2dData;
        }

        /// <summary>
        /// New objects are not saveable by default, so `Reset` and `Uninit` remove them.
        /// </summary>
        public void AddGameObject(GameObject2d gameObject, bool saveable = false)
        {
            Scene2d.Active.AddGameObject(new GameObjectData(gameObject, saveable));
        }

        /// <summary>
        /// Inserts at a given index of the scene list, which fixes where the object falls in the
        /// update and render order.
        /// </summary>
        public void InsertGameObject(int index, GameObject2d gameObject, bool saveable = false)
        {
            Scene2d.Active.InsertGameObject(index, new GameObjectData(gameObject, saveable));
        }

        /// <summary>
        /// Does nothing if no entry has the object's id. With `uninit` false, the object is taken
        /// out of the list but left running, for example to be re-added elsewhere.
        /// </summary>
        public void RemoveGameObject(GameObject2d gameObject, bool uninit = true)
        {
            GameObjectData go2dData = Scene2d.Active.GetGameObjectDataByID(gameObject.Id);
            if (go2dData != null)
            {
                if (uninit)
                {
                    go2dData.GameObject.Active = false;
                    go2dData.GameObject.Uninit();
                }
                _objectNames.Remove(go2dData.GameObject.Name);
                GameObject2dList.Remove(go2dData);
                Scene2d.Active.EditorNotifyGameObjectListResized();
            }
        }

        /// <summary>
        /// Checks only the name set; the object argument is not used.
        /// </summary>
        public bool IsNameInUse(GameObject2d gameObject, string name)
        {
            return _objectNames.Contains(name);
        }

        /// <summary>
        /// An empty name is replaced with a generated one. A name already in use gets a three-digit
        /// suffix that counts up. For example, if "Door" and "Door_001" are taken, the result is
        /// "Door_002".
        /// </summary>
        public string ValidateObjectName(GameObject2d gameObject, string name)
        {
            if (name == "")
            {
                return GenerateObjectName(gameObject);
            }
            else
            {
                string newName = name;
                int i = 0;
                bool check = IsNameAlreadyInUse(GameObject2dList, newName);
                while (check)
                {
                    i++;
                    check = IsNameAlreadyInUse(GameObject2dList, newName);
                    // The suffix is always added to the original name, never to a name that
                    // already has a suffix.
                    if (check) newName = String.Format("{0}_{1:000}", name, i);
                }
                return newName;
            }
        }

        /// <summary>
        /// Compares names exactly. A null list counts as having no names in use.
        /// </summary>
        public bool IsNameAlreadyInUse(List<GameObjectData> objectList, string name)
        {
            if (objectList != null)
            {
                foreach (GameObjectData go2dData in objectList)
                {
                    if (go2dData.GameObject.Name == name) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the name derived from the object's file, or the object's type name when that is
        /// empty, and then makes it unique.
        /// </summary>
        public string GenerateObjectName(GameObject2d gameObject)
        {
            string name = PathManager.GetFilename(gameObject.Filename, true);
            if (name == "") name = gameObject.GetType().Name;
            return ValidateObjectName(gameObject, name);
        }

        /// <summary>
        /// Reflects only the set chosen on the latest `Tick`.
        /// </summary>
        public bool IsInObjectsToTick(GameObject2d obj)
        {
            return _objectsToTick.Contains(obj);
        }

        /// <summary>
        /// Entries whose object is null are skipped.
        /// </summary>
        public void LogDump()
        {
            for (int i = 0; i < GameObject2dList.Count; i++)
            {
                GameObject2d gameObject = GameObject2dList[i].GameObject;
                if (gameObject == null) continue;
                gameObject.LogDump();
            }
        }

        public void LogCrashInfo()
        {

        }
	}
}
