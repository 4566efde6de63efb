/*
 * Base for world-map waypoints. Each one owns four path links indexed by Direction, a lock flag
 * for each direction, an unlock rule for each direction, and up to four optional marker
 * animations. Progress spreads outward: SetupCompleted or SetupUnlocked set State, then
 * ProcessCompleted or ProcessUnlocked follow each link through path pieces to the neighbouring
 * waypoint with GetLinkedWaypoint, test CanUnlock, open the local link and call UnlockLink on the
 * neighbour, which may recurse into ProcessCompleted. MoveInto decides whether a vehicle entering
 * stops or is pushed on. Init ends in SetupLocked, so Setup and Process calls must come after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.GameObject;
using CalteRia.Context;
using Paris.Game.HUD;
using System.ComponentModel;
using CalteRia.Graphics.Animations;
using Paris.System.Utilities;
using CalteRia.System;
using CalteRia.Save;
using CalteRia.System.Networking;

namespace Paris.Game.Menu
{
    public abstract class WorldMapWaypoint : AnimatedGameObject
    {
        /// <summary>
        /// Values index PathLink, IsLinkLocked, _markers and _markerOffsets. Count is both the
        /// array length and the "no direction" result of GetDirectionFromInput.
        /// </summary>
        public enum Direction
        {
            Up = 0,
            Down,
            Left,
            Right,

            Count,
        }
        
        /// <summary>
        /// MoveInto switches on these values; subclasses pick one through OnEnterEvent.
        /// </summary>
        public enum EnterEventType
        {
            AlwaysStop = 0,                 // Regular waypoint object; on enter this waypoint always stops
            PassthroughIfHidden = 1,        // Falls through if hidden state, otherwise same as Passthrough.
            Passthrough = 2,                // Falls through regardless of hidden state (always)
        }

        /// <summary>
        /// CanUnlock treats every state above Locked as unlocked for OnUnlocked, and excludes
        /// UnlockedButHidden for OnUnlockedNotHidden.
        /// </summary>
        public enum LockState
        {
            Locked = 0,
            UnlockedButHidden = 1,
            JustUnlocked = 2,
            Unlocked = 3,
            Completed = 4,
        }

        /// <summary>
        /// Rule for when the link in one direction opens, read through GetUnlockType. OnUnlocked,
        /// OnUnlockedNotHidden and OnComplete depend on this waypoint's State.
        /// OnCompleteAndForceUnlock also works towards targets that cannot be unlocked.
        /// OnUnlockU..R wait for another link on this waypoint to be open.
        /// </summary>
        public enum UnlockType {
            None = 0,
            Always,
            OnUnlocked,
            OnUnlockedNotHidden,
            OnComplete,
            OnCompleteAndForceUnlock,
            OnUnlockU,
            OnUnlockD,
            OnUnlockL,
            OnUnlockR
        }

        public abstract EnterEventType OnEnterEvent { get; }

        /// <summary>
        /// Determines wether or not the Waypoints was completed.
        /// </summary>
        /// <returns></returns>
        public abstract bool WasCompleted();

        /// <summary>
        /// Determines if the Waypoint can be unlocked.
        /// </summary>
        /// <returns></returns>
        public abstract bool CanBeUnlocked();

        // Directively if the Waypoint does transit between dimensions
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("World Map"), Description("")]
        public bool IsOnDimensionX { get; set; } = false;
        /// <summary>
        /// One link per Direction, created in the constructor with this waypoint passed in. A link
        /// whose IsValid is false means there is no path that way.
        /// </summary>
        public WorldMapPathLink[] PathLink = new WorldMapPathLink[(int)Direction.Count];

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("World Map"), Description("")]
        public UnlockType UnlockU { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("World Map"), Description("")]
        public UnlockType UnlockD { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("World Map"), Description("")]
        public UnlockType UnlockL { get; set; }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("World Map"), Description("")]
        public UnlockType UnlockR { get; set; }

        /// <summary>
        /// True means the path in that direction is closed. Reset (in play) and SetupLocked close
        /// all four; ProcessCompleted, ProcessUnlocked and UnlockLink open them one at a time.
        /// </summary>
        public bool[] IsLinkLocked = new bool[(int)Direction.Count];

        /// <summary>
        /// A marker slot stays null until a non-empty animation set path is assigned, which is why
        /// every loop over _markers checks for null.
        /// </summary>
        private string[] _markerAnimationSets = new string[4];
        private AnimatedObject2d[] _markers = new AnimatedObject2d[(int)Direction.Count];

        /// <summary>
        /// Offset from the waypoint's 2D position where each marker is placed; the constructor
        /// starts every slot at (-12, -12).
        /// </summary>
        private Vector2[] _markerOffsets = new Vector2[(int)Direction.Count];
        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("Markers"), Description("")]
        public string Marker1AnimationSet
        {
            get { return _markerAnimationSets[0]; }
            // Assigning a path creates the marker on first use and re-inits it with the new set.
            // Assigning null or empty drops the marker object, so its animation state is lost.
            set
            {
                _markerAnimationSets[0] = value;
                if (string.IsNullOrEmpty(_markerAnimationSets[0]))
                {
                    _markers[0] = null;
                }
                else
                {
                    if (_markers[0] == null) { _markers[0] = new AnimatedObject2d(); }
                    _markers[0].AnimationSetPath = _markerAnimationSets[0];
                    _markers[0].Init();
                }
            }
        }
        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("Markers"), Description("")]
        public string Marker2AnimationSet
        {
            get { return _markerAnimationSets[1]; }
            // Same pattern as Marker1AnimationSet, for slot 1.
            set
            {
                _markerAnimationSets[1] = value;
                if (string.IsNullOrEmpty(_markerAnimationSets[1]))
                {
                    _markers[1] = null;
                }
                else
                {
                    if (_markers[1] == null) { _markers[1] = new AnimatedObject2d(); }
                    _markers[1].AnimationSetPath = _markerAnimationSets[1];
                    _markers[1].Init();
                }
            }
        }
        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("Markers"), Description("")]
        public string Marker3AnimationSet
        {
            get { return _markerAnimationSets[2]; }
            // Same pattern for slot 2.
            set
            {
                _markerAnimationSets[2] = value;
                if (string.IsNullOrEmpty(_markerAnimationSets[2]))
                {
                    _markers[2] = null;
                }
                else
                {
                    if (_markers[2] == null) { _markers[2] = new AnimatedObject2d(); }
                    _markers[2].AnimationSetPath = _markerAnimationSets[2];
                    _markers[2].Init();
                }
            }
        }
        [AnimationPath]
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("Markers"), Description("")]
        public string Marker4AnimationSet
        {
            get { return _markerAnimationSets[3]; }
            // Same pattern for slot 3.
            set
            {
                _markerAnimationSets[3] = value;
                if (string.IsNullOrEmpty(_markerAnimationSets[3]))
                {
                    _markers[3] = null;
                }
                else
                {
                    if (_markers[3] == null) { _markers[3] = new AnimatedObject2d(); }
                    _markers[3].AnimationSetPath = _markerAnimationSets[3];
                    _markers[3].Init();
                }
            }
        }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("Markers"), Description("")]
        public Vector2 Marker1Offset
        {
            get { return _markerOffsets[0]; }
            // Only stores the offset; markers move to it on the next Position set or Reset, or
            // every frame in editor mode through Render.
            set { _markerOffsets[0] = value;}
        }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("Markers"), Description("")]
        public Vector2 Marker2Offset
        {
            get { return _markerOffsets[1]; }
            set { _markerOffsets[1] = value; }
        }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("Markers"), Description("")]
        public Vector2 Marker3Offset
        {
            get { return _markerOffsets[2]; }
            set { _markerOffsets[2] = value; }
        }
        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("Markers"), Description("")]
        public Vector2 Marker4Offset
        {
            get { return _markerOffsets[3]; }
            set { _markerOffsets[3] = value; }
        }
        

        [GameObjectAttributes(GameObjectAttributes.PropertyScope.All)]
        [Category("Editor"), Description("")]
        public bool ShowEditorTextures
        {
            // Reads and writes WorldMap.ShowEditorTextures rather than any state of this waypoint.
            get => WorldMap.ShowEditorTextures;
            set => WorldMap.ShowEditorTextures = value;
        }

        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            // Moving the waypoint moves each existing marker to the new position plus its offset,
            // then calls WorldMap.UpdateLinksEditor so links are recomputed for the editor.
            set
            {
                base.Position = value;
                for (int a = 0, s = _markers.Length; a < s; ++a)
                {
                    _markers[a]?.SetPosition(value.To2D() + _markerOffsets[a]);
                }
                WorldMap.UpdateLinksEditor();
            }
        }

        /// <summary>
        /// Set by the Setup methods; CanUnlock reads it to decide which outgoing links may open.
        /// </summary>
        public LockState State { get; set; }

        /// <summary>
        /// False here, and Interact does nothing by default; subclasses override both.
        /// </summary>
        public virtual bool CanInteract { get { return false; } }
        /// <summary>
        /// Set by StartReveal and cleared by EndReveal. Tick calls EndReveal once marker 0, or the
        /// waypoint's own animator when there is no marker 0, reports Finished.
        /// </summary>
        public bool IsRevealing { get; private set; }

        /// <summary>
        /// Dot size in pixels. Half of it (8) offsets link anchors in GetLinkPos, and three times
        /// it (48) sizes the selection box.
        /// </summary>
        private static readonly int WP_SPRITE_SIZE = 16;
        private static readonly int WP_SPRITE_SIZE_HALF = WP_SPRITE_SIZE / 2;

        public WorldMapWaypoint()
                : base()
        {
            // Links must exist before anything indexes PathLink, because MoveInto, ResetEditor and
            // the path search read PathLink entries without null checks.
            for (int a = 0; a < (int)Direction.Count; ++a)
            {
                PathLink[a] = new WorldMapPathLink(this);
            }
            for (int a = 0; a < _markerOffsets.Length; ++a)
            {
                _markerOffsets[a] = new Vector2(-12f, -12f);
            }
        }

        public override void Init()
        {
            // The shared dot animation set is assigned before base.Init runs.
            AnimationSet = "2d\\Animations\\Menu\\WorldMap\\Dots\\Dots";

            base.Init();
            for (int a = 0, s = _markers.Length; a < s; ++a)
            {
                _markers[a]?.Init();
            }


            // Every waypoint therefore starts Locked and inactive, with all links closed and
            // markers hidden.
            SetupLocked();
        }

        public override void Uninit()
        {
            base.Uninit();
            foreach (WorldMapPathLink link in PathLink)
            {
                // Links are uninitialised along with the waypoint, so a waypoint that goes through
                // Uninit cannot be reused without Init.
                link?.Uninit();
            }
            for (int a = 0, s = _markers.Length; a < s; ++a)
            {
                _markers[a]?.Uninit();
            }
        }

        public override void Reset()
        {
            base.Reset();

            for (int a = 0, s = _markers.Length; a < s; ++a)
            {
                _markers[a]?.SetPosition(Position2D + _markerOffsets[a]);
            }

            // In the editor the waypoint is forced active and any reveal is ended, so it stays
            // visible for editing.
            if (ContextManager.Singleton.EditorMode)
            {
                Active = true;
                EndReveal();
            }
            else
            {
                // In play every link is closed again and markers are reset and hidden. State is
                // left as it was, for the Setup methods to set.
                for (int a = 0; a < (int)Direction.Count; ++a)
                {
                    IsLinkLocked[a] = true;
                }

                for (int a = 0, s = _markers.Length; a < s; ++a)
                {
                    if (_markers[a] != null)
                    {
                        _markers[a].Reset();
                        _markers[a].Visible = false;
                    }
                }

                IsRevealing = false;
                WorldMap.UpdateLinksEditor();
            }
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            for (int a = 0, s = _markers.Length; a < s; ++a)
            {
                _markers[a]?.Tick(deltaTime);
            }

            // Marker 0 drives reveal timing when present. For example, if marker 0 exists and has
            // not finished, IsRevealing stays true even after the dot animation ends.
            if (IsRevealing)
            {
                if ((_markers[0] != null && _markers[0].Finished) ||
                    (_markers[0] == null && Animator.Finished))
                {
                    EndReveal();
                }
            }
        }

        public override void Render()
        {
            base.Render();

            // In the editor, markers are re-placed every frame so they follow changes made through
            // the offset properties, whose setters do not move them.
            if (ContextManager.Singleton.EditorMode)
            {
                for (int a = 0, s = _markers.Length; a < s; ++a)
                {
                    _markers[a]?.SetPosition(Position2D + _markerOffsets[a]);
                }
            }

            for (int a = 0, s = _markers.Length; a < s; ++a)
            {
                // Markers draw at the waypoint's own render priority.
                _markers[a]?.Render(GetRenderPriority());
            }
        }

        public void SaveWaypoint()
        {
            // Save last waypoint state
            if (NetworkManagerBase.Singleton.IsHost)
            {
                if ((PlayerManager.Singleton.LocalHostPlayer.Save as SaveGame) is SaveGame save
                    && save != null)
                {
                    save.LastVisitedWaypoint = Id;
                    // The map places the vehicle at LastStagePlayed (WorldMap.SetupVehicle).
                    if (this is WorldMapLevelWaypoint level) save.LastStagePlayed = level.StageName;
                    save.SaveDisabled = false;                       // Make sure the save is enabled.
                    save.RequestSave = true;
                }
            }
        }

        /// <summary>
        /// Up is +Y here, matching GetDirectionFromInput, while GetLinkPos places the Up anchor at
        /// -Y. Count and other values give the zero vector.
        /// </summary>
        public static Vector2 GetDirectionVector(Direction dir)
        {
            switch (dir)
            {
            case Direction.Up: return Vector2.UnitY;
            case Direction.Down: return -Vector2.UnitY;
            case Direction.Left: return -Vector2.UnitX;
            case Direction.Right: return Vector2.UnitX;
            default: return Vector2.Zero;
            }
        }

        public static Direction GetOppositeDirection(Direction dir)
        {
            switch (dir)
            {
            case Direction.Up: return Direction.Down;
            case Direction.Down: return Direction.Up;
            case Direction.Left: return Direction.Right;
            case Direction.Right: return Direction.Left;
            // Count is returned only if Fail.Throw does not end the call.
            default: Fail.Throw($"Unsupported Direction: {dir}"); return Direction.Count;
            }
        }

        /// <summary>
        /// Axes are tested in the order Up, Down, Left, Right with a 0.9 threshold, so only
        /// near-straight input counts. Input (0.95, 0.95) gives Up; input (0.7, 0.7) gives Count,
        /// meaning no direction.
        /// </summary>
        public static Direction GetDirectionFromInput(Vector2 inputDir)
        {
            if (inputDir.Y > 0.9f)
            {
                return Direction.Up;
            }
            else if (inputDir.Y < -0.9f)
            {
                return Direction.Down;
            }
            else if (inputDir.X < -0.9f)
            {
                return Direction.Left;
            }
            else if (inputDir.X > 0.9f)
            {
                return Direction.Right;
            }
            return Direction.Count;
        }

        public virtual void Interact(WorldMap worldMap)
        {
            // do nothing.
        }

        /// <summary>
        /// Returns true when the vehicle should stop here and false when it has been sent on, or
        /// when no link matched the entry. The entry direction a is the one whose link leads back
        /// to fromLink.Origin. The vehicle prefers to exit straight through the opposite side,
        /// otherwise through the single open side link. For example, entering via Left (a = 2)
        /// tries Right first; if Right is locked, exactly one of Up or Down must be open.
        /// </summary>
        public virtual bool MoveInto(WorldMapVehicle vehicle, WorldMapPathLink fromLink)
        {
            if (OnEnterEvent == WorldMapWaypoint.EnterEventType.AlwaysStop)
            {
                return true;
            }
            else if (OnEnterEvent == WorldMapWaypoint.EnterEventType.Passthrough ||
                     OnEnterEvent == WorldMapWaypoint.EnterEventType.PassthroughIfHidden)
            {
                // any state that runs passthrough logic has to be LockState.Hidden to passthrough
                // this is needed because if a waypoint is completed but not hidden, the next logic
                // to run is the EnterEvent
                if (OnEnterEvent == WorldMapWaypoint.EnterEventType.PassthroughIfHidden &&
                    State != LockState.UnlockedButHidden)
                {
                    // A PassthroughIfHidden waypoint that is not in UnlockedButHidden acts like
                    // AlwaysStop.
                    return true;
                }

                for (int a = 0; a < (int)Direction.Count; ++a)
                {
                    if (fromLink.Origin == PathLink[a].Destination)
                    {
                        // Find overflow direction.
                        Vector2? dir = null;
                        Direction outDir = WorldMapWaypoint.GetOppositeDirection((Direction)a);
                        if (!IsLinkLocked[(int)outDir])
                        {
                            dir = WorldMapWaypoint.GetDirectionVector(outDir);
                        }
                        // if we dont assume we want to go straight
                        // might change once we have diagonal paths
                        if (!dir.HasValue)
                        {
                            // The side scan skips both the entry direction and the straight-on
                            // direction. If several side links are open, dir holds the last one
                            // found, unless the assert ends the call.
                            int dirCount = 0;
                            for (int b = 0; b < (int)Direction.Count; ++b)
                            {
                                if (a != b && 
                                    a != (int)WorldMapWaypoint.GetOppositeDirection((Direction)b) &&
                                    !IsLinkLocked[b])
                                {
                                    dir = WorldMapWaypoint.GetDirectionVector((Direction)b);
                                    dirCount++;
                                }
                            }
                            Assert.Throw(dirCount == 1, "Waypoint \"{0}\" is {1} but has none or more than one passthrough destination available.", Name, OnEnterEvent);
                        }
                        Assert.Throw(dir.HasValue, "Waypoint \"{0}\" is {1} but no passthrough destination is available.", Name, OnEnterEvent);
                        // Without any exit, the vehicle stops here instead of moving.
                        if (!dir.HasValue)
                        {
                            return true;
                        }

                        vehicle.StartMove(dir.Value);
                        break;
                    }
                }
                // Also reached when no link leads back to fromLink.Origin; in that case the
                // vehicle is neither stopped nor moved by this call.
                return false;
            }
            else
            {
                return true;
            }
        }

        public void ResetEditor()
        {
            // Reset the connections so they may recalculate in the editor.
            for (int a = 0, s = PathLink.Length; a < s; ++a)
            {
                PathLink[a].ResetEditor();
            }
        }

        /// <summary>
        /// Makes the waypoint inactive with State Locked, closes all links and hides markers. Init
        /// always ends here.
        /// </summary>
        public virtual void SetupLocked()
        {
            Active = false;
            State = LockState.Locked;
            for (int a = 0; a < (int)Direction.Count; ++a)
            {
                IsLinkLocked[a] = true;
            }
            for (int a = 0, s = _markers.Length; a < s; ++a)
            {
                if (_markers[a] != null)
                {
                    _markers[a].Visible = false;
                }
            }
        }

        /// <summary>
        /// Only sets Active and State; links stay as they are until ProcessCompleted runs.
        /// </summary>
        public virtual void SetupCompleted()
        {
            Active = true;
            State    = LockState.Completed;
        }

        /// <summary>
        /// Throws for Count, so callers must pass one of the four real directions.
        /// </summary>
        public UnlockType GetUnlockType(Direction dir)
        {
            switch (dir)
            {
                case Direction.Up: return UnlockU;
                case Direction.Down: return UnlockD;
                case Direction.Left: return UnlockL;
                case Direction.Right: return UnlockR;
                default: throw new ArgumentOutOfRangeException(nameof(dir));
            }
        }

        /// <summary>
        /// Decides whether the link from this waypoint in dir may open towards targetWP. If the
        /// target can be unlocked, the rule is checked against this waypoint's State or its other
        /// links. Otherwise only a forced unlock from a Completed waypoint to a PassthroughIfHidden
        /// target, or an OnUnlockX rule, opens it. Example: UnlockR = OnComplete with State
        /// Completed and an unlockable target returns true; with State Unlocked it returns false.
        /// </summary>
        public bool CanUnlock(Direction dir, WorldMapWaypoint targetWP)
        {
            UnlockType unlockType = GetUnlockType(dir);
            // A rule that waits on its own direction could never be met, so such setups are
            // rejected.
            Assert.Throw(dir != Direction.Up || unlockType != UnlockType.OnUnlockU,
                "Bad setup; circular logic error: link {0} cannot be unlocked when link {0} is unlocked.", dir);
            Assert.Throw(dir != Direction.Down || unlockType != UnlockType.OnUnlockD,
                "Bad setup; circular logic error: link {0} cannot be unlocked when link {0} is unlocked.", dir);
            Assert.Throw(dir != Direction.Left || unlockType != UnlockType.OnUnlockL,
                "Bad setup; circular logic error: link {0} cannot be unlocked when link {0} is unlocked.", dir);
            Assert.Throw(dir != Direction.Right || unlockType != UnlockType.OnUnlockR,
                "Bad setup; circular logic error: link {0} cannot be unlocked when link {0} is unlocked.", dir);
            
            if (targetWP.CanBeUnlocked())
            {
                if ((unlockType == UnlockType.OnUnlocked &&
                        (State == LockState.Unlocked || State == LockState.JustUnlocked || State == LockState.UnlockedButHidden || State == LockState.Completed)) ||
                    (unlockType == UnlockType.OnUnlockedNotHidden &&
                        (State == LockState.Unlocked || State == LockState.JustUnlocked || State == LockState.Completed)) ||
                    ((unlockType == UnlockType.OnComplete ||
                      unlockType == UnlockType.OnCompleteAndForceUnlock) &&
                     State == LockState.Completed) ||
                    (unlockType == UnlockType.OnUnlockU && !IsLinkLocked[(int)Direction.Up]) ||
                    (unlockType == UnlockType.OnUnlockD && !IsLinkLocked[(int)Direction.Down]) ||
                    (unlockType == UnlockType.OnUnlockL && !IsLinkLocked[(int)Direction.Left]) ||
                    (unlockType == UnlockType.OnUnlockR && !IsLinkLocked[(int)Direction.Right]))
                {
                    return true;
                }
            }
            else
            {
                if((unlockType == UnlockType.OnCompleteAndForceUnlock &&
                    State == LockState.Completed &&
                    // Force unlocking should never work when the link leads to a permanent road block (never showing waypoint)
                    targetWP.OnEnterEvent == EnterEventType.PassthroughIfHidden) ||
                   (unlockType == UnlockType.OnUnlockU && !IsLinkLocked[(int)Direction.Up]) ||
                   (unlockType == UnlockType.OnUnlockD && !IsLinkLocked[(int)Direction.Down]) ||
                   (unlockType == UnlockType.OnUnlockL && !IsLinkLocked[(int)Direction.Left]) ||
                   (unlockType == UnlockType.OnUnlockR && !IsLinkLocked[(int)Direction.Right]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For each direction that reaches a neighbour CanUnlock allows, the link opens only if the
        /// neighbour is not Locked. The neighbour then opens its matching incoming link, which can
        /// cascade through completed neighbours via UnlockLink. Markers become visible afterwards
        /// whether or not anything opened.
        /// </summary>
        public virtual void ProcessCompleted()
        {
            WorldMapWaypoint dest = null;
            WorldMapPathLink destInputLink = null;
            bool revealedSomething = false;
            for (int a = 0; a < (int)Direction.Count; ++a)
            {
                Direction dir = (Direction)a;
                if (GetLinkedWaypoint(dir, ref dest, ref destInputLink) &&
                    CanUnlock(dir, dest))
                {
                    // A Locked neighbour keeps this link closed even when the rule allows it.
                    if (dest.State != LockState.Locked)
                    {
                        IsLinkLocked[a] = false;

                        dest.UnlockLink(destInputLink);
                        revealedSomething = true;
                    }
                }
            }
            
            for (int a = 0, s = _markers.Length; a < s; ++a)
            {
                if (_markers[a] != null)
                {
                    _markers[a].Visible = true;
                }
            }
        }

        /// <summary>
        /// Out-of-range indexes and empty slots are ignored. An unknown animation name stops the
        /// marker instead of leaving the previous animation running.
        /// </summary>
        public void PlayMarkerAnimation(string anim, int index = 0)
        {
            if (index >= 0 && index < _markers.Length && _markers[index] != null)
            {
                if (_markers[index].HasAnimationByName(anim))
                {
                    _markers[index].Play(anim);
                }
                else
                {
                    _markers[index].Stop();
                }
            }
        }

        /// <summary>
        /// Reveal this waypoint
        /// </summary>
        /// Reveal blimps act lika immediate waypoint
        public virtual void StartReveal()
        {
            Active = true;
            IsRevealing = true;
        }
        protected virtual void EndReveal()
        {
            IsRevealing = false;
        }

        /// <summary>
        /// Unlike SetupCompleted, this hides markers; ProcessCompleted is what shows them.
        /// </summary>
        public virtual void SetupUnlocked()
        {
            Active = true;
            State  = LockState.Unlocked;
            for (int a = 0, s = _markers.Length; a < s; ++a)
            {
                if (_markers[a] != null)
                {
                    _markers[a].Visible = false;
                }
            }
        }

        /// <summary>
        /// Same propagation as ProcessCompleted but leaves marker visibility unchanged. The State
        /// set beforehand decides which unlock rules pass.
        /// </summary>
        public void ProcessUnlocked()
        {
            WorldMapWaypoint dest = null;
            WorldMapPathLink destInputLink = null;
            bool revealedSomething = false;
            for (int a = 0; a < (int)Direction.Count; ++a)
            {
                Direction dir = (Direction)a;
                if (GetLinkedWaypoint(dir, ref dest, ref destInputLink) &&
                    CanUnlock(dir, dest))
                {
                    if (dest.State != LockState.Locked)
                    {
                        IsLinkLocked[a] = false;

                        dest.UnlockLink(destInputLink);
                        revealedSomething = true;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the waypoint inactive. CanUnlock still counts this state as unlocked for
        /// OnUnlocked rules, and a PassthroughIfHidden waypoint passes vehicles through only in
        /// this state.
        /// </summary>
        public void SetupUnlockedButHidden()
        {
            Active = false;
            State  = LockState.UnlockedButHidden;
        }

        /// <summary>
        /// Opens only the local link that is the same object as link, so callers pass the incoming
        /// link found by GetLinkedWaypoint; a null link matches nothing. When a link newly opens on
        /// a completed waypoint, ProcessCompleted runs again and can chain along completed
        /// waypoints. A link that was already open does not continue the chain.
        /// </summary>
        public void UnlockLink(WorldMapPathLink link)
        {
            bool unlockedSomething = false;

            // Only unlock the link when it's drawn from the waypoint, as we have no way to send it from the other end.
            for (int a = 0; a < (int)Direction.Count; ++a)
            {
                if (link == PathLink[a] &&
                    (IsLinkLocked[a] == true))
                {
                    IsLinkLocked[a] = false;

                    unlockedSomething = true;
                }
            }

            if (unlockedSomething &&
                WasCompleted())
            {
                // Recursively reveal whats beyond..
                ProcessCompleted();
            }
        }

        // For named indirect destinations that only lead to this waypoint and can only
        // go in one direction
        //
        // They could loop back around to this waypoints so be careful about recursion
        // Not sure if that's possible with our current waypoint designs
        public bool IsExclusivelyUnlockedBy(WorldMapWaypoint wp)
        {
            WorldMapWaypoint wp2 = null;
            WorldMapPathLink wpLink = null;
            for (int a = 0; a < (int)Direction.Count; ++a)
            {
                if (!IsLinkLocked[a] &&
                    GetLinkedWaypoint((Direction)a, ref wp2, ref wpLink))
                {
                    if(wp2 == wp)
                    {
                        continue;
                    }
                    else if (wp2.CanUnlock(this))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #region CanPlayerCross
        /// <summary>
        /// Only OnUnlockX rules count here. The result is true when the rule for dir names a
        /// direction whose link is open; every State-based rule gives false.
        /// </summary>
        public bool CanCrossFrom(Direction dir)
        {
            UnlockType unlockType = GetUnlockType(dir);

            if ((unlockType == UnlockType.OnUnlockU && !IsLinkLocked[(int)Direction.Up]) ||
                (unlockType == UnlockType.OnUnlockD && !IsLinkLocked[(int)Direction.Down]) ||
                (unlockType == UnlockType.OnUnlockL && !IsLinkLocked[(int)Direction.Left]) ||
                (unlockType == UnlockType.OnUnlockR && !IsLinkLocked[(int)Direction.Right]))
            {
                        return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Scans this waypoint's four directions and returns true if any link allowed by CanUnlock
        /// resolves to wp. The result depends on this waypoint's state and links, not on wp's.
        /// </summary>
        public bool CanUnlock(WorldMapWaypoint wp)
        {
            WorldMapWaypoint wp2 = null;
            WorldMapPathLink wpLink = null;
            for (int a = 0; a < (int)Direction.Count; ++a)
            {
                Direction dir = (Direction)a;
                if(GetLinkedWaypoint(dir, ref wp2, ref wpLink) &&
                    CanUnlock(dir, wp2))
                {
                    if (wp2 == wp)
                        return true;
                }
            }

            return false;
        }
        #endregion

        #region PathFinding
        /// <summary>
        /// Anchors sit half a sprite (8 px) from the centre, with Up at -Y. For example, a waypoint
        /// at (100, 50) anchors Up at (100, 42) and Right at (108, 50).
        /// </summary>
        public Vector2 GetLinkPos(Direction dir)
        {
            switch (dir)
            {
                case Direction.Up: return Position2D + new Vector2(0, -WP_SPRITE_SIZE_HALF);
                case Direction.Down: return Position2D + new Vector2(0, WP_SPRITE_SIZE_HALF);
                case Direction.Left: return Position2D + new Vector2(-WP_SPRITE_SIZE_HALF, 0);
                case Direction.Right: return Position2D + new Vector2(+WP_SPRITE_SIZE_HALF, 0);
                default: throw new ArgumentOutOfRangeException(nameof(dir));
            }
        }

        public Vector2 GetCenterPos()
        {
            return Position2D;
        }

        /// <summary>
        /// pathsToDest stays null here, so the ?.Add in the search records nothing.
        /// </summary>
        public bool GetLinkedWaypoint(Direction dir, ref WorldMapWaypoint dest, ref WorldMapPathLink destInputLink)
        {
            List<WorldMapPathPiece> pathsToDest = null;
            return FindDestinationWaypointRecursive(
                this, 
                PathLink[(int)dir], 
                ref dest, 
                ref destInputLink,
                ref pathsToDest);
        }

        /// <summary>
        /// Pass a non-null list to collect every path piece crossed, in order of travel.
        /// </summary>
        public bool GetLinkedWaypoint(Direction dir, ref WorldMapWaypoint dest, ref WorldMapPathLink destInputLink, ref List<WorldMapPathPiece> pathsToDest)
        {
            return FindDestinationWaypointRecursive(
                this,
                PathLink[(int)dir],
                ref dest,
                ref destInputLink,
                ref pathsToDest);
        }

        /// <summary>
        /// Walks from a link through chained path pieces until it reaches a waypoint. A piece
        /// entered at its A end (the ...toA types) continues from its B link, and the reverse. On
        /// reaching a waypoint, dest is set and destInputLink becomes that waypoint's valid link
        /// whose destination is the last object visited, or null if none; the last match wins. An
        /// invalid link ends the search with false.
        /// </summary>
        private bool FindDestinationWaypointRecursive(GameObject2d from, WorldMapPathLink fromLink, ref WorldMapWaypoint dest, ref WorldMapPathLink destInputLink, ref List<WorldMapPathPiece> pathsToDest)
        {
            if (fromLink.IsValid)
            {
                if(fromLink.Destination is WorldMapPathPiece)
                {
                    WorldMapPathPiece nextPath = fromLink.Destination as WorldMapPathPiece;
                    pathsToDest?.Add(nextPath);
                    switch(fromLink.Link)
                    {
                        case WorldMapPathLink.LinkType.AtoA:
                        case WorldMapPathLink.LinkType.BtoA:
                        case WorldMapPathLink.LinkType.WPtoA:
                        {
                            return FindDestinationWaypointRecursive(nextPath, nextPath.LinkB, ref dest, ref destInputLink, ref pathsToDest);
                        }
                        case WorldMapPathLink.LinkType.BtoB:
                        case WorldMapPathLink.LinkType.AtoB:
                        case WorldMapPathLink.LinkType.WPtoB:
                        {
                            return FindDestinationWaypointRecursive(nextPath, nextPath.LinkA, ref dest, ref destInputLink, ref pathsToDest);
                        }
                        default:
                        {
                            // Unknown link types fall through to the false result if Fail.Throw
                            // returns.
                            Fail.Throw("Not implemented.");
                        }
                        break;
                    }
                }
                else if(fromLink.Destination is WorldMapWaypoint)
                {
                    WorldMapWaypoint wp = fromLink.Destination as WorldMapWaypoint;
                    if(wp == null)
                    {
                        return false;
                    }

                    // Find link where this waypoint is the origin
                    destInputLink = null;
                    for (int a = 0; a < (int)Direction.Count; ++a)
                    {
                        if(wp.PathLink[a].IsValid &&
                            wp.PathLink[a].Destination == from)
                        {
                            destInputLink = wp.PathLink[a];
                        }
                    }

                    dest = wp;
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Bounding Box
        /// <summary>
        /// The selection box is 48 by 48 pixels, centred on the screen position: it starts 24
        /// pixels left of and above it.
        /// </summary>
        public override Rectangle GetSelectionZone()
        {
            Rectangle rect = base.GetSelectionZone();
            return new Rectangle(
                (int)GetScreenPosition().X - WP_SPRITE_SIZE_HALF * 3,
                (int)GetScreenPosition().Y - WP_SPRITE_SIZE_HALF * 3,
                WP_SPRITE_SIZE * 3, //explanation, does not work when it has any spine objects
                WP_SPRITE_SIZE * 3);//explanation, does not work when it has any spine objects
        }
        #endregion
    }
}
